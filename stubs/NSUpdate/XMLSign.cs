// Stand-in for the NSUpdate COM server's XMLSign object: enveloped XML-DSig (RSA) signatures of a
// whole XML file, made with a PFX and checked against an X.509 certificate.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Nokia.MILEDEX.NSUpdate
{
    public interface IXMLSign
    {
        void SignXMLFile(string strXMLInFilename, string strXMLOutFilename, string strFilePFX, string strPFXPasskey);

        bool VerifyXMLFile(string strXMLFile, object certificate);

        bool VerifyXMLFileCer(string strXMLFile, string strCerFile);
    }

    public class XMLSignClass : IXMLSign
    {
        /// <summary>
        /// Writes the input document with an enveloped signature over the whole document, made
        /// with the PFX's private key and carrying its certificate.
        /// </summary>
        public void SignXMLFile(string strXMLInFilename, string strXMLOutFilename, string strFilePFX, string strPFXPasskey)
        {
            X509Certificate2 pfx = new X509Certificate2(strFilePFX, strPFXPasskey, X509KeyStorageFlags.Exportable);
            XmlDocument doc = Load(strXMLInFilename);

            SignedXml signed = new SignedXml(doc);
            signed.SigningKey = pfx.PrivateKey;
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(pfx));
            signed.ComputeSignature();

            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            doc.Save(strXMLOutFilename);
        }

        /// <summary>
        /// True when the file carries exactly one signature, it covers the whole document, and it
        /// verifies with the public key of the certificate (DER bytes).
        /// </summary>
        public bool VerifyXMLFile(string strXMLFile, object certificate)
        {
            return Verify(strXMLFile, new X509Certificate2((byte[])certificate));
        }

        public bool VerifyXMLFileCer(string strXMLFile, string strCerFile)
        {
            return Verify(strXMLFile, new X509Certificate2(strCerFile));
        }

        private static bool Verify(string strXMLFile, X509Certificate2 certificate)
        {
            XmlDocument doc;
            try
            {
                doc = Load(strXMLFile);
            }
            catch (XmlException)
            {
                return false;
            }
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
                return false;

            SignedXml signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)signatures[0]);
            if (signed.SignedInfo.References.Count != 1 || ((Reference)signed.SignedInfo.References[0]).Uri != "")
                return false;
            return signed.CheckSignature(certificate.PublicKey.Key);
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.Load(path);
            return doc;
        }
    }
}
