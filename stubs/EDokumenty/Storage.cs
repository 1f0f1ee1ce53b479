// Stand-in for the Ministry of Finance's e-dokumenty Storage API: InitUploadSigned, the PUT of the encrypted
// file, FinishUpload and Status, on an HttpListener. It checks the XAdES signature and the manifest, keeps the
// uploaded file, then decrypts it with the gateway's private key and compares the document's SHA-256 with the
// manifest's. Answers are compact JSON (no space after ':'), with Upo last in a status.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace EDokumenty
{
    public class Storage
    {
        private static readonly XNamespace Ns = "http://e-dokumenty.mf.gov.pl";

        private readonly HttpListener listener = new HttpListener();
        private readonly string address;
        private readonly X509Certificate2 key;
        private readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();

        private class Upload
        {
            public string BlobName, EncryptionKey, IV, FileName, Sha256, Md5;
            public byte[] Content;
            public int Code = 100;
            public string Description = "Rozpoczęto sesję przesyłania pliku", Upo = "";
        }

        /// <summary>
        /// address is the base address, as http://127.0.0.1:8080/api/Storage/; key holds the gateway's
        /// private key, whose certificate the program gets as its MF certificate file.
        /// </summary>
        public Storage(string address, X509Certificate2 key)
        {
            this.address = address;
            this.key = key;
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                byte[] body;
                using (var content = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(content);
                    body = content.ToArray();
                }
                string path = context.Request.Url.AbsolutePath.Substring(new Uri(address).AbsolutePath.Length);
                var (status, json) = Answer(context.Request.HttpMethod, path, context.Request.Headers, body);
                byte[] answer = Encoding.UTF8.GetBytes(json);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private (int, string) Answer(string method, string path, System.Collections.Specialized.NameValueCollection headers, byte[] body)
        {
            lock (uploads)
            {
                if (method == "POST" && path == "InitUploadSigned")
                {
                    return InitUploadSigned(Encoding.UTF8.GetString(body));
                }
                if (method == "PUT" && path.StartsWith("Blob/"))
                {
                    return Put(path.Substring(5), headers, body);
                }
                if (method == "POST" && path == "FinishUpload")
                {
                    return FinishUpload(Encoding.UTF8.GetString(body));
                }
                if (method == "GET" && path.StartsWith("Status/"))
                {
                    return Status(path.Substring(7));
                }
                return Error(404, 100, "Nieznane żądanie " + method + " " + path);
            }
        }

        private (int, string) InitUploadSigned(string xades)
        {
            // The signature is checked with the Chilkat stand-in's XmlDSig, which reads it from a file.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xades);
            var xml = new Chilkat.Xml();
            var signed = new Chilkat.StringBuilder();
            var dsig = new Chilkat.XmlDSig();
            bool valid = xml.LoadXmlFile(file) && xml.GetXmlSb(signed) && dsig.LoadSignatureSb(signed) && dsig.VerifySignature(true);
            File.Delete(file);
            if (!valid)
            {
                return Error(400, 120, "Podpis dokumentu jest nieprawidłowy");
            }

            XElement manifest = XElement.Parse(xades);
            XElement document = manifest.Element(Ns + "DocumentList")?.Element(Ns + "Document");
            XElement encrypted = document?.Descendants(Ns + "FileSignature").FirstOrDefault();
            var upload = new Upload
            {
                BlobName = Guid.NewGuid().ToString("N"),
                EncryptionKey = (string)manifest.Element(Ns + "EncryptionKey"),
                IV = (string)document?.Descendants(Ns + "IV").FirstOrDefault(),
                FileName = (string)document?.Element(Ns + "FileName"),
                Sha256 = (string)document?.Element(Ns + "HashValue"),
                Md5 = (string)encrypted?.Element(Ns + "HashValue"),
            };
            if (new[] { upload.EncryptionKey, upload.IV, upload.FileName, upload.Sha256, upload.Md5 }.Any(string.IsNullOrEmpty))
            {
                return Error(400, 130, "Manifest dokumentu jest niekompletny");
            }

            string reference = Guid.NewGuid().ToString("N");
            uploads[reference] = upload;
            // The real InitUploadSigned answer lists the blob in a RequestToUploadFileList array,
            // with its method and headers. This stub gives one flat BlobName and Url instead.
            return (200, "{\"ReferenceNumber\":\"" + reference + "\",\"BlobName\":\"" + upload.BlobName + "\",\"Url\":\"" + address + "Blob/" + upload.BlobName + "\"}");
        }

        private (int, string) Put(string blobName, System.Collections.Specialized.NameValueCollection headers, byte[] content)
        {
            Upload upload = uploads.Values.FirstOrDefault(u => u.BlobName == blobName);
            if (upload == null)
            {
                return Error(404, 140, "Nieznany plik " + blobName);
            }
            string md5;
            using (MD5 hash = MD5.Create())
            {
                md5 = Convert.ToBase64String(hash.ComputeHash(content));
            }
            // A missing Content-MD5 header fails here. Azure Blob Storage's Put Blob, whose
            // x-ms-blob-type header this imitates, treats Content-MD5 as optional and checks it
            // only when it is sent.
            if (headers["x-ms-blob-type"] != "BlockBlob" || headers["Content-MD5"] != md5 || upload.Md5 != md5)
            {
                return Error(400, 150, "Skrót MD5 pliku jest nieprawidłowy");
            }
            upload.Content = content;
            return (201, "");
        }

        private (int, string) FinishUpload(string json)
        {
            string reference = Regex.Match(json, "\"ReferenceNumber\":\\s*\"([^\"]*)\"").Groups[1].Value;
            if (!uploads.TryGetValue(reference, out Upload upload) || upload.Content == null)
            {
                return Error(400, 160, "Nie przesłano pliku dla numeru referencyjnego " + reference);
            }

            // All processing ends inside this call, so the next Status already holds the final
            // code. The real service processes the document after FinishUpload has returned.
            try
            {
                using (RSA rsa = key.GetRSAPrivateKey())
                using (Aes aes = Aes.Create())
                {
                    aes.Key = rsa.Decrypt(Convert.FromBase64String(upload.EncryptionKey), RSAEncryptionPadding.Pkcs1);
                    aes.IV = Convert.FromBase64String(upload.IV);
                    using (var decrypted = new CryptoStream(new MemoryStream(upload.Content), aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var zip = new ZipArchive(decrypted))
                    using (Stream document = zip.GetEntry(upload.FileName)?.Open() ?? throw new InvalidDataException("Brak pliku " + upload.FileName + " w archiwum"))
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        if (Convert.ToBase64String(sha256.ComputeHash(document)) != upload.Sha256)
                        {
                            throw new InvalidDataException("Skrót SHA-256 dokumentu jest nieprawidłowy");
                        }
                    }
                }
                upload.Code = 200;
                upload.Description = "Przetwarzanie dokumentu zakończone poprawnie";
                upload.Upo = "<Potwierdzenie><NumerReferencyjny>" + reference + "</NumerReferencyjny><NazwaPliku>" + SecurityElement.Escape(upload.FileName)
                    + "</NazwaPliku><SkrotDokumentu>" + upload.Sha256 + "</SkrotDokumentu><DataPrzyjecia>" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "</DataPrzyjecia></Potwierdzenie>";
            }
            catch (Exception e) when (e is CryptographicException || e is InvalidDataException)
            {
                upload.Code = 400;
                upload.Description = "Przetwarzanie dokumentu zakończone błędem: " + e.Message;
            }
            return (200, "{}");
        }

        private (int, string) Status(string reference)
        {
            if (!uploads.TryGetValue(reference, out Upload upload))
            {
                upload = new Upload { Code = 404, Description = "Nie znaleziono dokumentu o numerze referencyjnym " + reference };
            }
            return (200, "{\"Code\":" + upload.Code + ",\"Description\":" + Json(upload.Description) + ",\"Upo\":" + Json(upload.Upo) + "}");
        }

        private static (int, string) Error(int status, int code, string message)
        {
            return (status, "{\"Code\":" + code + ",\"Message\":" + Json(message) + "}");
        }

        private static string Json(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
