using System;
using System.Configuration;
using System.Security.Cryptography;
using Veldabex.DataAccess;

namespace Veldabex.Core
{
	/// <summary>
	/// Encryption of values that are read back (with the Krypto component) and one-way hashing of passwords.
	/// </summary>
	public static class Cryptor
	{
		private const int SaltSize = 16;
		private const int HashSize = 32;
		private const int Iterations = 10000;

		/// <summary>The key for values encrypted without a key of their own: appSetting "Cryptor.Key".</summary>
		private static string DefaultKey
		{
			get { return ConfigurationManager.AppSettings["Cryptor.Key"] ?? "VeldabexCryptorKey"; }
		}

		public static string Encrypt(string value)
		{
			return Encrypt(value, DefaultKey);
		}

		public static string Encrypt(string value, string key)
		{
			using (var krypto = new Krypto())
			{
				return krypto.EncryptStringToString(value, key, true, false, Krypto.KryptoSymmetricProviderEnum.Rijndael);
			}
		}

		public static string Decrypt(string value)
		{
			using (var krypto = new Krypto())
			{
				return krypto.DecryptStringToString(value, DefaultKey, true, false, Krypto.KryptoSymmetricProviderEnum.Rijndael);
			}
		}

		/// <summary>Hashes a password with a random salt (PBKDF2): "salt:hash", both base64.</summary>
		public static string OneWayEncription(string password)
		{
			byte[] salt = new byte[SaltSize];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}
			return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Hash(password, salt));
		}

		/// <summary>
		/// Checks a password against a hash made by <see cref="OneWayEncription"/>; with allowPlainText a stored value
		/// that is not such a hash is compared as it is.
		/// </summary>
		public static bool VerifyPassword(string storedHash, string password, bool allowPlainText)
		{
			string[] parts = (storedHash ?? string.Empty).Split(':');
			byte[] salt, hash;
			try
			{
				salt = Convert.FromBase64String(parts[0]);
				hash = parts.Length == 2 ? Convert.FromBase64String(parts[1]) : null;
			}
			catch (FormatException)
			{
				hash = salt = null;
			}
			if (hash == null || salt.Length != SaltSize)
			{
				return allowPlainText && storedHash == password;
			}
			byte[] actual = Hash(password ?? string.Empty, salt);
			int difference = actual.Length ^ hash.Length;
			for (int i = 0; i < Math.Min(actual.Length, hash.Length); i++)
			{
				difference |= actual[i] ^ hash[i];
			}
			return difference == 0;
		}

		private static byte[] Hash(string password, byte[] salt)
		{
			using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations))
			{
				return pbkdf2.GetBytes(HashSize);
			}
		}
	}
}
