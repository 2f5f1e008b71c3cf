using System;
using System.Globalization;
using System.Xml;
using Nokia.ElneBex;

namespace Nokia.ElneBex
{
	/// <summary>
	/// Holds one loaded error XML document and reads the first errorentry from it. ParseXMLError
	/// must run before the getters, or they find no nodes.
	/// </summary>
	public class ExceptionXMLParser
	{
        /// <summary>
        /// A null XmlResolver stops the parser from fetching external entities or DTDs while it
        /// loads the error text.
        /// </summary>
        protected XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
        public ExceptionXMLParser()
        {
        }

        /// <summary>
        /// Read the first error entry description from thhe error xml
        /// </summary>
        /// <returns></returns>
        public string GetTopErrorString()
        {
            XmlNodeList errorNodeList = this.xmlDoc.SelectNodes("error/errorentry/description");

            if (errorNodeList.Count > 0)
            {
                return (errorNodeList[0].InnerText);
            }

            return ("");
        }

        /// <summary>
        /// Read the first error entry error code from the error xml
        /// </summary>
        /// <returns>Top error error code as a long integer</returns>
        public long? GetTopErrorCode()
        {
            XmlNodeList errorNodeList = this.xmlDoc.SelectNodes("error/errorentry/errorcode");

            if (errorNodeList.Count > 0)
            {
                // Throws FormatException or OverflowException if the code text is not an integer
                // within the range of long.
                return (long.Parse(errorNodeList[0].InnerText, CultureInfo.InvariantCulture));
            }

            return (null);
        }

        /// <summary>
        /// Load the xml error string
        /// </summary>
        /// <param name="strErrorXML">
        /// Error xml string
        /// </param>
        /// <returns>True if the string is parsed ok, false otherwise</returns>
        public bool ParseXMLError(string strErrorXML)
        {
            try
            {
                // On failure the previous content of the document is not relied upon; callers
                // should check the return value.
                this.xmlDoc.LoadXml(strErrorXML);
            }
            catch (Exception)
            {
                return (false);
            }

            return (true);
        }
	}
}
