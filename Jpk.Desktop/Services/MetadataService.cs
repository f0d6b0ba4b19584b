/*
 * Builds the upload request for a JPK file. It generates a random AES-256 key and IV, records the
 * original file's size and SHA-256 hash, and encrypts the key with RSA. It then has the file
 * preparation service compress, split and encrypt the file, and attaches the resulting part
 * signatures together with the packaging and cipher parameters. The size and hash are taken before
 * PrepareFile runs, so they describe the unprocessed file. SaveMetadata writes a request as XML
 * beside the JPK file.
 */
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Contracts;
using Jpk.Models.Xml;
using System;
using System.Text;
using System.Threading;

namespace Jpk.Desktop.Services
{
    public class MetadataService : IMetadataService
    {
        private readonly ICryptographyService cryptographyService;
        private readonly IFilePreparationService filePreparationService;
        private readonly IXmlSerializationService xmlSerializationService;
        private readonly IStorageService storageService;
        private readonly IConfigurationService configurationService;

        public MetadataService(ICryptographyService cryptographyService, IFilePreparationService filePreparationService,
            IXmlSerializationService xmlSerializationService, IStorageService storageService, IConfigurationService configurationService)
        {
            this.cryptographyService = cryptographyService;
            this.filePreparationService = filePreparationService;
            this.xmlSerializationService = xmlSerializationService;
            this.storageService = storageService;
            this.configurationService = configurationService;
        }

        public InitUploadRequest GenerateMetadata(string jpkFilePath, CancellationToken cancellationToken)
        {
            long contentLength = storageService.GetFileSize(jpkFilePath);
            // This key and IV encrypt every part. The request declares the key RSA-encrypted, and
            // the IV in plain Base64.
            byte[] cipherKey = cryptographyService.GenerateRandom256BitsKey();
            byte[] cipherIv = cryptographyService.GenerateRandom16BytesIv();

            cancellationToken.ThrowIfCancellationRequested();

            InitUploadRequest initUploadRequest = new InitUploadRequest
            {
                DocumentType = "JPK",
                EncryptionKey = new EncryptionKey
                {
                    Algorithm = "RSA",
                    Mode = "ECB",
                    Padding = "PKCS#1",
                    Encoding = "Base64",
                    Key = GetEncryptionKey(cipherKey)
                },
                Version = "01.02.01.20160617",
                DocumentList = new[]
                {
                    new Document
                    {
                        FormCode = GetFormCode(),
                        FileName = storageService.GetFileName(jpkFilePath),
                        ContentLength = contentLength,
                        HashValue = new HashValue
                        {
                            Algorithm = "SHA-256",
                            Encoding = "Base64",
                            Hash = GetJpkFileHash(jpkFilePath)
                        }
                    }
                }
            };

            cancellationToken.ThrowIfCancellationRequested();

            // The part size limit comes from configuration; PrepareFile decides how many parts
            // this yields.
            var fileSignatureList = filePreparationService.PrepareFile(jpkFilePath, configurationService.MaxPartSizeInBytes,
                cipherKey, cipherIv, cancellationToken);

            // The request holds exactly one document, so the part signatures are attached to index
            // 0.
            initUploadRequest.DocumentList[0].FileSignatureList = new FileSignatureList
            {
                Packaging = new Packaging
                {
                    SplitZip = new SplitZip
                    {
                        Mode = "zip",
                        Type = "split"
                    }
                },
                Encryption = new Encryption
                {
                    AES = new AES
                    {
                        Size = 256,
                        Block = 16,
                        Mode = "CBC",
                        Padding = "PKCS#7",
                        IV = new IV
                        {
                            Bytes = 16,
                            Encoding = "Base64",
                            Vector = Convert.ToBase64String(cipherIv)
                        }
                    }
                },
                FilesNumber = fileSignatureList.Length,
                FileSignatures = fileSignatureList
            };

            return initUploadRequest;
        }

        private FormCode GetFormCode()
        {
            return new FormCode
            {
                Code = "JPK_VAT",
                SystemCode = "JPK_VAT (1)",
                SchemaVersion = "1-0"
            };
        }

        private string GetEncryptionKey(byte[] key)
        {
            // The AES key is sent only in RSA-encrypted form, using the public key named here, and
            // then Base64-encoded for the XML.
            byte[] encryptedKey = cryptographyService.EncryptWithRSA(key, "public-key-prd.pem");
            return Convert.ToBase64String(encryptedKey);
        }

        private string GetJpkFileHash(string jpkFilePath)
        {
            // This hash covers the original JPK file, whereas the per-part MD5 hashes cover the
            // encrypted parts.
            byte[] hash = cryptographyService.CalculateSha256(jpkFilePath);
            return Convert.ToBase64String(hash);
        }

        public string SaveMetadata(InitUploadRequest metadata, string jpkFilePath, CancellationToken cancellationToken)
        {
            // For a file "C:\data\jpk.xml" the metadata goes to "C:\data\jpk.upload.xml".
            string metadataFileName = storageService.GetFileNameWithoutExtension(jpkFilePath) + ".upload.xml";
            string metadataFilePath = storageService.CombinePaths(storageService.GetDirectoryName(jpkFilePath), metadataFileName);

            // Checked before serializing, so a cancelled call writes nothing.
            cancellationToken.ThrowIfCancellationRequested();

            string xmlMetadata = xmlSerializationService.Serialize(metadata);
            storageService.WriteFile(metadataFilePath, xmlMetadata);

            return metadataFilePath;
        }
    }
}
