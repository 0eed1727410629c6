/*
 * Encrypts a stream with a freshly generated AES key and packs the result into one byte array. The
 * AES key itself is encrypted by a caller-supplied encoder such as EncryptKey, which uses RSA with
 * the embedded public key. DecryptStreamAsync reads the same layout back: two little-endian Int32
 * lengths, the encrypted key, the IV, then the ciphertext. It hands the encrypted key to an
 * asynchronous decoder to recover the AES key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

// ReSharper disable InconsistentNaming

namespace Helpers
{
    /// <summary>
    /// Encryption and decryption for transferring items over the network.
    /// </summary>
    internal static class CryptoHelper
    {
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>uvRLrd8ll+Rj7qCKUcBFpr2Q2G0AEkugf2ZJ1mGadd07I2BOjZVdXKmoj7WFRMEMs0EPkUs9ggCZSWS8doCE84Hf2d/sq5aKQjSaOHVhtYwTbICevZ9ZEDEfx1+vkl9zSzxQi//9Ysrzr8NDyWyYsl3wwBEjTu/ml3wVi+WgL+AyeViAHlR0eqc7sznHdZYvriy+K1JjPlO3BeuM/pNWtJYmiBR8Bmx0POp8ghz9FZ9uHPzdISnPfrlqYo1gr82Ab28367gDOC/CWTVCLrSPsJvkElilMYqV98vOG0WEed5aKBBbaSnJeintdqDDQhNDuL/fEKFvKqsX61qLh27tXQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static byte[] EncryptKey(byte[] data)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(CryptoHelper.PublicKeyXml);
                // Padding is OAEP with SHA-256, so the receiving side must decrypt with the
                // matching private key and the same padding.
                return rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA256);
            }
        }

        public static byte[] EncryptStream(Stream input, Func<byte[], byte[]> keyEncoder)
        {
            using (var aes = Aes.Create())
            {
                // Aes.Create supplies a new random key and IV on each call, so every output
                // carries its own key.
                var keyMessage = keyEncoder(aes.Key);
                using (var output = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(output))
                    {
                        bw.Write(keyMessage.Length);
                        bw.Write(aes.IV.Length);
                        bw.Write(keyMessage);
                        bw.Write(aes.IV);
                        // Disposing the CryptoStream writes the final padded block, so ToArray
                        // must come after this block ends; MemoryStream.ToArray still works once
                        // the stream has been closed. Input is read from its current position to
                        // its end.
                        using (var cs = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            input.CopyTo(cs);
                        }
                        return output.ToArray();
                    }
                }
            }
        }

        public static async Task<byte[]> DecryptStreamAsync(Stream input, Func<byte[], Task<byte[]>> keyDecoder)
        {
            using (var br = new BinaryReader(input, System.Text.Encoding.UTF8, true))
            {
                var keyMessageLength = br.ReadInt32();
                var ivLength = br.ReadInt32();
                // Both header lengths are read before any ciphertext. The decryptor uses the
                // default AES mode and padding, which must match the ones EncryptStream used.
                var keyMessage = CryptoHelper.ReadExactly(br, keyMessageLength);
                var iv = CryptoHelper.ReadExactly(br, ivLength);
                var key = await keyDecoder(keyMessage);
                using (var aes = Aes.Create())
                {
                    var decMessage = aes.CreateDecryptor(key, iv);
                    using (var ms = new MemoryStream())
                    {
                        using (var outStream = new CryptoStream(input, decMessage, CryptoStreamMode.Read))
                        {
                            await outStream.CopyToAsync(ms);
                        }

                        return ms.ToArray();
                    }
                }
            }
        }

        private static byte[] ReadExactly(BinaryReader br, int count)
        {
            if (count < 0)
                throw new InvalidDataException("Negative length in encrypted message header");
            using (var ms = new MemoryStream())
            {
                var buffer = new byte[Math.Min(count, 4096)];
                // Read may return fewer bytes than asked, so this loops until count bytes arrive.
                // For 10000 bytes the buffer is 4096, and full reads take 4096, 4096, then 1808. A
                // count of zero returns an empty array, and a stream that ends early throws
                // EndOfStreamException.
                while (ms.Length < count)
                {
                    var read = br.Read(buffer, 0, (int)Math.Min(buffer.Length, count - ms.Length));
                    if (read == 0)
                        throw new EndOfStreamException();
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
