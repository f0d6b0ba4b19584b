namespace Jpk.Desktop.Contracts
{
    public interface ICompressionService
    {
        /// <summary>
        /// Returns the path of the new archive.
        /// </summary>
        string CompressFile(string filePath);
    }
}
