// Stand-in for Chilkat's CertStore and Cert classes, over the current user's personal store of .NET.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Chilkat
{
    public class CertStore
    {
        private X509Certificate2Collection certificates = new X509Certificate2Collection();

        public int NumCertificates => certificates.Count;

        public bool OpenCurrentUserStore(bool readOnly)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(readOnly ? OpenFlags.ReadOnly : OpenFlags.ReadWrite);
                certificates = new X509Certificate2Collection(store.Certificates);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// An index out of range throws here, from the collection's indexer; Chilkat's
        /// GetCertificate returns null on failure.
        /// </summary>
        public Cert GetCertificate(int index) => new Cert(certificates[index]);
    }

    public class Cert
    {
        internal readonly X509Certificate2 X509;

        internal Cert(X509Certificate2 x509)
        {
            X509 = x509;
        }

        public string SubjectCN => X509.GetNameInfo(X509NameType.SimpleName, false);
        public string IssuerCN => X509.GetNameInfo(X509NameType.SimpleName, true);
        public DateTime ValidFrom => X509.NotBefore;
        public DateTime ValidTo => X509.NotAfter;
        public bool HasKeyContainer => X509.HasPrivateKey;

        public bool HasPrivateKey() => X509.HasPrivateKey;
    }
}
