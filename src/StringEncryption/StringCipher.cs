/*
 * Encrypts and decrypts text with DES. The text and key are UTF-8 encoded, both directions share
 * one fixed IV, and the ciphertext travels as Base64, so Decrypt reverses only what Encrypt
 * produced with the same key.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace StringEncryption
{
	internal class StringCipher
	{
        private static byte[] initVector = { 123, 123, 125, 130, 121, 197, 120, 113 };

        /// <summary>
        /// DES加密
        /// </summary>
        public static string Encrypt(string pToEncrypt, string sKey)
        {
			// The UTF-8 bytes of the key must come to exactly 8, the DES key size, or assigning
			// Key throws.
			byte[] key = Encoding.UTF8.GetBytes(sKey);

			DES des = DES.Create();
			des.Key = key;
			des.IV = initVector;

			MemoryStream memoryStream = new MemoryStream();

			CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateEncryptor(), CryptoStreamMode.Write);

			byte[] bytes = Encoding.UTF8.GetBytes(pToEncrypt);

			cryptoStream.Write(bytes, 0, bytes.Length);
			// FlushFinalBlock writes the padded last block, so the buffer is read only after it.
			cryptoStream.FlushFinalBlock();

			byte[] data = memoryStream.ToArray();
			cryptoStream.Close();
			memoryStream.Close();
			return Convert.ToBase64String(data);
		}

		/// <summary>
		/// DES解密
		/// </summary>
		public static string Decrypt(string pToDecrypt, string sKey)
		{

			byte[] key = Encoding.UTF8.GetBytes(sKey);

			byte[] buffer = Convert.FromBase64String(pToDecrypt);
			MemoryStream memoryStream = new MemoryStream(buffer);

			DES des = DES.Create();
			des.Key = key;
			des.IV = initVector;

			CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(), CryptoStreamMode.Read);
			// Base64 text is always longer than the bytes it decodes to, so this buffer holds the
			// whole plaintext; the unused tail stays zero and is trimmed below.
			byte[] data = new byte[pToDecrypt.Length];

			int count = 0, read;
			while ((read = cryptoStream.Read(data, count, data.Length - count)) > 0)
			{
				count += read;
			}
			return Encoding.UTF8.GetString(data).Trim('\0');
		}
	}
}
