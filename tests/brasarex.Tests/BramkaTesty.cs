using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bramki;
using EDokumenty;
using Xunit;

namespace Bramki.Tests
{
    /// <summary>
    /// Sending and status through the e-dokumenty stand-in on this machine.
    /// </summary>
    public class BramkaTesty : IDisposable
    {
        private readonly string adres = Pomoc.AdresBramki();
        private readonly Storage bramka;

        public BramkaTesty()
        {
            bramka = new Storage(adres, new X509Certificate2(Pomoc.Dane + "mf.pfx", "test"));
        }

        public void Dispose()
        {
            bramka.Stop();
        }

        /// <summary>
        /// Upo.Wykonaj waits for its request: as in action S, it runs on a thread with no window.
        /// </summary>
        private static void Sprawdz()
        {
            Task.Run(() => Upo.Wykonaj()).Wait();
        }

        /// <summary>
        /// Action W up to a signed document in a new folder, which it returns.
        /// </summary>
        private string Podpisz()
        {
            string folder = Pomoc.Folder();
            Assert.True(Pomoc.Start(folder + "odp.txt", "W", "T", folder + "deklaracja.xml", Pomoc.Dane + "mf.cer"));
            Zmienne.Adres = adres;
            new Okno();
            Okno.Certyfikat = Pomoc.Certyfikat("Jan Testowy");
            Assert.True(Podpis.Wykonaj());
            return folder;
        }

        /// <summary>
        /// As in the window: the sending goes on in the window's message loop.
        /// </summary>
        private static void Wyslij()
        {
            Task wysylka = Wysylka.Wykonaj();
            while (!wysylka.IsCompleted)
            {
                Application.DoEvents();
            }
        }

        [Fact]
        public void Wysylka_PrzesylaDokumentAStatusZwracaUpo()
        {
            string folder = Podpisz();
            Wyslij();

            string odpowiedz = File.ReadAllText(folder + "odp.txt");
            Assert.Contains("\r\nBRAMKAKOD=200\r\nBRAMKATEKST=Poprawnie zakończona sesja\r\nBRAMKANUMREF=" + Zmienne.BramkaNumRef + "\r\nBRAMKABLOBID=" + Zmienne.BramkaBlobId + "\r\n", odpowiedz);
            Assert.Matches("^[0-9a-f]{32}$", Zmienne.BramkaNumRef);
            Assert.Matches("^[0-9a-f]{32}$", Zmienne.BramkaBlobId);

            string numer = Zmienne.BramkaNumRef;
            Assert.True(Pomoc.Start(folder + "odp.txt", "S", "T", numer));
            Zmienne.Adres = adres;
            Sprawdz();

            string skrot;
            using (SHA256 sha256 = SHA256.Create())
            {
                skrot = Convert.ToBase64String(sha256.ComputeHash(File.ReadAllBytes(folder + "deklaracja.xml")));
            }
            odpowiedz = File.ReadAllText(folder + "odp.txt");
            Assert.Contains("\r\nBRAMKAKOD=200\r\n", odpowiedz);
            Assert.Contains("\r\nBRAMKANUMREF=" + numer + "\r\n", odpowiedz);
            Assert.Contains("<NumerReferencyjny>" + numer + "</NumerReferencyjny>", odpowiedz);
            Assert.Contains("<SkrotDokumentu>" + skrot + "</SkrotDokumentu>", odpowiedz);
        }

        /// <summary>
        /// A changed signed value fails InitUploadSigned, a changed encrypted file fails the PUT, and a
        /// stopped gateway fails the connection: each failure is saved in the response file.
        /// </summary>
        [Fact]
        public void Wysylka_BladBramkiZapisujeKod()
        {
            foreach (var (zmiana, kod) in new (Action<string>, string)[] {
                (folder => File.WriteAllText(folder + "deklaracja.xades", File.ReadAllText(folder + "deklaracja.xades").Replace("<DocumentType>JPK<", "<DocumentType>JPX<")), "400"),
                (folder => File.AppendAllText(Zmienne.FolderTmp + Zmienne.PlikAes, " "), "400"),
                (folder => bramka.Stop(), "320") })
            {
                string folder = Podpisz();
                zmiana(folder);
                Wyslij();
                Assert.Contains("\r\nBRAMKAKOD=" + kod + "\r\n", File.ReadAllText(folder + "odp.txt"));
            }
        }

        [Fact]
        public void Status_NieznanyNumerIBramkaNiedostepna()
        {
            string folder = Pomoc.Folder();
            Assert.True(Pomoc.Start(folder + "odp.txt", "S", "T", "nieznany"));
            Zmienne.Adres = adres;
            Sprawdz();
            Assert.Contains("\r\nBRAMKAKOD=404\r\n", File.ReadAllText(folder + "odp.txt"));

            // A path that the gateway does not serve: its HTTP status is recorded.
            Zmienne.Adres = adres.Replace("Storage", "Brak");
            Sprawdz();
            Assert.Contains("\r\nBRAMKAKOD=400\r\nBRAMKATEKST='Bad Request'\r\n", File.ReadAllText(folder + "odp.txt"));

            bramka.Stop();
            Sprawdz();
            Assert.Contains("\r\nBRAMKAKOD=390\r\nBRAMKATEKST=Nie udało sie sprawdzić statusu wyjatek : ", File.ReadAllText(folder + "odp.txt"));
        }
    }
}
