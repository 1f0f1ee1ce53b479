/*
 * Runs action W without showing the window: Pomoc.Start, an Okno given the signer's certificate,
 * then Podpis.Wykonaj. The saved XAdES must pass Funkcje.Xades_Weryfikuj with code 200, and fail
 * with 207 once a signed value changes. The MF private key must open the AES key from the
 * manifest, and that key must decrypt the zip, whose entry equals the original declaration.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Bramki;
using Xunit;

namespace Bramki.Tests
{
    public class PodpisTesty
    {
        [Fact]
        public void Podpisz_SzyfrujeDokumentIPodpisujeManifest()
        {
            string folder = Pomoc.Folder();
            Assert.True(Pomoc.Start(folder + "odp.txt", "W", "T", folder + "deklaracja.xml", Pomoc.Dane + "mf.cer"));
            // The window is built but never shown. The certificate is set through the static
            // Okno.Certyfikat.
            new Okno();
            Okno.Certyfikat = Pomoc.Certyfikat("Jan Testowy");

            Assert.True(Podpis.Wykonaj(), Zmienne.PodpisKod + Zmienne.PodpisTekst);
            Assert.Equal("200", Zmienne.PodpisKod);
            Assert.True(File.Exists(folder + "deklaracja_aes.xml"));
            string xades = File.ReadAllText(folder + "deklaracja.xades");

            // The saved file verifies; with one signed value changed it does not.
            foreach (var (tekst, kod) in new[] { (xades, "200"), (xades.Replace("<DocumentType>JPK<", "<DocumentType>JPX<"), "207") })
            {
                File.WriteAllText(folder + "test.xades", tekst);
                var xml = new Chilkat.Xml();
                Assert.True(xml.LoadXmlFile(folder + "test.xades"));
                // Each round reloads the file through Chilkat.Xml into Podpis.Zawartosc before
                // Xades_Weryfikuj runs.
                Podpis.Zawartosc = new Chilkat.StringBuilder();
                xml.GetXmlSb(Podpis.Zawartosc);
                Assert.Equal(kod == "200", Funkcje.Xades_Weryfikuj());
                Assert.Equal(kod, Zmienne.PodpisKod);
            }

            // The MF private key opens the AES key, which opens the zip with the document.
            XNamespace ns = "http://e-dokumenty.mf.gov.pl";
            XElement manifest = XElement.Parse(xades);
            // The manifest's FormCode is checked against the form in the data declaration.
            Assert.Equal("PIT-37", (string)manifest.Descendants(ns + "FormCode").Single());
            var mf = new X509Certificate2(Pomoc.Dane + "mf.pfx", "test");
            using (Aes aes = Aes.Create())
            {
                aes.Key = ((RSACryptoServiceProvider)mf.PrivateKey).Decrypt(Convert.FromBase64String((string)manifest.Element(ns + "EncryptionKey")), false);
                aes.IV = Convert.FromBase64String((string)manifest.Descendants(ns + "IV").Single());
                // The encrypted zip is read from Zmienne.FolderTmp + Zmienne.PlikAes.
                using (var zaszyfrowany = new CryptoStream(File.OpenRead(Zmienne.FolderTmp + Zmienne.PlikAes), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var zip = new ZipArchive(zaszyfrowany))
                using (var dokument = new StreamReader(zip.GetEntry("deklaracja.xml").Open()))
                {
                    Assert.Equal(File.ReadAllText(Pomoc.Dane + "deklaracja.xml"), dokument.ReadToEnd());
                }
            }
        }
    }
}
