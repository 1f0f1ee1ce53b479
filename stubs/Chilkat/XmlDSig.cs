// Stand-in for Chilkat's XmlDSig class: checks an XML signature with .NET's SignedXml.
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Chilkat
{
    public class XmlDSig
    {
        private XmlDocument document;
        private XmlElement signature;

        public bool LoadSignatureSb(StringBuilder sb)
        {
            try
            {
                document = XmlDSigGen.Load(sb.Text);
            }
            catch (XmlException)
            {
                return false;
            }
            signature = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
            return signature != null;
        }

        /// <summary>
        /// Checks the signature value with the certificate in its key info, and the reference
        /// digests: SignedXml checks both whatever verifyReferenceDigests says.
        /// </summary>
        public bool VerifySignature(bool verifyReferenceDigests)
        {
            var signedXml = new SignedXml(document);
            try
            {
                signedXml.LoadXml(signature);
                X509Certificate2 certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>().Select(d => d.Certificates[0] as X509Certificate2).FirstOrDefault();
                return certificate != null && signedXml.CheckSignature(certificate, true);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
