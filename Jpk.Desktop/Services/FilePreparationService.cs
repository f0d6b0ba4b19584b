/*
 * Compresses a file, splits the compressed result into numbered parts no larger than a given size,
 * then encrypts each part with AES-256 and records each encrypted part's name, size, MD5 hash and
 * path in a FileSignature. SplitFile builds signatures that describe the plain parts, and
 * PrepareFile then overwrites their FileName and ContentLength and fills in the hash for the
 * encrypted files. Each intermediate file is deleted once its successor exists. PrepareFile finds
 * parts by joining the input file's directory with each part's name, so it relies on the
 * compressed file being written in that same directory. The cancellation token is checked between
 * steps, so a cancelled run can leave intermediate files on disk.
 */
using Jpk.Desktop.Contracts;
using Jpk.Models.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Jpk.Desktop.Services
{
    public class FilePreparationService : IFilePreparationService
    {
        private readonly ICryptographyService cryptographyService;
        private readonly ICompressionService compressionService;
        private readonly IStorageService storageService;

        public FilePreparationService(ICryptographyService cryptographyService, ICompressionService compressionService, IStorageService storageService)
        {
            this.cryptographyService = cryptographyService;
            this.compressionService = compressionService;
            this.storageService = storageService;
        }

        public FileSignature[] PrepareFile(string filePath, long maximumPartSizeInBytes, byte[] cipherKey, byte[] cipherIv, CancellationToken cancellationToken)
        {
            string directory = storageService.GetDirectoryName(filePath);

            cancellationToken.ThrowIfCancellationRequested();

            string compressedFilePath = compressionService.CompressFile(filePath);

            cancellationToken.ThrowIfCancellationRequested();

            FileSignature[] fileSignatures = SplitFile(compressedFilePath, maximumPartSizeInBytes, cancellationToken);

            // With several parts the data has been copied into part files, so the compressed file
            // can go. With a single part the signature names the compressed file itself, which the
            // loop below encrypts and then deletes.
            if (fileSignatures.Length > 1)
            {
                // delete no longer needed file
                storageService.DeleteFile(compressedFilePath);
            }

            foreach (var fileSignature in fileSignatures)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string originalFilePath = storageService.CombinePaths(directory, fileSignature.FileName);
                // Every part is encrypted with the same key and IV, which the caller declares once
                // for all parts.
                string encryptedFilePath = cryptographyService.EncryptFileWithAES256(originalFilePath, cipherKey, cipherIv);

                // delete no longer needed file
                storageService.DeleteFile(originalFilePath);

                fileSignature.FileName = storageService.GetFileName(encryptedFilePath);
                // The declared size is the encrypted part's, which AES padding makes larger.
                fileSignature.ContentLength = (int)storageService.GetFileSize(encryptedFilePath);

                // The MD5 is computed over the encrypted bytes, the same file the size above was
                // taken from, and is stored as Base64.
                using (var fileStream = File.OpenRead(encryptedFilePath))
                {
                    var md5 = cryptographyService.CalculateMd5(fileStream);
                    fileSignature.HashValue.Hash = Convert.ToBase64String(md5);
                }

                // Callers read the encrypted file from FilePath; the unencrypted part no longer
                // exists at this point.
                fileSignature.FilePath = encryptedFilePath;
            }

            return fileSignatures;
        }

        private FileSignature[] SplitFile(string filePath, long partSizeInBytes, CancellationToken cancellationToken)
        {
            long contentLength = storageService.GetFileSize(filePath);

            List<FileSignature> fileSignatureList = new List<FileSignature>();

            // Rounds up, so 250 bytes with 100-byte parts gives 3 parts. An empty file gives 0
            // parts and takes the single-part branch with a length of 0.
            var numberOfParts = (int)Math.Ceiling((double)contentLength / partSizeInBytes);

            if (numberOfParts > 1)
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var inputFileStream = File.OpenRead(filePath))
                {
                    int bufferSize = 128;
                    var buffer = new byte[bufferSize];

                    for (int i = 0; i < numberOfParts; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        int currentFileSize = 0;
                        string nextFilePath = $"{filePath}.part{i + 1}";

                        using (var outputFileStream = File.Create(nextFilePath))
                        {
                            int bytesRead;

                            do
                            {
                                // The read is capped to the room left in the current part. For 250
                                // bytes in 100-byte parts, each chunk is min(128, 100) = 100, so
                                // the parts come out as 100, 100 and 50 bytes.
                                int chunkSize = (int)Math.Min(bufferSize, partSizeInBytes - currentFileSize);
                                bytesRead = inputFileStream.Read(buffer, 0, chunkSize);
                                currentFileSize += bytesRead;

                                outputFileStream.Write(buffer, 0, bytesRead);
                            } while (bytesRead > 0 && currentFileSize < partSizeInBytes);
                        }

                        FileSignature fileSignature = new FileSignature
                        {
                            OrdinalNumber = i + 1,
                            FileName = storageService.GetFileName(nextFilePath),
                            ContentLength = currentFileSize,
                            HashValue = new HashValue
                            {
                                Algorithm = "MD5",
                                Encoding = "Base64"
                            }
                        };
                        fileSignatureList.Add(fileSignature);
                    }
                }
            }
            else
            {
                // A file within the limit is not copied: the signature points at the file as it
                // is, with ordinal 1.
                cancellationToken.ThrowIfCancellationRequested();

                FileSignature fileSignature = new FileSignature
                {
                    OrdinalNumber = 1,
                    FileName = storageService.GetFileName(filePath),
                    ContentLength = (int)contentLength,
                    HashValue = new HashValue
                    {
                        Algorithm = "MD5",
                        Encoding = "Base64"
                    }
                };
                fileSignatureList.Add(fileSignature);
            }

            return fileSignatureList.ToArray();
        }
    }
}
