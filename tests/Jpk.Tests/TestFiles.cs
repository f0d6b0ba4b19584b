using System;
using System.IO;

namespace Jpk.Tests
{
    /// <summary>
    /// Each test works in its own temporary folder; the working folder is the output folder, as the
    /// program's start sets it, so Schemas and public-key-prd.pem are found.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        static TestFiles()
        {
            Environment.CurrentDirectory = BaseDirectory;
        }

        public string Directory { get; }

        public TestFiles()
        {
            Directory = Path.Combine(Path.GetTempPath(), "jpk-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
        }

        /// <summary>
        /// Copies a file from Data into the folder.
        /// </summary>
        public string CopyData(string dataFileName)
        {
            var path = Path.Combine(Directory, dataFileName);
            File.Copy(Path.Combine(BaseDirectory, "Data", dataFileName), path, true);
            return path;
        }

        public string Write(string fileName, string content)
        {
            var path = Path.Combine(Directory, fileName);
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
