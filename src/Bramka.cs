/*
 * Pulls values out of gateway response text by plain string search, without a JSON or HTTP parser.
 * Wartosc reads one field of a response body, and Blad reads the status code and reason phrase of
 * a failed response into the shared Zmienne result fields, replacing what was there.
 */
namespace Bramki
{
    using System;
    using System.Net.Http;

    public class Bramka
    {

        #region Public methods

        /// <summary>
        /// Reads the value after the quoted key according to lTyp: N for an unquoted value, C for a
        /// quoted one, R for the rest of the text. Any other type, a missing key or a key at index
        /// 0 gives an empty string.
        /// </summary>
        public static string Wartosc(string lTekst, string lKod, string lTyp)
        {
            string lWynik = "";
            int lPos = lTekst.IndexOf("\"" + lKod + "\"");

            if (lPos > 0)
            {
                if (lTyp == "N")
                {
                    // The offset skips both key quotes and the colon, so in {"Code":200,...} the
                    // key is at 1 and 1+4+3 = 8 starts at 200, which is read up to the next comma.
                    lTekst = lTekst.Substring(lPos + (lKod.Length) + 3);
                    lPos = lTekst.IndexOf(",");
                    if (lPos > 0)
                    {
                        lWynik = lTekst.Substring(0, lPos);
                    }
                }
                else if (lTyp == "C")
                {
                    lTekst = lTekst.Substring(lPos + (lKod.Length) + 4);
                    lPos = lTekst.IndexOf("\"");
                    if (lPos > 0)
                    {
                        lWynik = lTekst.Substring(0, lPos);
                    }
                }
                else if (lTyp == "R")
                {
                    lWynik = lTekst.Substring(lPos + (lKod.Length) + 4);
                }
            }
            return lWynik;
        }

        public static void Blad(System.Net.Http.HttpResponseMessage lOdpowiedz)
        {
            int lPos, lEnd;

            string lKod = "", lTekst = "";

            string lKluczKod = "";

            string lString = "";

            string lKluczTekst = "";

            // Relies on the response's ToString text, such as StatusCode: 404, ReasonPhrase: 'Not
            // Found', ...; the stored phrase keeps its single quotes.
            lString = lOdpowiedz.ToString();

            lKluczKod = "StatusCode:";
            lPos = lString.IndexOf(lKluczKod);
            if (lPos > -1)
            {
                lString = lString.Substring(lPos + lKluczKod.Length);
                lEnd = lString.IndexOf(",");
                lKod = lString.Substring(0, lEnd);
                lKod = lKod.Trim();

                lKluczTekst = "ReasonPhrase:";
                lPos = lString.IndexOf(lKluczTekst);
                if (lPos > -1)
                {
                    lString = lString.Substring(lPos + lKluczTekst.Length);
                    lEnd = lString.IndexOf(",");
                    lTekst= lString.Substring(0, lEnd);

                    lTekst = lTekst.Trim();

                }
            }

            Zmienne.BramkaKod = lKod;
            Zmienne.BramkaTekst = lTekst;

            
        }


        #endregion Public methods
    }
}
