/*
 * Holds what a native personality-descriptor structure reports: its descriptor type, the device's
 * current personality and a list of personalities supplied by the caller. Create reads the two
 * fields through the pointer and stores the list reference as given, without copying it. TryCreate
 * wraps Create so that an exception is only logged and null is returned.
 */
using System;
using System.Collections.Generic;
using Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI;
using static Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI.UPAPIDefinitions;
using System.Security.Permissions;

namespace Nokia.ElneBex
{
    public class CONAPersonalityDescriptors
    {
        int _descriptorType;
        CONAPersonalityCode _currentPersonality;
        List<CONAPersonality> _personalities;

        protected CONAPersonalityDescriptors()
        { 
        } 
                
        public Int32 DescriptorType 
        {
            get { return _descriptorType; }
            protected set { _descriptorType = value; }
        }

        public CONAPersonalityCode CurrentPersonality
        {
            get { return _currentPersonality; }
            protected set { _currentPersonality = value; }
        }
        
        public List<CONAPersonality> Personalities
        {
            get { return _personalities; }
            protected set { _personalities = value; }
        }

        /// <summary>
        /// Callers must handle a null result. Any exception from Create goes to the log-only
        /// handler instead of propagating.
        /// </summary>
        internal static unsafe CONAPersonalityDescriptors TryCreate(UP_PERSONALITY_DESCRIPTORS* pDescriptors, List<CONAPersonality> personalities)
        {
            try
            {
                return Create(pDescriptors, personalities);
            }
            catch (Exception exception)
            {
                ExceptionHelper.ProcessUnhandledExceptionLogOnly(exception);
            }

            return null;
        }
        internal static unsafe CONAPersonalityDescriptors Create(UP_PERSONALITY_DESCRIPTORS* pDescriptors,
            List<CONAPersonality> personalities)
        {
            var personalityDescriptors = new CONAPersonalityDescriptors();

            personalityDescriptors.DescriptorType = pDescriptors->bDescriptorType;
            // The cast does not check the byte, so a value outside 1 to 5 becomes a
            // CurrentPersonality with no named member.
            personalityDescriptors.CurrentPersonality = (CONAPersonalityCode)pDescriptors->bCurrentPersonality;
            personalityDescriptors.Personalities = personalities;

            return personalityDescriptors;
        }
    }
}
