namespace MapWrapper
{
    public partial class LocationInfo
    {
        /// <summary>
        /// The field's text, or "" when it is not set. The engine keeps UTF-16 text.
        /// </summary>
        public unsafe string get(Field field)
        {
            return EncodingHelpers.UnicodeBytesToString(m_locationInfo->get((ngeo.LocationInfo.Field)field));
        }

        public unsafe void set(Field field, string value)
        {
            m_locationInfo->set((ngeo.LocationInfo.Field)field, EncodingHelpers.StringToUnicodeBytes(value));
        }
    }
}
