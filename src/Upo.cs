/*
 * Asks the gateway for the status of the submission numbered Zmienne.NumRef and stores the
 * returned code, description and Upo text in Zmienne. Wykonaj blocks until the check ends, whether
 * it succeeds or fails, and only then calls Program.Zapisz.
 */
namespace Bramki
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public class Upo
    {
        private static readonly HttpClient client = new HttpClient();

        public static void Wykonaj()
        {
            Sprawdz().Wait();
            Program.Zapisz();
        }

         
        private static async Task Sprawdz()
        {
            try
            {
                HttpResponseMessage response1 = await client.GetAsync(Zmienne.Adres+"Status/"+ Zmienne.NumRef);
                var content1 = await response1.Content.ReadAsStringAsync();
                if (response1.IsSuccessStatusCode)
                {
                    // A 2xx answer other than OK sets nothing, so earlier results stay.
                    if (response1.StatusCode.ToString() == "OK")
                    {
                        // Code 300 is replaced at once by the parsed Code and Description, which
                        // become empty if they are missing.
                        Odpowiedz("300", "Status pobrany");

                        string lKod = Bramka.Wartosc(content1, "Code", "N");
                        string lTekst = Bramka.Wartosc(content1, "Description", "C");
                        string lUpo = Bramka.Wartosc(content1, "Upo", "R");

                        Zmienne.BramkaKod = lKod;
                        Zmienne.BramkaTekst = lTekst;
                        Zmienne.BramkaUPO = lUpo;
                        Zmienne.BramkaNumRef = Zmienne.NumRef;

                    }
                }
                else
                {
                    Bramka.Blad(response1);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the network or from parsing, is recorded as code 390 with
                // its message and does not leave Sprawdz.
                Odpowiedz("390", "Nie udało sie sprawdzić statusu wyjatek : " + ex.Message);
            }

        }

        private static void Odpowiedz(string lKod, string lTekst)
        {
            Zmienne.BramkaKod = lKod;
            Zmienne.BramkaTekst = lTekst;
        }

    }
}
