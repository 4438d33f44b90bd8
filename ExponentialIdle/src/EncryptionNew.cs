/*
 * Turns text into an encrypted Base64 string and back. Text is gzip-compressed with a 4-byte
 * length prefix and Base64-encoded; that string's UTF-16 bytes are DES-encrypted, and the
 * ciphertext is Base64-encoded again. Decrypt runs these steps in reverse, so it accepts only
 * Crypt output made with the same key and IV. Both classes hold the same steps and differ only in
 * their built-in key and IV, so one class's output won't decrypt with the other's defaults.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace ExponentialIdle
{
	public static class Encryption13
	{
		/// <summary>
		/// Default 8-byte DES key and IV, used by the one-argument Crypt and Decrypt overloads.
		/// </summary>
		static readonly byte[] key = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
		static readonly byte[] iv = { 5, 1, 9, 6, 8, 4, 2, 3 };

		public static string Crypt(string text)
		{
			return Crypt(text, key, iv);
		}
		public static string Decrypt(string text)
		{
			return Decrypt(text, key, iv);
		}
		public static string Crypt(string text, byte[] key, byte[] iv)
		{
			var encryptor = DES.Create().CreateEncryptor(key, iv);
			// The compressed Base64 text is encoded as UTF-16, two bytes per char. For example, a
			// 12-char string gives 24 bytes, which DES's default PKCS7 padding extends to 32, so
			// the result is 44 Base64 chars.
			var bytes = Encoding.Unicode.GetBytes(CompressString(text));
			return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
		}
		public static string Decrypt(string text, byte[] key, byte[] iv)
		{
			var decryptor = DES.Create().CreateDecryptor(key, iv);
			var bytes = Convert.FromBase64String(text);
			var decryptedBytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
			// Decoding must also use UTF-16 to rebuild the exact Base64 text that Crypt encrypted
			// before it can be decompressed.
			return DecompressString(Encoding.Unicode.GetString(decryptedBytes));
		}

		public static string CompressString(string text)
		{
			var buffer = Encoding.UTF8.GetBytes(text);
			var memoryStream = new MemoryStream();
			// leaveOpen is true so the memory stream outlives the gzip stream. Disposing the gzip
			// stream first flushes its final block, which the length read below depends on.
			using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
			{
				gZipStream.Write(buffer, 0, buffer.Length);
			}

			memoryStream.Position = 0;

			var compressedData = new byte[memoryStream.Length];
			memoryStream.Read(compressedData, 0, compressedData.Length);

			var gZipBuffer = new byte[compressedData.Length + 4];
			System.Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
			// Prefixes the uncompressed UTF-8 byte count in the machine's byte order; for "abc"
			// the first four bytes hold 3. DecompressString sizes its output buffer from this
			// count.
			System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
			return Convert.ToBase64String(gZipBuffer);
		}
		public static string DecompressString(string compressedText)
		{
			var gZipBuffer = Convert.FromBase64String(compressedText);
			using (var memoryStream = new MemoryStream())
			{
				// The first four bytes give the output size; input shorter than four bytes throws
				// here.
				var dataLength = BitConverter.ToInt32(gZipBuffer, 0);
				memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

				var buffer = new byte[dataLength];
				memoryStream.Position = 0;
				using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
				{
					var offset = 0;
					int read;
					// A single Read may return fewer bytes than asked, so the loop repeats until
					// the buffer is full or the stream ends. If it ends early, the unfilled tail
					// stays zero and decodes as NUL characters.
					while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
					{
						offset += read;
					}
				}

				return Encoding.UTF8.GetString(buffer);
			}
		}
	}

	/// <summary>
	/// Same pipeline as Encryption13, but with its own default key and IV.
	/// </summary>
	public static class Encryption14Beta1
	{
		static readonly byte[] key = { 0xFE, 0xDC, 0xBA, 0x98, 0x76, 0x54, 0x32, 0x10 };
		static readonly byte[] iv = { 9, 6, 8, 4, 2, 3, 5, 1 };

		public static string Crypt(string text)
		{
			return Crypt(text, key, iv);
		}
		public static string Decrypt(string text)
		{
			return Decrypt(text, key, iv);
		}
		public static string Crypt(string text, byte[] key, byte[] iv)
		{
			var encryptor = DES.Create().CreateEncryptor(key, iv);
			var bytes = Encoding.Unicode.GetBytes(CompressString(text));
			return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
		}
		public static string Decrypt(string text, byte[] key, byte[] iv)
		{
			var decryptor = DES.Create().CreateDecryptor(key, iv);
			var bytes = Convert.FromBase64String(text);
			var decryptedBytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
			return DecompressString(Encoding.Unicode.GetString(decryptedBytes));
		}

		public static string CompressString(string text)
		{
			var buffer = Encoding.UTF8.GetBytes(text);
			var memoryStream = new MemoryStream();
			using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
			{
				gZipStream.Write(buffer, 0, buffer.Length);
			}

			memoryStream.Position = 0;

			var compressedData = new byte[memoryStream.Length];
			memoryStream.Read(compressedData, 0, compressedData.Length);

			var gZipBuffer = new byte[compressedData.Length + 4];
			System.Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
			System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
			return Convert.ToBase64String(gZipBuffer);
		}
		public static string DecompressString(string compressedText)
		{
			var gZipBuffer = Convert.FromBase64String(compressedText);
			using (var memoryStream = new MemoryStream())
			{
				var dataLength = BitConverter.ToInt32(gZipBuffer, 0);
				memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

				var buffer = new byte[dataLength];
				memoryStream.Position = 0;
				using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
				{
					var offset = 0;
					int read;
					// Repeats the read loop above until the buffer, sized from the length prefix,
					// is filled or the stream ends.
					while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
					{
						offset += read;
					}
				}

				return Encoding.UTF8.GetString(buffer);
			}
		}
	}

}
