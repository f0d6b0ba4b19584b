/*
 * Provides the hashing, random key material and encryption used on files: SHA-256 of a file, MD5
 * of a stream, random 32-byte keys and 16-byte IVs, AES-CBC with PKCS7 padding written to sibling
 * files, and RSA on short byte arrays through X.509 certificates.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Services
{
    public class CryptographyService : ICryptographyService
    {
        public byte[] CalculateSha256(string filePath)
        {
            var sha256 = SHA256.Create();
            using (var stream = File.OpenRead(filePath))
            {
                return sha256.ComputeHash(stream);
            }
        }

        public byte[] CalculateMd5(Stream content)
        {
            var md5 = MD5.Create();           
            // Hashes from the stream's current position to its end, so callers rewind first to
            // cover the whole content.
            return md5.ComputeHash(content);
        }

        public byte[] GenerateRandom256BitsKey()
        {
            var bytes = new byte[32];
            var rng = RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }

        public byte[] GenerateRandom16BytesIv()
        {
            var bytes = new byte[16];
            var rng = RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }

        public string EncryptFileWithAES256(string filePath, byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.BlockSize = 128;
            // Key and IV are assigned after the sizes because changing KeySize or BlockSize clears
            // them; the length of the assigned key sets the actual key size.
            aes.Key = key;
            aes.IV = iv;

            var transform = aes.CreateEncryptor();

            var encryptedFilePath = filePath + ".aes";

            using (var inFile = File.OpenRead(filePath))
            using (var outFile = File.Create(encryptedFilePath))
            using (var crypto = new CryptoStream(outFile, transform, CryptoStreamMode.Write))
            {
                // Disposing the CryptoStream flushes the final PKCS7 block, so output is padded up
                // to a multiple of 16; e.g. 100 input bytes yield 112.
                inFile.CopyTo(crypto);
            }

            return encryptedFilePath;
        }

        public string DecryptFileWithAES256(string filePath, byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.BlockSize = 128;
            aes.Key = key;
            aes.IV = iv;

            var transform = aes.CreateDecryptor();

            // Output is the input path plus .dec, e.g. data.xml.aes becomes data.xml.aes.dec, and
            // any existing file at that path is replaced.
            var decryptedFilePath = filePath + ".dec";

            using (var inFile = File.OpenRead(filePath))
            using (var outFile = File.Create(decryptedFilePath))
            using (var crypto = new CryptoStream(inFile, transform, CryptoStreamMode.Read))
            {
                crypto.CopyTo(outFile);
            }

            return decryptedFilePath;
        }

        public byte[] EncryptWithRSA(byte[] content, string certificatePath)
        {
            var publicKey = new X509Certificate2(certificatePath);
            var provider = (publicKey.PublicKey.Key as RSACryptoServiceProvider);
            
            // Passing false selects PKCS#1 v1.5 padding, so the content must fit in one block: at
            // most 245 bytes with a 2048-bit key.
            return provider.Encrypt(content, false);
        }

        public byte[] DecryptWithRSA(byte[] content, string keyPath, string keyPassword)
        {
            var privateKey = new X509Certificate2(keyPath, keyPassword);
            var provider = (privateKey.PrivateKey as RSACryptoServiceProvider);
            
            return provider.Decrypt(content, false);
        }
    }
}
