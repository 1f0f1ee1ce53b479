/*
 * Checks how Pomoc.Start reads the command line. A wrong action or a missing argument makes it
 * return false. Program.Zapisz still writes the response file, which begins with the expected
 * STARTKOD and STARTTEKST. Bare file names are resolved against the current folder, and Start then
 * succeeds with STARTKOD=100 and shows no message.
 */
using System.IO;
using System.Linq;
using Bramki;
using Xunit;

namespace Bramki.Tests
{
    public class ParametryTesty
    {
        [Theory]
        [InlineData("102", "Akcja do wykonania jest nieprawidłowa : Q", "Q")]
        [InlineData("108", "Nie został podany plik ceryfikatu Ministerstwa Finansów", "W", "T", "deklaracja.xml")]
        [InlineData("131", "Nie został podany numer referencyjny", "S", "T")]
        public void BledneParametry_ZapisujaKodStartu(string kod, string tekst, params string[] parametry)
        {
            string odp = Pomoc.Folder() + "odp.txt";
            // The response path comes first, and only .xml names get the data folder. For example,
            // ("W", "T", "deklaracja.xml") becomes [odp, "W", "T", Dane + "deklaracja.xml"], which
            // has no MF certificate and so gives 108.
            var args = new[] { odp }.Concat(parametry.Select(p => p.EndsWith(".xml") ? Pomoc.Dane + p : p)).ToArray();

            Assert.False(Pomoc.Start(args));
            // Zapisz must write the file even though Start failed.
            Assert.True(Program.Zapisz());

            Assert.StartsWith("STARTKOD=" + kod + "\r\nSTARTTEKST=" + tekst + "\r\nPODPISKOD=", File.ReadAllText(odp));
        }

        /// <summary>
        /// The response file and the document given by bare names are in the current folder.
        /// </summary>
        [Theory]
        [InlineData("W", "T", "deklaracja.xml", "mf.cer")]
        [InlineData("X", "deklaracja.xml", "deklaracja.xsd", "http://crd.gov.pl/wzor/test/")]
        public void NazwyBezFolderu_WskazujaFolderBiezacy(params string[] parametry)
        {
            string folder = Pomoc.Folder();
            Directory.SetCurrentDirectory(folder);
            // Only mf.cer and .xsd files get the data path, so "odp.txt" and "deklaracja.xml" stay
            // bare and must be found in the folder made current above.
            var args = new[] { "odp.txt" }.Concat(parametry.Select(p => p == "mf.cer" || p.EndsWith(".xsd") ? Pomoc.Dane + p : p)).ToArray();

            bool wynik = false;
            // An empty result from Komunikaty means no message was shown. The lambda captures
            // Start's result.
            Assert.Equal("", Pomoc.Komunikaty(() => wynik = Pomoc.Start(args)));
            Assert.True(wynik, Zmienne.StartTekst);
            Assert.True(Program.Zapisz());
            Assert.StartsWith("STARTKOD=100\r\n", File.ReadAllText(folder + "odp.txt"));
        }
    }
}
