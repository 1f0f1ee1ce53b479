/*
 * Checks and stores the files used in signing. It confirms the input XML exists, clears and then
 * confirms the XAdES output file, and loads, verifies and writes the signed content held in
 * Podpis.Zawartosc. Each failing check reports through Odpowiedz and then returns false so the
 * caller can stop. Odpowiedz records the code and text in Zmienne for the response file and can
 * echo the text into the window's action log.
 */
using System;
using System.IO;

using Chilkat;

namespace Bramki
{
    class Funkcje
    {
        public static bool Xml_Sprawdz()
        {
            // The path is built by plain concatenation, so FolderXml must already end with a
            // backslash, which Parametry arranges.
            if (!(File.Exists(Zmienne.FolderXml + Zmienne.PlikXml)))
            {
                Funkcje.Odpowiedz("202", "Brak jest pliku XML", true);
                return false;
            }

            return true;
        }

        public static bool Xades_Usun()
        {
            if (File.Exists(Zmienne.FolderXml + Zmienne.PlikXades))
            {
                File.Delete(Zmienne.FolderXml + Zmienne.PlikXades);
                // Checks again after deleting, so a file that survives deletion is reported as
                // code 201 instead of being overwritten later.
                if (File.Exists(Zmienne.FolderXml + Zmienne.PlikXades))
                {
                    Funkcje.Odpowiedz("201", "Nie można usunąć istniejącego pliku Xades", true);
                    return false;
                }
            }

            return true;
        }

        public static bool Xades_Sprawdz()
        {
            if (!(File.Exists(Zmienne.FolderXml + Zmienne.PlikXades)))
            {
                Funkcje.Odpowiedz("251", "Plik Xades nie został poprawnie zapisany", true);
                return false;
            }

            return true;
        }

        public static bool Xades_Weryfikuj()
        {
            XmlDSig sDsig = new XmlDSig();
            // The signature is read from the in-memory builder, not from the file written by
            // Xades_Zapisz, so verification does not depend on whether the file was written first.
            bool success = sDsig.LoadSignatureSb(Podpis.Zawartosc);

            if (success != true)
            {
                Funkcje.Odpowiedz("206", "Nie udało się wczytać podpisanego pliku", true);
                return false;
            }

            bool verifyReturnsTrue = sDsig.VerifySignature(true);

            if (verifyReturnsTrue != true)
            {
                Funkcje.Odpowiedz("207", "Weryfikacja utworzonego podpisu nie powiodła się", true);
                return false;
            }

            return true;
        }

        public static bool Xades_Zapisz()
        {
            bool success = Podpis.Zawartosc.WriteFile(Zmienne.FolderXml + Zmienne.PlikXades, "utf-8", false);

            if (success != true)
            {
                Funkcje.Odpowiedz("205", "Nie można zapisać pliku Xades", true);
                return false;
            }

            return true;
        }

        public static void Odpowiedz(string lKod, string lOpis, bool lAkcja = true, bool lNowa = false)
        {
            // An empty code only logs the text and leaves any earlier recorded code and text in
            // place.
            if (!string.IsNullOrEmpty(lKod))
            {
                Zmienne.PodpisKod = lKod;
                Zmienne.PodpisTekst = lOpis.Trim();
            }

            if (lAkcja)
            {
                // Akcja_Linia works through the static window instance, so a call with lAkcja true
                // needs an Okno to have been constructed.
                Okno.Akcja_Linia(lOpis, lNowa);
            }

            return;
        }
    }
}
