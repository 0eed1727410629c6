/*
 * Decides whether an add-in assembly may be loaded, loads its types, and lets later assembly
 * requests resolve to copies that are already loaded. AssemblyLoader keeps two path-keyed caches,
 * each guarded by its own lock, so each path is checked and loaded at most once per process. A
 * failed result is cached too, so later calls repeat it without another attempt. The trust check
 * first hashes the Portable Executable file and compares the result with the digest inside its
 * signature. It then accepts a signer whose public key is on a fixed list, or a signer whose
 * certificate passes the chain, subject and key-usage-or-serial checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Resources;
using System.Linq;
using System.Security.Cryptography;
using Csv;
using BitConverter = System.BitConverter;

namespace AddInLoader;

/// <summary>
/// Resolves assembly requests to an assembly that is already loaded with the same simple name.
/// </summary>
internal static class AssemblyResolver
{
	/// <summary>
	/// Until this runs, the resolver below is never consulted. Each call adds another handler to
	/// the current domain's event.
	/// </summary>
	public static void Register()
	{
		AppDomain.CurrentDomain.AssemblyResolve += ResolveLoadedAssembly;
	}

	private static Assembly ResolveLoadedAssembly(object sender, ResolveEventArgs args)
	{
		var domain = AppDomain.CurrentDomain;
		var assemblies = domain.GetAssemblies();
		foreach (Assembly assembly in assemblies)
		{
			var loadedParts = assembly.FullName.Split(',');
			var requestedParts = args.Name.Split(',');
			if (loadedParts.Length > 0 && requestedParts.Length > 0 && NameComparer.AreEqual(loadedParts[0], requestedParts[0]))
			{
				return assembly;
			}
		}
		// No loaded assembly has the requested simple name, so this handler supplies nothing and
		// the runtime goes on as if it were absent.
		return null;
	}
}

#region AssemblyLoader
/// <summary>
/// Holds the type-loading cache and the signature and certificate checks used to decide whether an
/// add-in path is trusted.
/// </summary>
internal static class AssemblyLoader
{
	#region Load SelectionRules
	/// <summary>
	/// Keyed by the exact path string, so two spellings of one file get separate entries. A failed
	/// load is stored as null.
	/// </summary>
	private static readonly Dictionary<string, Tuple<Assembly, Type[]>> typeCache = new Dictionary<string, Tuple<Assembly, Type[]>>();
	private static readonly object typeCacheLock = new object();

	/// <summary>
	/// The lock covers the whole load, so concurrent callers for any path wait, and a path is
	/// loaded only once. A null result means the load failed earlier or now.
	/// </summary>
	public static Tuple<Assembly, Type[]> LoadTypes(string path, ILogSink log)
	{
		lock (typeCacheLock)
		{
			if (!typeCache.TryGetValue(path, out var loaded))
			{
				loaded = LoadTypesCore(path, log);
				typeCache[path] = loaded;
			}
			return loaded;
		}
	}

	/// <summary>
	/// Returns the assembly together with all of its types, or null after logging when loading or
	/// reflection throws.
	/// </summary>
	private static Tuple<Assembly, Type[]> LoadTypesCore(string path, ILogSink log)
	{
		try
		{
			var context = new AddInLoadContext(path);
			// The assembly is requested by the file name without its extension, for example
			// "Rules" for "C:\\x\\Rules.dll". It is found through the new load context built for
			// that path.
			var name = new AssemblyName(Path.GetFileNameWithoutExtension(path));
			var assembly = context.LoadFromAssemblyName(name);
			// GetTypes can throw if any type fails to load. That lands in the catch below and the
			// whole result becomes null.
			return Tuple.Create(assembly, assembly.GetTypes());
		}
		catch (Exception ex)
		{
			if (log != null)
			{
				log.LogMessage(
					$"Exception in loading types from '{path}', message: '{ex.Message}'");

				// When this code appears in the exception message, a second message is logged with
				// unblocking steps.
				if (ex.Message != null && ex.Message.Contains("0x80131515"))
				{
					log.LogMessage(
						$"Loading '{path}' may have failed because the DLL was copied from another computer and has been blocked by Windows. To unblock it, copy the file to a user writable directory, right click on it and select Properties, on the General tab, click Unblock, then click OK, and then copy it back to your UserExtensions folder if necessary. See http://www.sevenforums.com/tutorials/124367-open-file-security-warning-unblock-file.html for more information.");
				}
			}
		}

		return null;
	}
	#endregion Load SelectionRules

	#region signature cert validation

	/// <summary>
	/// Maps a path to its trust verdict. A rejection is cached, so re-signing a file takes effect
	/// only in a new process.
	/// </summary>
	private static readonly Dictionary<string, bool> trustCache = new Dictionary<string, bool>();
	private static readonly object trustCacheLock = new object();

	/// <summary>
	/// The check runs inside the lock. This also serialises the lazy timeout setting read in
	/// GetUrlRetrievalTimeout.
	/// </summary>
	public static bool IsTrustedAssembly(string path, ILogSink log)
	{
		lock (trustCacheLock)
		{
			if (!trustCache.TryGetValue(path, out var result))
			{
				result = CheckSignature(path, log);
				trustCache[path] = result;
			}
			return result;
		}
	}

	/// <summary>
	/// Order matters here. Content integrity comes first, then a key-list shortcut, then chain
	/// building, then the subject name, then key usage or serial number. Any CryptographicException
	/// not handled inside ends in false.
	/// </summary>
	private static bool CheckSignature(string path, ILogSink log)
	{
		try
		{
			if (log != null)
			{
				log.LogMessage("Checking '" + path + "' for valid signature...");
			}

			// the signature must verify and its digest must be that of the file as it is now
			if (!IsSignedContentIntact(path))
			{
				if (log != null)
				{
					log.LogMessage($"Signature of '{path}' does not match its content. Rejecting '{path}'.");
				}
				return false;
			}

			// extract certificate - this does not verify the signature, which was verified above
			X509Certificate2 certificate;
			try
			{
				certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));

				string publicKeyString = certificate.GetPublicKeyString();

				// a certificate whose public key matches one of the development keys loads
				// even if the certificate is no longer current
				if (trustedPublicKeys.Contains(publicKeyString))
				{
					if (log != null)
					{
						log.LogMessage($"Loading '{path}' because it was signed with the Contoso Dev certificate");
					}

					// A key-list match returns at once, so the chain, subject and serial checks
					// below are not applied to these signers.
					return true;
				}
			}
			catch (CryptographicException e)
			{
				if (log != null)
				{
					log.LogMessage($"Standard cert load failed for '{path}', falling back to BouncyCastle: {e.Message}");
				}

				// This fallback path returns from inside the catch, so the chain and subject
				// checks after it never run for certificates that the standard API could not read.
				var bc = ExtractSignerCertificate(path);
				if (bc == null)
				{
					if (log != null)
					{
						log.LogMessage($"Unable to extract signer certificate from '{path}' using BouncyCastle.");
					}
					return false;
				}

				// Obtain public key param
				var publicKey = bc.GetPublicKey();

				// Only RSA signers can match. Any other key type is logged and rejected below.
				if (publicKey is Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters rsa)
				{
					// Encode the RSA public key as DER to compare it with the known development keys
					var spki = new Org.BouncyCastle.Asn1.DerSequence(
						new Org.BouncyCastle.Asn1.Asn1EncodableVector(
							new Org.BouncyCastle.Asn1.DerInteger(rsa.Modulus),
							new Org.BouncyCastle.Asn1.DerInteger(rsa.Exponent))).GetDerEncoded();
					// Produces uppercase hex without separators, the same form GetPublicKeyString
					// gives for an RSA key, so both paths compare against one list.
					var hex = BitConverter.ToString(spki).Replace("-", string.Empty).ToUpperInvariant();

					if (trustedPublicKeys.Contains(hex))
					{
						if (log != null)
						{
							log.LogMessage(
								$"Loading '{path}' because it was signed with the Contoso Dev certificate (BC fallback).");
						}
						return true;
					}
				}
				else
				{
					if (log != null)
					{
						log.LogMessage(
							$"Signer cert public key is not RSA; got '{publicKey?.GetType().FullName}'. Skipping signer.");
					}
				}

				// the signer does not match a development key
				if (log != null)
				{
					log.LogMessage($"Signer certificate extracted but does not match dev cert. Rejecting '{path}'.");
				}
				return false;
			}

			// Revocation is not checked, and expired or not-yet-valid certificates and trust lists
			// are ignored when the chain is built.
			var chain = new X509Chain();
			chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

			chain.ChainPolicy.UrlRetrievalTimeout = GetUrlRetrievalTimeout(); // timeout for URL retrieval while building the chain

			chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
			                                   X509VerificationFlags.IgnoreCtlNotTimeValid;

			// chain.Build returns true when a complete, fully-validated chain can be obtained. If this check
			// fails, we allow the cert to load when the failure is due to the certificate not yet being valid or expiring,
			// or when the chain cannot be completely built.
			// Other chain verification failures are not allowed to proceed.
			var chainBuilt = chain.Build(certificate);
			// Any status entry with one of these three flags makes a failed build acceptable.
			bool allowedFailure = chain.ChainStatus.Any(status => status.Status == X509ChainStatusFlags.PartialChain
			                                    || status.Status == X509ChainStatusFlags.NotTimeValid
			                                    || status.Status == X509ChainStatusFlags.CtlNotTimeValid);
			if (allowedFailure && log != null)
			{
				log.LogMessage($"Certificate for '{path}' has partial chain or time invalid components, but is allowed. Status: {string.Join(", ", chain.ChainStatus.Select(status => $"({status.Status}) {status.StatusInformation}"))}");
			}

			if (!chainBuilt && !allowedFailure)
			{
				if (log != null)
				{
					var details = string.Join("\n", chain.ChainStatus.Select(status => $"Code: {status.Status}, Message: {status.StatusInformation}"));
					log.LogMessage($"Certificate for '{path}' failed Verify(). Chain status:\n{details}");
				}
				return false;
			}

		    // Subject's common name must be the expected publisher
		    if (certificate.GetNameInfo(X509NameType.SimpleName, false) != "Contoso")
		    {
			    if (log != null)
			    {
				    log.LogMessage($"Certificate subject '{certificate.Subject}' for '{path}' failed");
			    }
                return false;
            }

			// Check key usage or a known serial number
			if (!HasExpectedKeyUsage(certificate) && !IsKnownSerialNumber(certificate.SerialNumber))
			{
                if (log != null)
                {
                    log.LogMessage($"Certificate serial number '{certificate.SerialNumber}' for '{path}' failed");
                }
                return false;
			}

			// Reached only when the chain is acceptable, the subject name matches exactly and
			// either the key usage or the serial number is recognised.
			return true;
		}
		catch (CryptographicException ex)
		{
			if (log != null)
			{
				log.LogMessage($"Cryptographic exception in loading '{path}', message: '{ex.Message}'");
			}
		}

		// Reached only after a CryptographicException that escaped the handling above.
		return false;
	}

	/// <summary>
	/// Returns the first certificate in the signature's store that matches any signer's identifier.
	/// It returns null when the signature blob cannot be read or nothing matches.
	/// </summary>
	private static Org.BouncyCastle.X509.X509Certificate ExtractSignerCertificate(string path)
	{
		byte[] blob = ReadSignatureBlob(path);
		if (blob == null)
			return null;

		var cms = new Org.BouncyCastle.Cms.CmsSignedData(blob);
		Org.BouncyCastle.Utilities.Collections.IStore<Org.BouncyCastle.X509.X509Certificate> certStore = cms.GetCertificates();

		// Try to locate signer entity cert
		foreach (Org.BouncyCastle.Cms.SignerInformation signer in cms.GetSignerInfos().GetSigners())
		{
			var selector = signer.SignerID;
			// A null selector enumerates every certificate in the store, and each one is then
			// tested against this signer.
			foreach (var cert in certStore.EnumerateMatches(null))
			{
				if (cert != null && selector.Match(cert))
				{
					return cert;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// True when every signer of the file's signature verifies with its certificate and the digest
	/// that they sign is the digest of the file, which leaves out the checksum, the certificate table
	/// entry and the certificate table.
	/// </summary>
	private static bool IsSignedContentIntact(string path)
	{
		// ReadSignatureBlob is called without a log, so its reasons for rejecting a file are not
		// recorded here.
		byte[] blob = ReadSignatureBlob(path);
		if (blob == null)
			return false;

		var cms = new Org.BouncyCastle.Cms.CmsSignedData(blob);
		var signers = cms.GetSignerInfos().GetSigners();
		// A signature with no signers is treated as not intact rather than as vacuously valid.
		if (signers.Count == 0)
			return false;
		foreach (Org.BouncyCastle.Cms.SignerInformation signer in signers)
		{
			// Each signer must have its own certificate in the store and verify against it. One
			// failure rejects the whole file.
			var cert = cms.GetCertificates().EnumerateMatches(signer.SignerID).FirstOrDefault();
			if (cert == null || !signer.Verify(cert))
				return false;
		}

		// The signed content is a sequence whose second element holds the file's digest.
		var digestInfo = Org.BouncyCastle.Asn1.X509.DigestInfo.GetInstance(
			Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(
				Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance(cms.ContentInfo.Content).EncapContentInfo.Content)[1]);
		var digest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(digestInfo.DigestAlgorithm.Algorithm);

		byte[] file = File.ReadAllBytes(path);
		// The value at offset 60 points to the "PE\0\0" signature. Adding 4 for it and 20 for the
		// file header gives the optional header. For 0x80 that is 152, the checksum is at 216, and
		// the certificate entry is at 296 for PE32+ or 280 for PE32.
		int optionalHeaderStart = BitConverter.ToInt32(file, 60) + 24;
		int checksumStart = optionalHeaderStart + 64;
		int certDirStart = optionalHeaderStart + (BitConverter.ToUInt16(file, optionalHeaderStart) == 0x20B ? 112 : 96) + 32;
		int certTableStart = BitConverter.ToInt32(file, certDirStart);
		// The three spans hashed are [0,216), [220,296) and [304, certificate table start) in the
		// PE32+ example. They skip the 4-byte checksum, the 8-byte directory entry and everything
		// from the table onward.
		digest.BlockUpdate(file, 0, checksumStart);
		digest.BlockUpdate(file, checksumStart + 4, certDirStart - checksumStart - 4);
		digest.BlockUpdate(file, certDirStart + 8, certTableStart - certDirStart - 8);
		// A constant-time comparison of the computed hash with the digest carried in the signed
		// content.
		return Org.BouncyCastle.Utilities.Arrays.FixedTimeEquals(
			Org.BouncyCastle.Security.DigestUtilities.DoFinal(digest), digestInfo.GetDigest());
	}

	/// <summary>
	/// Walks the headers of a Portable Executable file to the certificate table and returns the
	/// signature as DER. It returns null at the first header that is missing or out of range.
	/// </summary>
	private static byte[] ReadSignatureBlob(string filePath, ILogSink log = null)
	{
		using (var fs = File.OpenRead(filePath))
		using (var br = new BinaryReader(fs))
		{
			if (fs.Length < 64) // At least we need a 'MZ' header (2 bytes) + padding + lfanew
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' too small to be a PE file.");
				}
				return null;
			}

			// Read 'MZ' + e_lfanew
			fs.Position = 0;
			ushort mz = br.ReadUInt16();
			if (mz != 0x5A4D) // 'MZ'
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' is not a PE file (missing MZ header).");
				}
				return null;
			}

			fs.Position = 60; // e_lfanew at 0x3C
			int peOffset = br.ReadInt32();
			// The offset must leave room for the 4-byte signature read next.
			if (peOffset <= 0 || peOffset > fs.Length - 4)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' has invalid PE header offset (e_lfanew={peOffset}).");
				}
				return null;
			}

			fs.Position = peOffset;
			uint signature = br.ReadUInt32();
			if (signature != 0x00004550) // 'PE\0\0'
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' is not a PE file (missing PE signature).");
				}
				return null;
			}

			// Now IMAGE_FILE_HEADER (20 bytes), then optional header right after.
			ushort machine = br.ReadUInt16();
			ushort numberOfSections = br.ReadUInt16();
			uint timeDateStamp = br.ReadUInt32();
			uint pointerToSymbolTable = br.ReadUInt32();
			uint numberOfSymbols = br.ReadUInt32();
			ushort sizeOfOptionalHeader = br.ReadUInt16();
			ushort characteristics = br.ReadUInt16();

			long optionalHeaderStart = fs.Position;
			// At least 2 bytes are needed for the magic value, and the whole optional header must
			// lie inside the file.
			if (sizeOfOptionalHeader < 2 || optionalHeaderStart + sizeOfOptionalHeader > fs.Length)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' has invalid SizeOfOptionalHeader={sizeOfOptionalHeader}.");
				}
				return null;
			}

			// Optional header: first 2 bytes = Magic (0x10B = PE32, 0x20B = PE32+)
			ushort magic = br.ReadUInt16();
			bool isPE32Plus = (magic == 0x20B);
			bool isPE32 = (magic == 0x10B);

			if (!isPE32 && !isPE32Plus)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' has unknown optional header magic 0x{magic:X}.");
				}
				return null;
			}

			// The data directories start at offset 96 (PE32) or 112 (PE32+) of the optional header;
			// the certificate table (security directory) is entry 4, 32 bytes further on.
			int certDirOffsetInOptional = isPE32Plus ? 112 : 96;

			long optStart = optionalHeaderStart;
			long optEnd = optionalHeaderStart + sizeOfOptionalHeader;
			// For PE32 the entry is 96 + 32 = 128 bytes into the optional header, and for PE32+ it
			// is 144.
			long certDirStart = optStart + certDirOffsetInOptional + 32;

			// Ensure optional header actually contains at least up through the security directory
			if (certDirStart + 8 > optEnd)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' optional header too small to contain security directory.");
				}
				return null;
			}

			fs.Position = certDirStart;
			uint certDirRva = br.ReadUInt32();
			uint certDirSize = br.ReadUInt32();

			// An entry with a zero offset or size means the file carries no signature, which every
			// caller treats as a rejection.
			if (certDirRva == 0 || certDirSize == 0)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' has no Authenticode signature (security directory empty).");
				}
				return null;
			}

			// For the certificate table the RVA is actually a file offset.
			if (certDirRva > fs.Length - 8)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' security directory offset out of range: {certDirRva}.");
				}
				return null;
			}

			// The certificate table begins with an 8-byte header of length, revision and type,
			// read here before the signature itself.
			fs.Position = certDirRva;
			uint wcLength = br.ReadUInt32();
			ushort wcRevision = br.ReadUInt16();
			ushort wcCertificateType = br.ReadUInt16();

			// sanity
			if (wcLength < 8 || certDirRva + wcLength > (uint)fs.Length)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' WIN_CERTIFICATE length invalid: {wcLength}.");
				}
				return null;
			}

			// The length includes that 8-byte header. A length of 4096 leaves 4088 bytes of
			// signature and padding.
			int blobLen = (int)wcLength - 8; // minus header (length+rev+type)
			byte[] blob = br.ReadBytes(blobLen);
			if (blob.Length != blobLen)
			{
				if (log != null)
				{
					log.LogMessage($"'{filePath}' could not read full PKCS#7 blob (expected {blobLen}, got {blob.Length}).");
				}
				return null;
			}

			// PKCS#7 / CMS SignedData DER, without the zero bytes that pad the entry to 8 bytes
			return new Org.BouncyCastle.Asn1.Asn1InputStream(blob).ReadObject().GetEncoded();
		}
	}

	/// <summary>
	/// Accepts a certificate whose serial number appears in this fixed list, compared with
	/// NameComparer.
	/// </summary>
	private static bool IsKnownSerialNumber(string serialNumber)
	{
		var knownSerialNumbers = new[]
		{
			"00B7F2D1F4D5AD1EEA0A1906A2C0F1942B",
			"00BDC239C6F8E758A83BBE4D728E996F09",
			"008BFBB560A4FB6F4A70F054FD0F985D3F",
			"00DB757A99114F9821A4B082B131F7840B",
			"1DD0444AD7251DF928673C41AD28CB8E",
			"0DBFABDDA76B8EF44BC09AE7E0FB4BD9",
			"429D6BF2635AD7D0E7B614F2782BC734",
			"119A2F211F14114497C6F28BBD4E6C06",
			"00C97BF250218A9FD30807B4B7BD6F9606",
		};

		for (int index = 0; index < knownSerialNumbers.Length; index++)
		{
			if (NameComparer.AreEqual(serialNumber, knownSerialNumbers[index]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when any enhanced key usage identifier on the certificate equals the value from
	/// StringDecoder. A certificate with no such extension yields false.
	/// </summary>
	private static bool HasExpectedKeyUsage(X509Certificate2 certificate)
	{
		var extensions = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>();

		foreach (var extension in extensions)
		{
			var usages = extension.EnhancedKeyUsages;

			foreach (var usage in usages)
			{
				if (usage.Value == StringDecoder.Value())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the override once and caches it. For example "30" gives 30 seconds, while "600", "0",
	/// a blank value or text gives the default of 60.
	/// </summary>
	private static TimeSpan GetUrlRetrievalTimeout()
	{
		if (!urlRetrievalTimeout.HasValue)
		{
			// Optional override: DORVETEC_URL_RETRIEVAL_TIMEOUT_IN_SECONDS (1..=599)
			var setting = Environment.GetEnvironmentVariable("DORVETEC_URL_RETRIEVAL_TIMEOUT_IN_SECONDS");
			if (!string.IsNullOrWhiteSpace(setting) &&
				int.TryParse(setting, out int secs) &&
				secs > 0 && secs < 600)
			{
				urlRetrievalTimeout = TimeSpan.FromSeconds(secs);
			}
			else
			{
				urlRetrievalTimeout = TimeSpan.FromSeconds(60);
			}
		}
		return urlRetrievalTimeout.Value;
	}
	/// <summary>
	/// Null until the first call computes the timeout, then kept for the life of the process.
	/// </summary>
	private static TimeSpan? urlRetrievalTimeout = null;
	/// <summary>
	/// Public keys in the uppercase hex form both certificate paths produce. A signer matching one
	/// of them is accepted before any chain or name check.
	/// </summary>
	private static readonly string[] trustedPublicKeys = new[]
	{
		"3082010A0282010100E0D49A41A6E2D8ADC79A48AA7D8F65DFA69246CB3300445780D0D884E2D438E1EE62C37657C164BE8E46910593EF250E6D79722A3981910804D0882DC9A22BA3E87A5E46D149849626B247836F29BF0ACB01E4612BA9DD14C86BCA4D7C258232ACEBE9EC1CFEBF7EB9C447C036F963DC6CF4B2A27945848D58A77F4594B94EB6620BC3252A29C6DB4A6EB83F6B366FBA37F51E267D558C23F8710FA0455FBCF03BADF439A8A69EA4B2D2A7D3C269D363478CBF59696F567440CF0938389E4E0E352D7942F46576DEAAE82F9336E4B88A057BB564A403BFFE51760361292212357F73BF3941282B55A1D2ADBE8807CCB31821C80B1962BAAD543BC5575E0936450203010001",
		"3082010A0282010100B66AC4A26A999FA3BF22A1EA8DC6597017BEE2078ABCABBAD917D8A6D2C3ED5AEACFA9793FC051EBE1BC42111AD3AA9B99EA33C90E5EE31A3E4F9DEFBEAEECE3A9FB5EE42B514DCEA1F32B98E050CD85D03C73BBC7DF2C1448316612611EF299C6B52534356F5A7EF0E309A9C73209636636B52F34C42D7AB767B9E7ACACBCF27B4790478EB8BF5B8594F074D79D440225258158B4CAFD64BA4DFC8FBDA0FDF9806DC29B5191953FEA5D5EB2E26028D2D7EC5AE56F4394E15C486B01382B3358CC1B897BD27552C582FF87AEDFDD1B7A4C61BA9584882365EFBF60425712BEFA2184FBD4DAE99AA81F994008E6F1C0A85D2EF5491B1DFD77B807DD4567DD75B90203010001" };
	#endregion signature cert validation
}
#endregion AssemblyLoader
