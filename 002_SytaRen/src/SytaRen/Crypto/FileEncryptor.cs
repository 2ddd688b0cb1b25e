/*
 * Encrypts text or bytes to a file and reads them back. The public methods only convert UTF-8 text
 * and do the file I/O, while Encrypt and Decrypt work on the byte layout salt (16 bytes), IV (16),
 * cipher text, MAC (32). Both derive their keys the same way from the salt at the front of the
 * data. Decrypt must therefore read the salt before it can check the MAC, and it checks the MAC
 * before it decrypts anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SytaRen.Crypto
{
    /// <summary>
    /// Encrypts files with the key it is handed. Each file holds a random salt and IV, the AES-256
    /// (CBC) cipher text and an HMAC-SHA256 over all of it. The AES and HMAC keys are derived from
    /// the key and the salt with PBKDF2, so a wrong key or a changed file fails to decrypt with a
    /// CryptographicException.
    /// </summary>
    public class FileEncryptor
    {
        private const int SALT_SIZE = 16;
        private const int IV_SIZE = 16;
        private const int KEY_SIZE = 32;
        private const int MAC_SIZE = 32;
        /// <summary>
        /// The sizes and the iteration count must stay the same for files already written, since
        /// decryption derives the keys again with them.
        /// </summary>
        private const int ITERATIONS = 10000;

        private readonly string key;

        public FileEncryptor(string key)
        {
            this.key = key;
        }

        public void EncryptString(string text, string path)
        {
            EncryptBytes(Encoding.UTF8.GetBytes(text), path);
        }

        public void EncryptBytes(byte[] bytes, string path)
        {
            File.WriteAllBytes(path, Encrypt(bytes));
        }

        public string DecryptFileToString(string path)
        {
            return Encoding.UTF8.GetString(DecryptFileToBytes(path));
        }

        public byte[] DecryptFileToBytes(string path)
        {
            return Decrypt(File.ReadAllBytes(path));
        }

        private byte[] Encrypt(byte[] plain)
        {
            var salt = new byte[SALT_SIZE];
            using (var random = RandomNumberGenerator.Create())
            {
                // A fresh salt for each file gives each file its own keys, even under the same
                // key.
                random.GetBytes(salt);
            }
            byte[] aesKey, macKey;
            DeriveKeys(salt, out aesKey, out macKey);

            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                // GenerateIV makes a new random IV, which is stored after the salt because
                // decryption needs it.
                aes.GenerateIV();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                var body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                {
                    // The MAC covers the salt, the IV and the cipher text, so a change to any of
                    // them fails the check.
                    return body.Concat(hmac.ComputeHash(body)).ToArray();
                }
            }
        }

        private byte[] Decrypt(byte[] data)
        {
            // The smallest accepted length is 64 bytes; a shorter array cannot hold the salt, the
            // IV and the MAC.
            if (data.Length < SALT_SIZE + IV_SIZE + MAC_SIZE)
            {
                throw new CryptographicException("Encrypted file is too short.");
            }
            var salt = data.Take(SALT_SIZE).ToArray();
            byte[] aesKey, macKey;
            DeriveKeys(salt, out aesKey, out macKey);

            var bodyLength = data.Length - MAC_SIZE;
            using (var hmac = new HMACSHA256(macKey))
            {
                var expected = hmac.ComputeHash(data, 0, bodyLength);
                var difference = 0;
                // Differences are ORed together over all 32 bytes instead of stopping at the first
                // mismatch, so the check takes the same time wherever the bytes differ.
                for (var i = 0; i < MAC_SIZE; i++)
                {
                    difference |= expected[i] ^ data[bodyLength + i];
                }
                if (difference != 0)
                {
                    throw new CryptographicException("Wrong key or changed file.");
                }
            }

            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = data.Skip(SALT_SIZE).Take(IV_SIZE).ToArray();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var cipherStart = SALT_SIZE + IV_SIZE;
                    // The cipher text lies between the IV and the MAC: a 112-byte file holds 112 -
                    // 32 - 32 = 48 bytes of it, three AES blocks.
                    return decryptor.TransformFinalBlock(data, cipherStart, bodyLength - cipherStart);
                }
            }
        }

        private void DeriveKeys(byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            using (var derive = new Rfc2898DeriveBytes(key, salt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                // Two successive GetBytes calls return consecutive bytes of one PBKDF2 output, so
                // the AES key and the HMAC key differ.
                aesKey = derive.GetBytes(KEY_SIZE);
                macKey = derive.GetBytes(KEY_SIZE);
            }
        }
    }
}
