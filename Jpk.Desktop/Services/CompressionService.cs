/*
 * Writes a zip archive next to the given file, named by appending .zip, and returns the archive
 * path. The archive holds that file as its single entry under its bare file name.
 */
using System.IO.Compression;
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Services
{
    public class CompressionService : ICompressionService
    {
        private readonly IStorageService storageService;

        public CompressionService(IStorageService storageService)
        {
            this.storageService = storageService;
        }

        public string CompressFile(string filePath)
        {
            var newFilePath = filePath + ".zip";
            // The old archive is removed first because ZipArchiveMode.Create fails when the target
            // path already exists.
            storageService.DeleteFile(newFilePath);

            using (ZipArchive archive = ZipFile.Open(newFilePath, ZipArchiveMode.Create))
            {                
                archive.CreateEntryFromFile(filePath, storageService.GetFileName(filePath));
            }

            return newFilePath;
        }
    }
}
