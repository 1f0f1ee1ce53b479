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
            var args = new[] { odp }.Concat(parametry.Select(p => p.EndsWith(".xml") ? Pomoc.Dane + p : p)).ToArray();

            Assert.False(Pomoc.Start(args));
            Assert.True(Program.Zapisz());

            Assert.StartsWith("STARTKOD=" + kod + "\r\nSTARTTEKST=" + tekst + "\r\nPODPISKOD=", File.ReadAllText(odp));
        }
    }
}
