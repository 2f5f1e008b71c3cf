namespace Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI
{
    /// <summary>
    /// Structures of the USB personality API (UPAPI_*). Only the fields the wrappers read are
    /// declared; each structure starts with its size.
    /// </summary>
    internal class UPAPIDefinitions
    {
        internal struct UP_DEVICE_DESCRIPTOR
        {
            public int dwSize;
        }

        internal struct UP_CONFIGURATION_DESCRIPTOR
        {
            public int dwSize;
        }

        internal unsafe struct UP_PERSONALITY_DESCRIPTORS
        {
            public int dwSize;
            public byte bDescriptorType;
            public byte bCurrentPersonality;
            public byte bNumOfPersonalities;
            public UP_PERSONALITY* pPersonalities;
        }

        internal struct UP_PERSONALITY
        {
            public byte bPersonalityCode;
            public byte bPersonalityIndex;
        }

        internal unsafe struct UP_STRING_DESCRIPTOR
        {
            public int dwSize;
            public byte bDescriptorType;
            public char* pstrDescription;
        }

        internal struct UP_DATA_BUFFER
        {
            public int dwSize;
        }
    }
}
