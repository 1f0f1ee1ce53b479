/*
 * Runs validation on three copies of the test document (unchanged, an amount replaced by text, the
 * closing root tag removed) and checks that the answer file holds no line for the valid copy and
 * one line naming the offending element for each broken one.
 */
using System;
using System.IO;
using Bramki;
using Xunit;

namespace Bramki.Tests
{
    public class WalidacjaTesty
    {
        [Fact]
        public void Walidacja_ZapisujeKomunikatyWalidatora()
        {
            string folder = Pomoc.Folder();
            string dokument = File.ReadAllText(folder + "deklaracja.xml");
            File.WriteAllText(folder + "bledna.xml", dokument.Replace("100.00", "sto"));
            File.WriteAllText(folder + "uszkodzona.xml", dokument.Replace("</Deklaracja>", ""));

            foreach (var (plik, komunikat) in new[] { ("deklaracja.xml", ""), ("bledna.xml", "Kwota"), ("uszkodzona.xml", "Deklaracja") })
            {
                // Wynik is static, so it is cleared before each pass.
                Walidacja.Wynik = "";
                Assert.True(Pomoc.Start(folder + "odp.txt", "X", folder + plik, Pomoc.Dane + "deklaracja.xsd", "http://crd.gov.pl/wzor/test/"));
                Walidacja.Wykonaj();

                // Dropping empty entries makes an empty answer file count as zero lines.
                string[] linie = File.ReadAllText(folder + "odp.txt").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(komunikat == "" ? 0 : 1, linie.Length);
                Assert.All(linie, linia => Assert.Contains(komunikat, linia));
            }
        }
    }
}
