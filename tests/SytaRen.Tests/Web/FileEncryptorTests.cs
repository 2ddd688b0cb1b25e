/*
 * Round-trips a string and raw bytes through FileEncryptor in a temp folder of each test's own,
 * and checks that decryption throws with a wrong key or a flipped byte. The constructor creates
 * the folder, and Dispose deletes it with its contents.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SytaRen.Crypto;
using Xunit;

namespace SytaRen.Tests.Web
{
    public class FileEncryptorTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "FileEncryptorTests-" + Guid.NewGuid());

        public FileEncryptorTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EncryptedRequestCacheReadsBackWithTheSameKey()
        {
            var path = Path.Combine(folder, "cache.dat");
            var json = "{\"request\":{\"url_path\":\"api/v1/session/data\"}}";
            // The bytes 0 and 255 cover both ends of the byte range.
            var body = new byte[] { 0, 1, 2, 250, 255 };

            new FileEncryptor("cache-key").EncryptString(json, path);
            new FileEncryptor("cache-key").EncryptBytes(body, path + ".body");

            // The file on disk must not show the plain request path.
            Assert.DoesNotContain("session/data", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
            // A new instance built from the same key string decrypts, so nothing but that string
            // is needed to read the file.
            var reader = new FileEncryptor("cache-key");
            Assert.Equal(json, reader.DecryptFileToString(path));
            Assert.Equal(body, reader.DecryptFileToBytes(path + ".body"));
        }

        [Fact]
        public void WrongKeyOrChangedFileFails()
        {
            var path = Path.Combine(folder, "cache.dat");
            new FileEncryptor("cache-key").EncryptString("secret request", path);

            Assert.ThrowsAny<CryptographicException>(() => new FileEncryptor("other-key").DecryptFileToString(path));

            var bytes = File.ReadAllBytes(path);
            // Flipping the lowest bit of the middle byte must also make decryption throw some
            // CryptographicException.
            bytes[bytes.Length / 2] ^= 1;
            File.WriteAllBytes(path, bytes);
            Assert.ThrowsAny<CryptographicException>(() => new FileEncryptor("cache-key").DecryptFileToString(path));
        }
    }
}
