/*
 * Produces and checks a machine token. A random 32-byte seed is stored beside a copy of it
 * encrypted with Windows DPAPI in machine scope. The token holds a version, the length-prefixed
 * seed and the length-prefixed encrypted seed, all in Base64. A token is accepted only where DPAPI
 * can decrypt the encrypted copy back to the same seed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Constraints;

namespace App.FunctionBases
{
	[SupportedOSPlatform("windows")]
	internal class MachineIdentity : IMachineIdentity
	{
		private const int SeedLength = 32;

		public string GetMachineData()
		{
			byte[] seed = RandomNumberGenerator.GetBytes(SeedLength);
			// LocalMachine scope ties the encrypted seed to this computer rather than to the
			// current user, so any account on the machine can check the token.
			byte[] protectedSeed = ProtectedData.Protect(seed, null, DataProtectionScope.LocalMachine);

			var ms = new MemoryStream();
			using (var writer = new BinaryWriter(ms))
			{
				writer.Write(1); // version
				writer.Write(seed.Length);
				writer.Write(seed);
				writer.Write(protectedSeed.Length);
				writer.Write(protectedSeed);
			}

			return Convert.ToBase64String(ms.ToArray());
		}

		public bool IsForThisMachine(string m)
		{
			if (string.IsNullOrWhiteSpace(m))
				return false;

			try
			{
				using var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(m)));
				if (reader.ReadInt32() != 1)
					return false;

				int seedLength = reader.ReadInt32();
				if (seedLength <= 0)
					return false;

				// ReadBytes returns a shorter array when the stream ends early, so a length
				// mismatch means the token is truncated.
				byte[] seed = reader.ReadBytes(seedLength);
				if (seed.Length != seedLength)
					return false;

				int protectedSeedLength = reader.ReadInt32();
				if (protectedSeedLength <= 0)
					return false;

				byte[] protectedSeed = reader.ReadBytes(protectedSeedLength);
				if (protectedSeed.Length != protectedSeedLength)
					return false;

				// On another machine Unprotect throws; the catch below turns that into false.
				return ProtectedData.Unprotect(protectedSeed, null, DataProtectionScope.LocalMachine)
					.AsSpan()
					.SequenceEqual(seed);
			}
			catch (Exception e)
			{
				Trace.WriteLine($"Exception when attempting to check machine id '{m}'. Message {e.Message}");
			}

			return false;
		}
	}
}
