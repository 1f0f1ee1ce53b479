/*
 * Sends a submission to the gateway in three requests, each needing the previous one's response.
 * InitUploadSigned posts the signed XML and returns a reference number, a blob name and an upload
 * URL. The file PlikAes from FolderTmp is then PUT to that URL, and FinishUpload links the blob to
 * the reference number. A failing step records its status through Bramka.Blad and stops, and
 * results go to the shared Zmienne fields.
 */
namespace Bramki
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;

    public class Wysylka
    {
        private static readonly HttpClient client = new HttpClient();

        public static async Task Wykonaj()
        {

            Okno.Akcja_Linia("Wysyłanie na bramkę ... ", true);
            try
            {

                string str = System.IO.File.ReadAllText(Zmienne.FolderXml + Zmienne.PlikXades, Encoding.UTF8);
                // The signed XML is read as UTF-8 text and posted as StringContent with its
                // default text/plain type.
                HttpResponseMessage response1 = await client.PostAsync(Zmienne.Adres+"InitUploadSigned?enableValidateQualifiedSignature=True", new StringContent(str));
                var content1 = await response1.Content.ReadAsStringAsync(); 

                // A failed status code is never OK, so this test amounts to a non-2xx check, and
                // the return still runs the finally block.
                if (!response1.IsSuccessStatusCode &  response1.StatusCode.ToString() != "OK")
                {
                    Bramka.Blad(response1);
                    return;
                }

                // All three values are read as quoted strings, and a missing one becomes an empty
                // string.
                string lNumRef = Bramka.Wartosc(content1, "ReferenceNumber", "C");
                string lBlobName = Bramka.Wartosc(content1, "BlobName", "C");
                string lUrl = Bramka.Wartosc(content1, "Url", "C");

                byte[] lB64;
                // The Content-MD5 header carries the Base64 of the file's MD5 hash so the storage
                // service can check the upload. The file is read once for the hash and again as
                // the upload stream.
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    lB64 = md5.ComputeHash(File.ReadAllBytes(Zmienne.FolderTmp + Zmienne.PlikAes));
                }

                Stream lStream = new FileStream(Zmienne.FolderTmp + Zmienne.PlikAes, FileMode.Open);
                var content2 = new StreamContent(lStream);
                content2.Headers.Add("Content-MD5", Convert.ToBase64String(lB64));
                // BlockBlob is the blob type that Azure Blob Storage requires in this header when
                // a blob is created with a single PUT.
                content2.Headers.Add("x-ms-blob-type", "BlockBlob");

                HttpResponseMessage response2 = await client.PutAsync(lUrl, content2);
                var content = await response2.Content.ReadAsStringAsync();
                if (response2.IsSuccessStatusCode)
                {
                    if (response2.StatusCode.ToString() == "Created")
                    {
                        // The file stream is closed here after a 201 Created response, and below
                        // after a failed one.
                        lStream.Close();
                    }
                }
                else
                {
                    lStream.Close();
                    Bramka.Blad(response2);
                    return;
                }

                
                // The JSON is built by concatenation, so ReferenceNumber abc and BlobName x1 give
                // {"ReferenceNumber":"abc", "AzureBlobNameList":["x1"]}.
                string lImport = "{\"ReferenceNumber\":\"" + lNumRef + "\", \"AzureBlobNameList\":[\"" + lBlobName + "\"]}";
                HttpResponseMessage response3 = await client.PostAsync(Zmienne.Adres + "FinishUpload", new StringContent(lImport, Encoding.UTF8, "application/json"));
                var content3 = await response3.Content.ReadAsStringAsync();

                if (response3.IsSuccessStatusCode)
                {
                    if(response3.StatusCode.ToString() == "OK")
                    {
                        Okno.Akcja_Linia("OK", false);
                        Zmienne.BramkaNumRef = lNumRef;
                        Zmienne.BramkaBlobId = lBlobName;
                        // Code 200 is set only when FinishUpload answers OK. A 2xx other than OK
                        // keeps the earlier BramkaKod.
                        Odpowiedz("200", "Poprawnie zakończona sesja");
                    }
                }
                else
                {
                    Bramka.Blad(response3);
                }
            }
            catch (Exception ex)
            {
                // Code 320 covers exceptions from any step, including file reads and network
                // errors.
                Odpowiedz("320", "Nie udało sie wysłać pliku - wyjatek : " + ex.Message);
            }
            finally
            {
                // Every end of the sending, a failure included, saves the response and closes the
                // window.
                Program.Zapisz();
                Okno.Zakoncz();
            }
        }

        private static void Odpowiedz(string lKod, string lTekst)
        {
            Zmienne.BramkaKod = lKod;
            Zmienne.BramkaTekst = lTekst;
        }

        public static void Konfiguruj()
        {

            Zmienne.Bramka = "J";

        }

    }
}
