/*
 * Builds identifiers in two ways. GenerateToken encodes a fresh GUID as text. GenerateRandomCode
 * draws cryptographic random bytes under a lock on the shared generator and maps each byte to one
 * alphanumeric character.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace App.OwnerGantt
{

	/// <summary>
	/// Provides helpers for generation of unique primitive identifiers
	/// </summary>
	internal static class TokenGenerator
	{
		#region Private Static Fields
		private static readonly char[] Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
		private static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();
		private static readonly object RngLock = new object();
		#endregion

		#region Public Static Methods
		public static string GenerateToken()
		{
			// The 16 GUID bytes encode to 24 Base64 characters ending in "=="; '/' and '+' are
			// replaced, and the first 22 characters drop the padding.
			return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("/", "_").Replace("+", "-").Substring(0, 22);
		}

		public static string GenerateRandomCode(int length)
		{
			byte[] randomData = new byte[length];

			lock (RngLock)
			{
				Rng.GetBytes(randomData);
			}

			StringBuilder result = new StringBuilder(length);
			for (int i = 0; i < length; ++i)
			{
				// Each byte is reduced modulo 36 to pick a character; for example, byte 200 gives
				// 200 % 36 = 20, which is 'K'.
				int rand = randomData[i] % Alphabet.Length;
				result.Append(Alphabet[rand]);
			}

			return result.ToString();
		}
		#endregion Public Static Methods
	}
}
