/*
 * Holds one on/off flag per item type for the type filter. The parameterless constructor loads the
 * flags from the per-user view settings in the registry. The bool constructor sets every flag to
 * the given value. Both indexers check the index range, and a set that changes a flag calls the
 * Updated delegate with this object.
 */
using System;
using Microsoft.Win32;

namespace Nokia.Photos
{
    //-----------------------------------------------------------------------
    // NPItemTypes
    //-----------------------------------------------------------------------	
    public class NPItemTypes
    {
        const string NP_REGVAL_WND_SETTINGS_ROOT = @"Software\Nokia\NokiaPhotos\Views";

        const string NP_REGVAL_TYPEFILTER_IMAGES = "ShowImages";
        const string NP_REGVAL_TYPEFILTER_VIDEOS = "ShowVideos";
        const string NP_REGVAL_TYPEFILTER_TEXTNOTES = "ShowTextnotes";
        const string NP_REGVAL_TYPEFILTER_AUDIOS = "ShowAudios";
        const string NP_REGVAL_TYPEFILTER_BLOGPOSTS = "ShowBlogposts";
        const string NP_REGVAL_TYPEFILTER_MMS = "ShowMMSs";
        const string NP_REGVAL_TYPEFILTER_SMS = "ShowSMSs";

        /// <summary>
        /// Called after a flag changes through the indexer. NPFilterController copies this delegate
        /// onto any object that replaces its current one.
        /// </summary>
        NPItemTypesUpdated m_fpUpdated;
        public NPItemTypesUpdated Updated
        {
            get
            {
                return m_fpUpdated;
            }
            set
            {
                m_fpUpdated = value;  
            }
        }


        /// <summary>
        /// A missing value reads as 1, so a type is shown unless its value is stored as something
        /// other than 1; for example, 0 or 2 hides it.
        /// </summary>
        private static bool GetBoolVal(RegistryKey key, string strSubKey)
        {
            if (1 != (int)key.GetValue(strSubKey, 1)) 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indexed by the ENPItemTypes value; _COUNT is the array size, not a type.
        /// </summary>
        bool[] m_ItemsTypes = new bool[(int)ENPItemTypes._COUNT];

        public NPItemTypes()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(NP_REGVAL_WND_SETTINGS_ROOT, true);
            // When the views key does not exist, Init(true) turns every type on.
            if (key != null)
            {
                m_ItemsTypes[(int)ENPItemTypes.Image] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_IMAGES);
                m_ItemsTypes[(int)ENPItemTypes.Video] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_VIDEOS);
                m_ItemsTypes[(int)ENPItemTypes.Audio] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_AUDIOS);
                m_ItemsTypes[(int)ENPItemTypes.Mms] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_MMS);
                m_ItemsTypes[(int)ENPItemTypes.Sms] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_SMS);
                m_ItemsTypes[(int)ENPItemTypes.BlogPost] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_BLOGPOSTS);
                m_ItemsTypes[(int)ENPItemTypes.Note] = GetBoolVal(key, NP_REGVAL_TYPEFILTER_TEXTNOTES);
            }
            else
            {
                Init(true);
            }
        }

        /// <summary>
        /// Sets every flag to bDefault without reading the registry. No delegate is called, since
        /// none is set yet.
        /// </summary>
        public NPItemTypes(bool bDefault)
        {
            Init(bDefault);
        }

        private void Init(bool bDefault)
        {
            for (int i = 0; i < (int)ENPItemTypes._COUNT; i++)
            {
                m_ItemsTypes[i] = bDefault;
            }
        }

        /// <summary>
        /// Only drops the delegate reference.
        /// </summary>
        ~NPItemTypes()
        {
            m_fpUpdated = null;            
        }

        /// <summary>
        /// Lists the enabled types by enum name, each followed by a space, for example "Image Video
        /// ". The result is empty when no type is on.
        /// </summary>
        public override string ToString()
        {
            string strRet = "";
            for (int i = 0; i < (int)ENPItemTypes._COUNT; i++)
            {
                if (m_ItemsTypes[i] == true)
                {
                    strRet += string.Format("{0} ", (ENPItemTypes)i);
                }
            }
            return strRet;
        }

        /// <summary>
        /// Compares flag by flag through the other object's int indexer; the Updated delegates play
        /// no part.
        /// </summary>
        public bool IsEqual(NPItemTypes itemTypes)
        {
            for (ENPItemTypes i = (ENPItemTypes)0; i < ENPItemTypes._COUNT; i++)
            {
                if (itemTypes[(int)i] != m_ItemsTypes[(int)i])
                {
                    return false;
                }
            }
            return true;
        }


        public bool this[ENPItemTypes eIndex]
        {
            get
            {
                return this[(int)eIndex];
            }
            set
            {
                this[(int)eIndex] = value;
            }
        }

        /// <summary>
        /// An out-of-range index throws ArgumentOutOfRangeException for both get and set, including
        /// _COUNT itself.
        /// </summary>
        public bool this[int nIndex]
        {
            set
            {                
                if ((nIndex >= 0) && (nIndex < (int)ENPItemTypes._COUNT))
                {
                    // Fires only on a real change, and after the flag is stored, so the handler
                    // reads the new value.
                    if (value != m_ItemsTypes[nIndex])
                    {
                        m_ItemsTypes[nIndex] = value;
                        if (m_fpUpdated != null)
                        {
                            m_fpUpdated(this);
                        }
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            get
            {
                if ((nIndex >= 0) && (nIndex < (int)ENPItemTypes._COUNT))
                {
                     return m_ItemsTypes[nIndex];
                }
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
