using System;
using System.IO;
using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Client.Services
{
    /// <summary>
    /// Appends exceptions to a log file beside the sent-documents history.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object writeLock = new object();

        private readonly string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JPK Data", "log.txt");

        public void LogException(Exception exception)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                lock (writeLock)
                {
                    File.AppendAllText(filePath, $"{DateTimeOffset.Now:o} {exception}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
                // A log that can't be written must not break the program.
            }
        }
    }
}
