/*
 * Puts file system work behind an interface that is handed to services: joining paths, taking
 * names apart, reading a file's size, and reading, writing, moving and deleting files.
 */
namespace Jpk.Desktop.Contracts
{
    public interface IStorageService
    {
        string CombinePaths(params string[] paths);
        void DeleteFile(string filePath);
        string GetDirectoryName(string filePath);
        string GetFileName(string filePath);
        string GetFileNameWithoutExtension(string filePath);
        long GetFileSize(string filePath);
        /// <summary>
        /// Throws StorageException when the file cannot be read.
        /// </summary>
        string GetFileText(string filePath);
        void MoveFile(string sourcePath, string destinationPath);
        void WriteFile(string filePath, string content);
    }
}
