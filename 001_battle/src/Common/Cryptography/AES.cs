using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
	/// <summary>
	/// AES-256 in CBC mode with PKCS7 padding over Base64 text. The key is the SHA-256 of the UTF-8
	/// password, or PBKDF2 (SHA-256, 1000 rounds) of it when a salt is given. Without an iv the
	/// first 16 bytes of the decoded text are the IV and the rest is the cipher text.
	/// </summary>
	public static class AES
	{
		public static string Decrypt(string cipherText, string password, byte[] salt, byte[] iv)
		{
			byte[] data = Convert.FromBase64String(cipherText.Trim());
			int offset = 0;
			if (iv == null)
			{
				iv = new byte[16];
				Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
				offset = iv.Length;
			}

			using (Aes aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = Key(password, salt);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				using (var stream = new MemoryStream(data, offset, data.Length - offset))
				using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
				using (var reader = new StreamReader(crypto, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}

		private static byte[] Key(string password, byte[] salt)
		{
			byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
			if (salt == null)
				return SHA256.HashData(passwordBytes);

			return Rfc2898DeriveBytes.Pbkdf2(passwordBytes, salt, 1000, HashAlgorithmName.SHA256, 32);
		}
	}
}
