/*
 * Entry point. It configures sending, parses the parameters, unlocks the Chilkat library and
 * creates a private temporary folder with a Zip subfolder. It then runs the chosen action: the
 * signing window for "W", Upo.Wykonaj for "S" and Walidacja.Wykonaj for "X". Results gathered in
 * Zmienne end up in the response file written by Zapisz. Zapisz is called here when parameters or
 * folder creation fail, and from the window on cancel or a failed signature.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Chilkat;

namespace Bramki
{
    static class Program
    {
        /// <summary>
        /// The window and its message loop need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Wysylka.Konfiguruj();

            if (!Parametry.Wykonaj(args))
            {
                Zapisz();
                Application.Exit();
                return;
            }

            // A failed unlock shows a message but writes no response file, unlike the other early
            // exits.
            if (!Odblokuj())
            {
                Application.Exit();
                return;
            }

            if (!Foldery_Tworz())
            {
                Zapisz();
                Application.Exit();
                return;
            }

            switch (Zmienne.Akcja)
            {
                case "W":
                    Okno.Aktywuj();
                    break;

                case "S":
                    Upo.Wykonaj();
                    break;

                case "X":
                    Walidacja.Wykonaj();
                    break;
            }
        }

        private static bool Odblokuj()
        {
            Chilkat.Global xZalaczona = new Chilkat.Global();

            bool success = xZalaczona.UnlockBundle("CHILKAT_UNLOCK_CODE");
            // Requires both a successful call and UnlockStatus equal to 2.
            if (success && xZalaczona.UnlockStatus == 2)
            {
                return true;
            }

            MessageBox.Show("Nie można odblokować biblioteki Chilkat", "Program Bramka");
            return false;
        }

        public static bool Foldery_Tworz()
        {
            string xSciezka;

            xSciezka = System.IO.Path.GetTempPath();              // Windows tymczasowy
            // A random name under the system temporary path gives each run its own folder.
            xSciezka = xSciezka + System.IO.Path.GetRandomFileName();
            System.IO.Directory.CreateDirectory(xSciezka);
            if (!Directory.Exists(xSciezka))
            {
                return Parametry.Odpowiedz("161", "Nie można utworzyć folderu tymczasowego");
            }
            xSciezka = xSciezka + "\\";
            Zmienne.FolderTmp = xSciezka;

            xSciezka = xSciezka + "Zip";
            System.IO.Directory.CreateDirectory(xSciezka);
            if (!Directory.Exists(xSciezka))
            {
                return Parametry.Odpowiedz("162", "Nie można utworzyć folderu tymczasowego - Zip");
            }
            xSciezka = xSciezka + "\\";
            Zmienne.FolderZip = xSciezka;

            // PlikWyn and PlikAes get the same name, and PlikXades is set again the same way as in
            // Parametry. For example, PlikNaz "a" gives "a_aes.xml", "a.zip" and "a.xades".
            Zmienne.PlikWyn = Zmienne.PlikNaz + "_aes.xml";
            Zmienne.PlikAes = Zmienne.PlikNaz + "_aes.xml";
            Zmienne.PlikZip = Zmienne.PlikNaz + ".zip";
            Zmienne.PlikXades = Zmienne.PlikNaz + ".xades";

            return true;
        }

        /// <summary>
        /// Writes nine KEY=value lines joined by CRLF, covering the start, signing and gateway
        /// results, to PlikOdp, replacing any old file. A null field yields an empty value after
        /// "=". Returns false only if the old file is still present after deletion.
        /// </summary>
        public static bool Zapisz()
        {
            string xZawartosc;

            xZawartosc = "STARTKOD=" + Zmienne.StartKod;
            xZawartosc = xZawartosc + "\r\nSTARTTEKST=" + Zmienne.StartTekst;
            xZawartosc = xZawartosc + "\r\nPODPISKOD=" + Zmienne.PodpisKod;
            xZawartosc = xZawartosc + "\r\nPODPISTEKST=" + Zmienne.PodpisTekst;
            xZawartosc = xZawartosc + "\r\nBRAMKAKOD=" + Zmienne.BramkaKod;
            xZawartosc = xZawartosc + "\r\nBRAMKATEKST=" + Zmienne.BramkaTekst;
            xZawartosc = xZawartosc + "\r\nBRAMKANUMREF=" + Zmienne.BramkaNumRef;
            xZawartosc = xZawartosc + "\r\nBRAMKABLOBID=" + Zmienne.BramkaBlobId;
            xZawartosc = xZawartosc + "\r\nBRAMKAUPO=" + Zmienne.BramkaUPO;

            if (File.Exists(Zmienne.PlikOdp))
            {
                File.Delete(Zmienne.PlikOdp);
                if (File.Exists(Zmienne.PlikOdp)) { return false; }
            }

            System.IO.File.WriteAllText(Zmienne.PlikOdp, xZawartosc);

            return true;
        }
    }
}
