using System;
using System.Reflection;
using System.Resources;

using Nokia.MILEDEX.NSUpdate;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Instances of this class sign and verify an XML file using the RSA algorithm
    /// The class does not provide any public constructor; all of its methods are static. 
    /// The method entry point for signing an XML file is SignXMLFile. 
    /// In order to verify a signed XML file, use the method VerifyXMLFile
    /// </summary>
    public class NXMLRSig
    {
        #region construction

        private NXMLRSig() { }

        #endregion

        #region XML Sign methods
        /// <summary>
        /// Signs a XML file with a PFX certificate
        /// </summary>
        /// <param name="strXMLInFilename">the filename of the input XML file</param>
        /// <param name="strXMLOutFilename">the filename of the output XMl file</param>
        /// <param name="strFilePFX">the filename of the certificate file in PFX format</param>
        /// <param name="strPFXPasskey">the passkey to access the PFX certificate file</param>
        public static void SignXMLFile(string strXMLInFilename, string strXMLOutFilename, string strFilePFX, string strPFXPasskey)
        {
            IXMLSign xmlsign = new XMLSignClass();
            xmlsign.SignXMLFile(strXMLInFilename, strXMLOutFilename, strFilePFX, strPFXPasskey);
        }
        /// <summary>
        /// Verifies a XML file using the RSA algorithm and a given public key
        /// </summary>
        /// <param name="strXMLFile">the filename of the XML file, which is to be verified</param>
        /// <param name="certificate">the public key, which is used in the verification process</param>
        public static bool VerifyXMLFile(string strXMLFile, byte[] certificate)
        {
            IXMLSign xmlsign = new XMLSignClass();
            return xmlsign.VerifyXMLFile(strXMLFile, certificate);
        }
        /// <summary>
        /// Verifies a XML file using the RSA algorithm and a given public key file
        /// </summary>
        /// <param name="strXMLFile">the filename of the parsed XML file</param>
        /// <param name="strCerFile">the filename of the public key file</param>
        public static bool VerifyXMLFile(string strXMLFile, string strCerFile)
        {
            IXMLSign xmlsign = new XMLSignClass();
            return xmlsign.VerifyXMLFileCer(strXMLFile, strCerFile);
        }

        /// <summary>
        /// Verifies a XML file using the RSA algorithm
        /// </summary>
        /// <param name="strXMLFile">the filename of the parsed XML file</param>
        public static bool VerifyXMLFile(string strXMLFile)
        {
            return VerifyXMLFile(strXMLFile, GetDefaultCer());
        }
        protected static byte[] GetDefaultCer()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            ResourceManager resManager = new ResourceManager("Nokia.MILEDEX.UpdateLib.BinResource", a);
            byte[] bin = resManager.GetObject("XMLSignPubKey") as byte[];
            if (null == bin)
            {
                throw new System.MissingFieldException("XMLSignPubKey");
            }
            return bin;
        }       
        #endregion
    }
}
