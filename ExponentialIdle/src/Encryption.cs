using System;

namespace ExponentialIdle
{
	/// <summary>
	/// Chooses among the versions in EncryptionNew.cs.
	/// </summary>
	public static class Encryption
	{
		/// <summary>
		/// useCurrentVersion: true for what must read back in this version (the exported save),
		/// false for a text that must stay the same from version to version (the top secret
		/// answer), which keeps the first scheme.
		/// </summary>
		public static string Crypt(string text, bool useCurrentVersion)
		{
			return useCurrentVersion ? Encryption14Beta1.Crypt(text) : Encryption13.Crypt(text);
		}

		/// <summary>
		/// Texts of the current version are read first, then those of the older one. A text that
		/// neither reads throws, as the older versions do.
		/// </summary>
		public static string Decrypt(string text)
		{
			try
			{
				return Encryption14Beta1.Decrypt(text);
			}
			catch (Exception)
			{
				return Encryption13.Decrypt(text);
			}
		}
	}
}
