// STAND-IN: the tax authority's e-document gateway (storage API) and the blob storage it hands out
// addresses for, which can't be had here. It serves the calls the client makes (README):
//   POST .../storage/inituploadsigned   signed metadata -> reference number and upload targets
//   PUT  .../blob/{name}                 one encrypted part, checked against its Content-MD5
//   POST .../storage/finishupload        closes the session once every part has arrived
//   GET  .../storage/status/{reference}  100 open, 300 unknown, then 200 with a UPO or above 400
// After the session is finished it unwraps the AES key with its own private key, decrypts and
// joins the parts, unzips the document and compares its SHA-256 with the metadata.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jpk.Models.Xml;
using Jpk.Verification.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gateway
{
    public class GatewayServer : IDisposable
    {
        public const string KeyPassword = "stand-in";

        private readonly HttpListener listener = new HttpListener();
        private readonly string keyPath;
        private readonly string keyPassword;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Target> targets = new Dictionary<string, Target>();

        public GatewayServer(string prefix, string keyPath, string keyPassword)
        {
            listener.Prefixes.Add(prefix);
            this.keyPath = keyPath;
            this.keyPassword = keyPassword;
        }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptAsync);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task AcceptAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;

            try
            {
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }

                lock (sessions)
                {
                    if (request.HttpMethod == "POST" && path.EndsWith("/storage/inituploadsigned"))
                        InitUpload(context, Encoding.UTF8.GetString(body));
                    else if (request.HttpMethod == "POST" && path.EndsWith("/storage/finishupload"))
                        FinishUpload(context, Encoding.UTF8.GetString(body));
                    else if (request.HttpMethod == "GET" && path.Contains("/storage/status/"))
                        Status(context, Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1)));
                    else if (request.HttpMethod == "PUT" && path.Contains("/blob/"))
                        PutBlob(context, Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1)), body);
                    else
                        Json(context, HttpStatusCode.NotFound, Error(404, $"Nieznany adres {request.HttpMethod} {path}."));
                }
            }
            catch (Exception exception)
            {
                Json(context, HttpStatusCode.InternalServerError, Error(500, exception.Message));
            }
        }

        private void InitUpload(HttpListenerContext context, string content)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.LoadXml(content);
            }
            catch (XmlException exception)
            {
                Json(context, HttpStatusCode.BadRequest, Error(122, $"Nieprawidłowy dokument XML: {exception.Message}"));
                return;
            }

            var signatureElement = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
            if (signatureElement == null)
            {
                Json(context, HttpStatusCode.BadRequest, Error(120, "Dokument nie został podpisany."));
                return;
            }

            var signedXml = new SignedXml(document);
            signedXml.LoadXml(signatureElement);
            if (!signedXml.CheckSignature())
            {
                Json(context, HttpStatusCode.BadRequest, Error(121, "Podpis dokumentu jest nieprawidłowy."));
                return;
            }

            InitUploadRequest metadata;
            var signedFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(signedFile, content, Encoding.UTF8);
                var unsigned = new SignatureRemover().RemoveSignature(signedFile);
                metadata = (InitUploadRequest)new XmlSerializer(typeof(InitUploadRequest)).Deserialize(new StringReader(unsigned));
            }
            catch (Exception exception)
            {
                Json(context, HttpStatusCode.BadRequest, Error(122, $"Nie udało się odczytać metadanych: {exception.Message}"));
                return;
            }
            finally
            {
                File.Delete(signedFile);
            }

            var session = new Session { ReferenceNumber = Guid.NewGuid().ToString("N"), Metadata = metadata };
            var blobAddress = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/blob/";
            var uploads = new List<object>();

            foreach (var signature in metadata.DocumentList.SelectMany(x => x.FileSignatureList.FileSignatures))
            {
                var target = new Target { BlobName = Guid.NewGuid().ToString("N"), Session = session, Signature = signature };
                targets.Add(target.BlobName, target);
                session.Targets.Add(target);
                uploads.Add(new
                {
                    target.BlobName,
                    signature.FileName,
                    Url = blobAddress + target.BlobName,
                    Method = "PUT",
                    HeaderList = new[]
                    {
                        new KeyValuePair<string, string>("Content-MD5", signature.HashValue.Hash),
                        new KeyValuePair<string, string>("x-ms-blob-type", "BlockBlob")
                    }
                });
            }

            sessions.Add(session.ReferenceNumber, session);
            Json(context, HttpStatusCode.OK, new { session.ReferenceNumber, TimeoutInSec = 900, RequestToUploadFileList = uploads });
        }

        private void PutBlob(HttpListenerContext context, string blobName, byte[] body)
        {
            Target target;
            if (!targets.TryGetValue(blobName, out target) || target.Session.Finished)
            {
                CloudError(context, HttpStatusCode.NotFound, "BlobNotFound", $"Nie ma miejsca na plik {blobName}.");
                return;
            }

            var md5 = Convert.ToBase64String(MD5.Create().ComputeHash(body));
            // A request with no Content-MD5 header fails here with Md5Mismatch, unlike Azure Blob
            // Storage, which checks the hash only when that header is sent.
            if (md5 != context.Request.Headers["Content-MD5"])
            {
                CloudError(context, HttpStatusCode.BadRequest, "Md5Mismatch", "Skrót MD5 przesłanych danych nie jest zgodny z nagłówkiem Content-MD5.");
                return;
            }

            // The x-ms-blob-type header is never read, so a PUT without it is accepted, unlike
            // Azure Blob Storage, which rejects a Put Blob that lacks it.
            target.Content = body;
            context.Response.StatusCode = (int)HttpStatusCode.Created;
            context.Response.Close();
        }

        private void FinishUpload(HttpListenerContext context, string content)
        {
            var request = JObject.Parse(content);
            var referenceNumber = (string)request["referenceNumber"];
            var blobNames = request["blobNameList"]?.ToObject<string[]>() ?? new string[0];

            Session session;
            if (referenceNumber == null || !sessions.TryGetValue(referenceNumber, out session) || session.Finished)
            {
                Json(context, HttpStatusCode.BadRequest, Error(210, $"Nie ma otwartej sesji {referenceNumber}."));
                return;
            }

            var missing = session.Targets.Where(x => x.Content == null || !blobNames.Contains(x.BlobName)).Select(x => x.Signature.FileName).ToArray();
            if (missing.Any())
            {
                Json(context, HttpStatusCode.BadRequest, Error(211, $"Nie przesłano plików: {string.Join(", ", missing)}."));
                return;
            }

            session.Finished = true;
            Json(context, HttpStatusCode.OK, new { });
        }

        private void Status(HttpListenerContext context, string referenceNumber)
        {
            Session session;
            if (!sessions.TryGetValue(referenceNumber, out session))
            {
                Json(context, HttpStatusCode.OK, new StatusDto(300, "Nieznany numer referencyjny", referenceNumber));
            }
            else if (!session.Finished)
            {
                Json(context, HttpStatusCode.OK, new StatusDto(100, "Rozpoczęto sesję przesyłania plików", null));
            }
            else
            {
                if (session.Status == null)
                {
                    session.Status = Process(session);
                }
                Json(context, HttpStatusCode.OK, session.Status);
            }
        }

        /// <summary>
        /// Decrypts, joins and unzips each document and compares it with its metadata.
        /// </summary>
        private StatusDto Process(Session session)
        {
            var metadata = session.Metadata;
            byte[] key;
            try
            {
                var certificate = new X509Certificate2(keyPath, keyPassword);
                key = ((RSACryptoServiceProvider)certificate.PrivateKey).Decrypt(Convert.FromBase64String(metadata.EncryptionKey.Key), false);
            }
            catch (CryptographicException exception)
            {
                return new StatusDto(410, "Nie udało się odszyfrować klucza dokumentu", exception.Message);
            }

            var receipts = new List<XElement>();

            foreach (var document in metadata.DocumentList)
            {
                byte[] content;
                try
                {
                    var iv = Convert.FromBase64String(document.FileSignatureList.Encryption.AES.IV.Vector);
                    var zip = new MemoryStream();
                    foreach (var signature in document.FileSignatureList.FileSignatures.OrderBy(x => x.OrdinalNumber))
                    {
                        var part = Decrypt(session.Targets.First(x => x.Signature == signature).Content, key, iv);
                        zip.Write(part, 0, part.Length);
                    }

                    zip.Position = 0;
                    using (var archive = new ZipArchive(zip))
                    using (var entry = archive.Entries.Single().Open())
                    using (var unzipped = new MemoryStream())
                    {
                        entry.CopyTo(unzipped);
                        content = unzipped.ToArray();
                    }
                }
                catch (Exception exception) when (exception is CryptographicException || exception is InvalidDataException || exception is InvalidOperationException)
                {
                    return new StatusDto(420, "Nie udało się odszyfrować lub rozpakować dokumentu", $"{document.FileName}: {exception.Message}");
                }

                var hash = Convert.ToBase64String(SHA256.Create().ComputeHash(content));
                if (hash != document.HashValue.Hash)
                {
                    return new StatusDto(415, "Odszyfrowany dokument nie jest zgodny z metadanymi", $"{document.FileName}: skrót SHA-256 {hash} zamiast {document.HashValue.Hash}");
                }

                receipts.Add(new XElement("Dokument",
                    new XElement("NazwaPliku", document.FileName),
                    new XElement("SkrotDokumentu", new XAttribute("algorytm", "SHA-256"), hash)));
            }

            var upo = new XElement("Potwierdzenie",
                new XElement("NumerReferencyjny", session.ReferenceNumber),
                receipts,
                new XElement("DataPrzyjecia", DateTimeOffset.Now.ToString("o")));

            return new StatusDto(200, "Przetwarzanie dokumentu zakończone poprawnie, pobierz UPO", null)
            {
                Upo = upo.ToString()
            };
        }

        private static byte[] Decrypt(byte[] content, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    return decryptor.TransformFinalBlock(content, 0, content.Length);
                }
            }
        }

        private static object Error(int code, string message)
        {
            return new { Message = message, Code = code, RequestId = Guid.NewGuid().ToString("N") };
        }

        private static void Json(HttpListenerContext context, HttpStatusCode statusCode, object content)
        {
            Write(context, statusCode, "application/json", JsonConvert.SerializeObject(content));
        }

        private static void CloudError(HttpListenerContext context, HttpStatusCode statusCode, string code, string message)
        {
            Write(context, statusCode, "application/xml", new XElement("Error", new XElement("Code", code), new XElement("Message", message)).ToString());
        }

        private static void Write(HttpListenerContext context, HttpStatusCode statusCode, string contentType, string content)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private class Session
        {
            public string ReferenceNumber;
            public InitUploadRequest Metadata;
            public readonly List<Target> Targets = new List<Target>();
            public bool Finished;
            public StatusDto Status;
        }

        private class Target
        {
            public string BlobName;
            public Session Session;
            public FileSignature Signature;
            public byte[] Content;
        }

        private class StatusDto
        {
            public int Code { get; }
            public string Description { get; }
            public string Details { get; }
            public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;
            public string Upo { get; set; }

            public StatusDto(int code, string description, string details)
            {
                Code = code;
                Description = description;
                Details = details;
            }
        }
    }
}
