/*
 * Static helpers for the online printing code: UTF-8 encoding of strings, lookup and creation of
 * XML child nodes by name, reading attributes with defaults, opening registry keys under the
 * current user, and writing error log entries. The two logging helpers catch any exception thrown
 * by the logger, so a logging failure does not reach the caller.
 */
using System;
using System.Text;
using System.Xml;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    class Helper
    {
        public static byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public static XmlNode GetOrCreateChildNode(XmlDocument xmlRequest, XmlNode node, string name)
        {
            // Looks up without throwing, then appends a new element of that name if none exists,
            // so repeated calls return the same child.
            XmlNode ret = Helper.GetChildNode(node, name, false);
            if (ret == null)
            {
                ret = xmlRequest.CreateElement(name);
                node.AppendChild(ret);
            }

            return ret;
        }
        public static XmlNode GetChildNode(XmlNode node, string name, bool mustExist)
        {
            // Only direct children are searched, in document order, and the first one whose Name
            // matches wins; Name includes any namespace prefix.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes.Item(i);

                if (child.Name == name)
                {
                    return child;
                }
            }

            //Nothing was found, treat it as error or return null
            if (!mustExist)
            {
                return null;
            }

            throw new Exception("Child node '" + name + "' does not exist.");
        }

        public static int GetAttributeAsInt(XmlNode node, string strName, int nDefaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return nDefaultValue;
            }

            for (int i = 0; i < node.Attributes.Count; i++)
            {
                if (node.Attributes.Item(i).Name == strName)
                {
                    // Convert.ToInt32 throws on text that is not a whole number or is outside the
                    // int range; only a missing node, attribute collection or attribute falls back
                    // to nDefaultValue. Example: copies="3" gives 3, while a node with no copies
                    // attribute gives the default.
                    int n = Convert.ToInt32(node.Attributes.Item(i).Value);
                    return n;
                }
            }

            return nDefaultValue;
        }

        public static string GetAttributeAsString(XmlNode node, string strName, string strDefaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return strDefaultValue;
            }

            for (int i = 0; i < node.Attributes.Count; i++)
            {
                if (node.Attributes.Item(i).Name == strName)
                {
                    return node.Attributes.Item(i).Value;
                }
            }

            return strDefaultValue;
        }

        public static Microsoft.Win32.RegistryKey OpenOrCreateSubKey(string path)
        {
            // Opened writable; CreateSubKey also returns a writable key, so the caller gets one
            // either way and owns the returned key.
            Microsoft.Win32.RegistryKey softwareKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
            if (softwareKey == null)
            {
                softwareKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path);
            }

            return softwareKey;
        }

        public static void CheckForNull(string strCaller, string strVarName, object var)
        {
            try
            {
                if (var == null)
                {
                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Error, "Variable '{0}' is null in '{1}'\n", strVarName, strCaller);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteEntry(string From, string StringToLog)
        {
            try
            {
                NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Error, From + "\n" + StringToLog);
            }
            catch (Exception)
            {
            }
        }
    }
}
