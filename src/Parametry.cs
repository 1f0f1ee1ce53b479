/*
 * Parses and checks the command line and fills Zmienne with the paths, gateway and action the rest
 * of the program uses. args[0] is the response-file path and args[1] the action "W", "S" or "X";
 * each action's own method reads the remaining arguments. Each failure stores a code and text
 * through Odpowiedz, which always returns false, so a check fails with a single return. Success
 * stores code 100. Only a missing argument list or a missing response folder shows a message box,
 * since no response file could be written then.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Bramki
{
    static class Parametry
    {
        public static bool Wykonaj(string[] args)
        { 
            if (args.Length == 0)
            {
                MessageBox.Show("Nie zostały podane parametry", "Program Bramka-eDeklaracje");
                // Returning false makes Main stop without running any action.
                Application.Exit();
                return false;
            }

            if (args.Length > 0)
            {
                Zmienne.PlikOdp = args[0];
                // Only the folder has to exist; Program.Zapisz creates or replaces the file
                // itself. A relative path such as "odp.txt" resolves against the current
                // directory.
                if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(Zmienne.PlikOdp))))
                {
                    MessageBox.Show("Folder pliku odpowiedzi nie istnieje : " + Zmienne.PlikOdp, "Program Bramka-eDeklaracje");
                    Application.Exit();
                    return false;
                }
            }
            else
            {
                MessageBox.Show("Nie został podany plik odpowiedzi", "Program Bramka-eDeklaracje");
                Application.Exit();
                return false;
            }

            if (args.Length > 1)
            {
                Zmienne.Akcja = args[1];
                // Action codes are case-sensitive, so "w" is rejected with 102.
                if (!(Zmienne.Akcja == "W" || Zmienne.Akcja == "S" || Zmienne.Akcja == "X"))
                {
                    return Odpowiedz("102", "Akcja do wykonania jest nieprawidłowa : " + Zmienne.Akcja);
                }
            }
            else
            {
                return Odpowiedz("102","Nie została określona Akcja do wykonania");
            }

            // Each action reads its further arguments from index 2 onward and stops at the first
            // failed check.
            switch (Zmienne.Akcja)
            {
                case "W":
                    if (!Wysylka(args))
                    {
                        return false;
                    }
                    break;

                case "S":
                    if (!Status(args))
                    {
                        return false;
                    }
                    break;

                case "X":
                    if (!Walidacja(args))
                    {
                        return false;
                    }
                    break;
            }

            // The false result is ignored here; the call only records 100 so the response file
            // shows that the parameters passed.
            Odpowiedz("100", "Parametry są poprawne");
            return true;
        }

        /// <summary>
        /// Expects args[2] as the gateway, "P" for production or "T" for test, which picks the
        /// storage address. args[3] is the XML path and args[4] optionally a Ministry of Finance
        /// certificate file. The XAdES file name is then derived from the XML name.
        /// </summary>
        private static bool Wysylka(string[] args)
        {

            if (args.Length > 2)
            {
                Zmienne.Gdzie = args[2];
                if (!(Zmienne.Gdzie == "P" || Zmienne.Gdzie == "T"))
                {
                    return Odpowiedz("112", "Kod bramki jest nieprawidłowy : " + Zmienne.Gdzie);
                }

                if (Zmienne.Gdzie == "P")
                {
                    Zmienne.Adres = "https://e-dokumenty.mf.gov.pl/api/Storage/";
                }
                else
                {
                    Zmienne.Adres = "https://test-e-dokumenty.mf.gov.pl/api/Storage/";
                }
            }
            else
            {
                return Odpowiedz("111", "Nie został podany rodzaj bramki : Produkcyjna / Testowa");
            }

            if (args.Length > 3)
            {
                Zmienne.PlikXml = args[3];
                // Splits the XML path into a folder with a trailing backslash and a bare name,
                // because other code joins them by concatenation. For example, "C:\d\a.xml"
                // becomes "C:\d\" and "a.xml".
                Zmienne.FolderXml = Path.GetDirectoryName(Path.GetFullPath(Zmienne.PlikXml)) + "\\";
                Zmienne.PlikXml = Path.GetFileName(Zmienne.PlikXml);

                if (!File.Exists(Zmienne.FolderXml + Zmienne.PlikXml))
                {
                    return Odpowiedz("122", "Brak jest pliku Xml");
                }

                if (!Directory.Exists(Zmienne.FolderXml))
                {
                    return Odpowiedz("123", "Folder pliku Xml nie istnieje");
                }
            }
            else
            {
                return Odpowiedz("121", "Nie został podany plik XML");
            }

            if (args.Length > 4)
            {
                Zmienne.PlikCer = args[4];
                // An explicitly empty fifth argument is rejected. A missing one is rejected only
                // when Zmienne.Bramka is "J".
                if (Zmienne.PlikCer == string.Empty)
                {
                    return Odpowiedz("108", "Nie został podany plik ceryfikatu Ministerstwa Finansów");
                }

                if (!File.Exists(Zmienne.PlikCer))
                {
                    return Odpowiedz("107", "Brak jest pliku certyfikatu Ministerstwa Finansów");
                }
            }
            else
            {
                if (Zmienne.Bramka == "J")
                {
                    return Odpowiedz("108", "Nie został podany plik ceryfikatu Ministerstwa Finansów");
                }
            }

            // For example, "a.xml" gives PlikNaz "a" and PlikXades "a.xades".
            Zmienne.PlikNaz = Path.GetFileNameWithoutExtension(Zmienne.PlikXml);

            Zmienne.PlikXades = Path.GetFileNameWithoutExtension(Zmienne.PlikXml) + ".xades";

            return true;
        }

        /// <summary>
        /// For a status query, args[2] picks the gateway as in Wysylka and args[3] is the reference
        /// number, stored without further checks.
        /// </summary>
        private static bool Status(string[] args)
        {
            if (args.Length > 2)
            {
                Zmienne.Gdzie = args[2];
                if (!(Zmienne.Gdzie == "P" || Zmienne.Gdzie == "T"))
                {
                    return Odpowiedz("112", "Kod bramki jest nieprawidłowy : " + Zmienne.Gdzie);
                }

                if (Zmienne.Gdzie == "P")
                {
                    Zmienne.Adres = "https://e-dokumenty.mf.gov.pl/api/Storage/";
                }
                else
                {
                    Zmienne.Adres = "https://test-e-dokumenty.mf.gov.pl/api/Storage/";
                }
            }
            else
            {
                return Odpowiedz("111", "Nie został podany rodzaj bramki : Produkcyjna / Testowa");
            }
            if (args.Length > 3)
            {
                Zmienne.NumRef = args[3];
            }
            else
            {
                return Odpowiedz("131", "Nie został podany numer referencyjny");
            }

            return true;
        }

        /// <summary>
        /// For validation, args[2] is the XML path, args[3] an XSD file that must exist, and
        /// args[4] an XSD address taken as given.
        /// </summary>
        private static bool Walidacja(string[] args)
        {
            if (args.Length > 2)
            {
                Zmienne.PlikXml = args[2];
                Zmienne.FolderXml = Path.GetDirectoryName(Path.GetFullPath(Zmienne.PlikXml)) + "\\";
                Zmienne.PlikXml = Path.GetFileName(Zmienne.PlikXml);
                if (!File.Exists(Zmienne.FolderXml + Zmienne.PlikXml))
                {
                    return Odpowiedz("122", "Brak jest pliku Xml");
                }
                if (!Directory.Exists(Zmienne.FolderXml))
                {
                    return Odpowiedz("123", "Folder pliku Xml nie istnieje");
                }
            }
            else
            {
                return Odpowiedz("121", "Nie został podany plik XML");
            }

            if (args.Length > 3)
            {
                Zmienne.PlikXsd = args[3];
                if (!File.Exists(Zmienne.PlikXsd))
                {
                    return Odpowiedz("142", "Brak jest pliku Xsd");
                }
            }
            else
            {
                return Odpowiedz("141", "Nie został podany plik Xsd");
            }
            if (args.Length > 4)
            {
                Zmienne.AdresXsd = args[4];
            }
            else
            {
                return Odpowiedz("151", "Nie został podany adres Xsd");
            }

            return true;
        }
        /// <summary>
        /// Always returns false, so a failing check can record its error and fail in one step. It
        /// writes the Start fields, which are separate from the signing fields set by
        /// Funkcje.Odpowiedz.
        /// </summary>
        public static bool Odpowiedz(string lKod, string lOpis)
        {
            Zmienne.StartKod = lKod;
            Zmienne.StartTekst = lOpis.Trim();

            return false;
        }
    }
}
