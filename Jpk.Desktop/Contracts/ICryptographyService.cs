/*
 * Hashes files and streams, makes a random AES key and IV, encrypts a file with AES-256, and
 * encrypts bytes with a certificate's RSA key.
 */
using System.IO;

namespace Jpk.Desktop.Contracts
{
    public interface ICryptographyService
    {
        byte[] CalculateSha256(string filePath);
        byte[] CalculateMd5(Stream content);
        byte[] GenerateRandom256BitsKey();
        byte[] GenerateRandom16BytesIv();
        /// <summary>
        /// Returns the path of the encrypted file.
        /// </summary>
        string EncryptFileWithAES256(string filePath, byte[] key, byte[] iv);
        byte[] EncryptWithRSA(byte[] content, string certificatePath);
    }
}
