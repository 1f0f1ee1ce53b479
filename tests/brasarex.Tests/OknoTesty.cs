/*
 * Drives the signing window as action W shows it. Each test runs Pomoc.Start with a response file,
 * the declaration and the MF certificate, then builds and shows an Okno. It waits through Czekaj
 * until the certificate list is filled, then works the controls by name. The tests check the
 * listed certificates with and without chb_Wszystkie, signing with a certificate that has no
 * private key, and cancelling.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bramki;
using Xunit;

namespace Bramki.Tests
{
    /// <summary>
    /// The signing window, shown as action W shows it.
    /// </summary>
    public class OknoTesty
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, response
        /// file and window.
        /// </summary>
        private readonly string folder = Pomoc.Folder();
        private readonly Okno okno;

        public OknoTesty()
        {
            Assert.True(Pomoc.Start(folder + "odp.txt", "W", "T", folder + "deklaracja.xml", Pomoc.Dane + "mf.cer"));
            okno = new Okno();
            okno.Show();
        }

        /// <summary>
        /// Runs the window's messages until the condition holds, ten seconds at most.
        /// </summary>
        private static void Czekaj(Func<bool> warunek)
        {
            // The list fills only as the window handles its messages, so the loop pumps them; the
            // last Assert fails the test on a timeout instead of letting it go on with an empty
            // list.
            DateTime koniec = DateTime.Now.AddSeconds(10);
            while (!warunek() && DateTime.Now < koniec)
            {
                Application.DoEvents();
            }
            Assert.True(warunek());
        }

        [Fact]
        public void Okno_ListujeCertyfikaty()
        {
            var lista = (ComboBox)okno.Controls["cmb_Certyfikat"];
            Czekaj(() => lista.Items.Count > 0);

            // Valid today with a private key: the signer's certificate, not the MF one.
            Assert.Equal(new object[] { "Wystawiony dla : Jan Testowy     Ważny od : 2020-01-01  do : 2099-12-31" }, lista.Items.Cast<object>());
            Assert.Equal("Testowe Centrum Certyfikacji", okno.Controls["txt_Dostawca"].Text);

            ((CheckBox)okno.Controls["chb_Wszystkie"]).Checked = true;
            // With chb_Wszystkie checked, the MF certificate is listed as well as the signer's.
            Assert.Contains(lista.Items.Cast<string>(), p => p.StartsWith("Wystawiony dla : Bramka Testowa MF     Ważny od : "));
            int wszystkie = lista.Items.Count;

            // The list is emptied first, so an equal count proves that btn_Odswiez reads the
            // certificates again.
            lista.Items.Clear();
            ((Button)okno.Controls["btn_Odswiez"]).PerformClick();
            Assert.Equal(wszystkie, lista.Items.Count);
            okno.Close();
        }

        [Fact]
        public void Podpisz_CertyfikatBezKlucza_ZostawiaOknoGotowe()
        {
            var lista = (ComboBox)okno.Controls["cmb_Certyfikat"];
            Czekaj(() => lista.Items.Count > 0);
            ((CheckBox)okno.Controls["chb_Wszystkie"]).Checked = true;
            // The MF certificate is the one the test name calls a certificate without a key.
            lista.SelectedIndex = lista.Items.Cast<string>().ToList().FindIndex(p => p.StartsWith("Wystawiony dla : Bramka Testowa MF "));

            // Pomoc.Komunikaty gives "Podpis cyfrowy" for the click, and both buttons must still
            // be enabled afterwards.
            Assert.Equal("Podpis cyfrowy", Pomoc.Komunikaty(() => ((Button)okno.Controls["btn_Podpisz"]).PerformClick()));
            Assert.True(okno.Controls["btn_Podpisz"].Enabled && okno.Controls["btn_Zamknij"].Enabled);
            okno.Close();
        }

        [Fact]
        public void Anuluj_ZapisujeKod291IZamykaOkno()
        {
            // Anuluj once the window is active and has read the certificates.
            Czekaj(() => ((ComboBox)okno.Controls["cmb_Certyfikat"]).Items.Count > 0);
            ((Button)okno.Controls["btn_Zamknij"]).PerformClick();
            // Closing happens through the window's messages, so the test waits until it is hidden
            // before reading the response file.
            Czekaj(() => !okno.Visible);

            Assert.Contains("\r\nPODPISKOD=291\r\nPODPISTEKST=Anulowanie podpisu\r\n", File.ReadAllText(folder + "odp.txt"));
        }
    }
}
