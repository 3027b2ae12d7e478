using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace CSockets
{
    /// <summary>
    /// Class collecting encryption methods. No initialization needed.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// Encrypts input bytes array.
        /// </summary>
        /// <param name="bytes">Data to be encrypted as bytes array.</param>
        /// <param name="dwKeySize">Key length.</param>
        /// <param name="PublicKeyXml">Key used for encryption.</param>
        /// <returns>Encrypted byte array.</returns>
        public static byte[] Encrypt(byte[] bytes, int dwKeySize, string PublicKeyXml)
        {
            // A null key returns the input unchanged, and Decrypt does the same, so both ends must
            // either both pass a key or both pass null.
            if (PublicKeyXml == null)
                return bytes;

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(dwKeySize);
            rsa.FromXmlString(PublicKeyXml);

            // Calculate buffer sizes.
            int maxLength = dwKeySize / 8 - 42;
            int inputLength = bytes.Length;
            // Plaintext is cut into blocks of dwKeySize / 8 - 42 bytes, e.g. 86 for a 1024-bit
            // key. The loop runs rounds + 1 times, so empty input or an exact multiple of the
            // block size ends with an empty block.
            int rounds = inputLength / maxLength;

            StringBuilder builder = new StringBuilder();

            // Encrypt bytes block by block.
            for (int i = 0; i <= rounds; i++)
            {
                byte[] buffer = new byte[inputLength - maxLength * i > maxLength ? maxLength : inputLength - maxLength * i];
                Buffer.BlockCopy(bytes, maxLength * i, buffer, 0, buffer.Length);

                // Each encrypted block is dwKeySize / 8 bytes, so its Base64 text has a fixed
                // length that Decrypt relies on to split the string.
                byte[] parts = rsa.Encrypt(buffer, false);

                // Reverse encryptet bytes.
                Array.Reverse(parts);

                // Add to string.
                builder.Append(Convert.ToBase64String(parts));
            }

            // Return data as bytes array.
            return Encoding.Unicode.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Decrypts input bytes array.
        /// </summary>
        /// <param name="bytes">Data to be decrypted.</param>
        /// <param name="dwKeySize">Key length.</param>
        /// <param name="PrivateKeyXml">Key used for decryption.</param>
        /// <returns>Decrypted byte array</returns>
        public static byte[] Decrypt(byte[] bytes, int dwKeySize, string PrivateKeyXml)
        {
            if (PrivateKeyXml == null)
                return bytes;

            string encrypted = new string(Encoding.Unicode.GetChars(bytes));

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(dwKeySize);
            rsa.FromXmlString(PrivateKeyXml);

            // Calculate buffers sizes.
            int bufferSize = (dwKeySize / 8) % 3 != 0 ? (dwKeySize / 8) / 3 * 4 + 4 : (dwKeySize / 8) / 3 * 4;
            // The string is split by the fixed Base64 length; 128-byte blocks give 172 characters
            // each. Trailing characters shorter than one block are ignored.
            int rounds = encrypted.Length / bufferSize;

            ArrayList listOfBytes = new ArrayList();

            // Decrypt input block by block
            for (int i = 0; i < rounds; i++)
            {
                byte[] parts = Convert.FromBase64String(encrypted.Substring(bufferSize * i, bufferSize));

                // Reverse array to decryters input format.
                Array.Reverse(parts);
                listOfBytes.AddRange(rsa.Decrypt(parts, false));
            }

            // Convert arraylist data to bytes array.
            return listOfBytes.ToArray(Type.GetType("System.Byte")) as byte[];
        }
    }
}
