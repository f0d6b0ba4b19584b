/*
 * Wraps file and path operations for the rest of the app. Reading bytes or text and writing text
 * turn any failure into a StorageException with a Polish message that names the file. Deleting,
 * moving, sizing and the path helpers let the framework's own exceptions through.
 */
using System;
using System.IO;
using System.Text;

using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Services
{
    public class StorageService : IStorageService
    {
        public string CombinePaths(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public string GetDirectoryName(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        public byte[] GetFileBytes(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception error)
            {
                throw new StorageException($"Nie udało się odczytać pliku {GetFileName(filePath)}.", error);
            }
        }

        public string GetFileName(string filePath)
        {
            // Null or empty input is returned unchanged.
            if (String.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            return Path.GetFileName(filePath);
        }

        public string GetFileNameWithoutExtension(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        public long GetFileSize(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            return fileInfo.Length;
        }

        public string GetFileText(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception error)
            {
                throw new StorageException($"Nie udało się odczytać pliku {GetFileName(filePath)}.{Environment.NewLine}Upewnij się że plik istnieje i nie jest otwarty w innej aplikacji.", error);
            }
        }

        public void MoveFile(string sourcePath, string destinationPath)
        {
            // Any existing destination is removed first because File.Move does not overwrite.
            // File.Delete does nothing when the file is absent.
            DeleteFile(destinationPath);
            File.Move(sourcePath, destinationPath);
        }

        public void WriteFile(string filePath, string content)
        {
            try
            {
                var directoryPath = GetDirectoryName(filePath);

                // Missing parent folders are created first, so the first write into a new data
                // folder succeeds.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // Encoding.UTF8 writes a byte order mark at the start of the file.
                File.WriteAllText(filePath, content, Encoding.UTF8);
            }
            catch (Exception error)
            {
                throw new StorageException($"Nie udało się zapisać pliku {GetFileName(filePath)}.", error);
            }
        }
    }
}
