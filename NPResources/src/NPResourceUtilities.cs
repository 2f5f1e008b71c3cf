/*
 * Resolves localised UI strings from a string table in another assembly, and loads embedded XML
 * resources as text. String lookups use a culture name read once from the machine registry. The
 * resource manager, the culture name and the CultureInfo are each built on first use and then
 * reused. A later registry change therefore has no effect within the same process.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Globalization;
using Microsoft.Win32;

namespace Nokia.NokiaPhotos.NPResources
{
    public static class NPResourceUtilities
    {
        /// <summary>
        /// These cached values are null until first built. The ResourceMgr setter can replace the
        /// manager, but the culture fields are never reset.
        /// </summary>
        private static ResourceManager m_ResMgr = null;
        private static string m_strCultureID = null;
        private static CultureInfo m_Culture = null;

        public static string LoadembeddedResourceFile(string relativeUri)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities or DTDs referenced by the resource are not
            // fetched.
            xmlDoc.XmlResolver = null;
            Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(relativeUri);
            xmlDoc.Load(str);

            return xmlDoc.OuterXml;
        }
        
        public static ResourceManager ResourceMgr
        {
            get
            {
                if (m_ResMgr == null)
                    m_ResMgr = new ResourceManager("Nokia.NokiaPhotos.Localisation.Strings", Assembly.Load("NokiaPhotos2"));

                return m_ResMgr;
            }
            set
            {
                m_ResMgr = value;
            }
        }
        
        private static string CultureID
        {
            get
            {
                string strSubkey = @"Software\Nokia\NokiaPhotos";
                string strValueName = @"Culture";
                string strDefaultValue = @"en-gb";

                if (m_strCultureID == null)
                {
                    try
                    {
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(strSubkey);
                        // A missing key or value, or a failed read, all fall back to "en-gb".
                        if (key != null)
                            m_strCultureID = Convert.ToString(key.GetValue(strValueName, strDefaultValue));
                        else
                            m_strCultureID = strDefaultValue;
                    }
                    catch (Exception)
                    {
                        m_strCultureID = strDefaultValue;
                    }
                }
                return m_strCultureID;
            }
        }

        private static CultureInfo Culture
        {
            get
            {
                if(m_Culture == null)
                    m_Culture = new CultureInfo(CultureID);
                return m_Culture;
            }
        }

        public static string GetUIString(string strIdentifier)
        {
            // Returns null when the identifier is absent from the chosen culture and all its
            // fallbacks.
            return ResourceMgr.GetString(strIdentifier, Culture);
        }
    }

}
