using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace PRIRONOR.Util
{
	public static class Hash
	{
		/// <summary>
		/// Returns the Base64 form of the MD5 digest, 24 characters for its 16 bytes. Returns null
		/// for a blank path or any read error.
		/// </summary>
		public static string ComputeFileHash(string path)
		{
			string hash = null;
			try
			{
				if (!string.IsNullOrWhiteSpace(path))
				{
					using (MD5 md5 = MD5.Create())
					{
						using (FileStream stream = File.OpenRead(path))
						{
							var hashByteArray = md5.ComputeHash(stream);
							hash = Convert.ToBase64String(hashByteArray);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"ComputeFileHash ERROR for path={path}, error={ex.ToString()}");
			}
			return hash;
		}

		/// <summary>
		/// Compute hash value of specified text using hashAlgorithm and saltBytes
		/// </summary>
		/// <param name="plainText">Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="saltBytes">Supply to generate the same hash eery time or NULL to generate random salt</param>
		/// <returns></returns>
		public static string ComputeHash(string plainText, string hashAlgorithm, byte[] saltBytes)
		{
			// With a null salt each call gives a different result, so only VerifyHash can check
			// it.
			return ComputeHash(Encoding.UTF8.GetBytes(plainText), hashAlgorithm, saltBytes);
		}
		/// <summary>
		/// Compute hash value of specified text using hashAlgorithm and saltBytes
		/// </summary>
		/// <param name="plainTextBytes">Binary Encoded Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="saltBytes">Supply to generate the same hash eery time or NULL to generate random salt</param>
		/// <returns>Base64 encoded hash value</returns>
		public static string ComputeHash(byte[] plainTextBytes, string hashAlgorithm, byte[] saltBytes)
		{
			byte[] hashValue = ComputeHashBinary(plainTextBytes, hashAlgorithm, saltBytes);
			string hashValueInBase64 = Convert.ToBase64String(hashValue);
			return hashValueInBase64;
		}


		/// <summary>
		/// Compute hash value of specified text using hashAlgorithm and saltBytes
		/// </summary>
		/// <param name="plainText">Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="saltBytes">Supply to generate the same hash eery time or NULL to generate random salt</param>
		/// <returns>Hax encoded hash</returns>
		public static string ComputeHashHex(string plainText, string hashAlgorithm, byte[] saltBytes)
		{
			// The hex output also includes the salt bytes after the digest.
			return ComputeHashHex(Encoding.UTF8.GetBytes(plainText), hashAlgorithm, saltBytes);
		}
		/// <summary>
		/// Compute hash value of specified text using hashAlgorithm and saltBytes
		/// </summary>
		/// <param name="plainTextBytes">Binary Encoded Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="saltBytes">Supply to generate the same hash eery time or NULL to generate random salt</param>
		/// <returns>Hax encoded hash</returns>
		public static string ComputeHashHex(byte[] plainTextBytes, string hashAlgorithm, byte[] saltBytes)
		{
			byte[] hashValue = ComputeHashBinary(plainTextBytes, hashAlgorithm, saltBytes);
			string hex = UrlHelper.HexEscape(hashValue);
			return hex;
		}


		/// <summary>
		/// Compute hash value of specified text using hashAlgorithm and saltBytes
		/// </summary>
		/// <param name="plainText">Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="saltBytes">Supply to generate the same hash eery time or NULL to generate random salt</param>
		/// <returns>Hash bytes followed by the salt bytes</returns>
		public static byte[] ComputeHashBinary(string plainText, string hashAlgorithm, byte[] saltBytes)
		{
			return ComputeHashBinary(Encoding.UTF8.GetBytes(plainText), hashAlgorithm, saltBytes);
		}

		/// <summary>
		/// Compute hash value of specified text using hashAlgorithm and saltBytes
		/// </summary>
		/// <param name="plainTextBytes">Binary encoded plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="saltBytes">Supply to generate the same hash eery time or NULL to generate random salt</param>
		/// <returns>Hash bytes followed by the salt bytes</returns>
		public static byte[] ComputeHashBinary(byte[] plainTextBytes, string hashAlgorithm, byte[] saltBytes)
		{
			if (saltBytes == null)
			{
				// Define min and max salt sizes.
				int minSaltSize = 4;
				int maxSaltSize = 8;

				// Generate a random number for the size of the salt.
				Random random = new Random();
				// The upper bound of Random.Next is exclusive, so a generated salt is 4 to 7 bytes
				// long, all of them non-zero.
				int saltSize = random.Next(minSaltSize, maxSaltSize);

				// Allocate a byte array, which will hold the salt.
				saltBytes = new byte[saltSize];

				// Initialize a random number generator.
				RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

				// Fill the salt with cryptographically strong byte values.
				rng.GetNonZeroBytes(saltBytes);
			}

			// Allocate array, which will hold plain text and salt.
			byte[] plainTextWithSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];

			// Copy plain text bytes into resulting array.
			for (int i = 0; i < plainTextBytes.Length; i++)
				plainTextWithSaltBytes[i] = plainTextBytes[i];

			// Append salt bytes to the resulting array.
			for (int i = 0; i < saltBytes.Length; i++)
				plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];

			// The hashed input is the plain text followed by the salt.
			HashAlgorithm hash;

			// Make sure hashing algorithm name is specified.
			if (hashAlgorithm == null)
				hashAlgorithm = "";

			// Initialize appropriate hashing algorithm class.
			switch (hashAlgorithm.ToUpper())
			{
				case "SHA1":
					hash = new SHA1CryptoServiceProvider();
					break;

				case "SHA256":
					hash = new SHA256CryptoServiceProvider();
					break;

				case "SHA384":
					hash = new SHA384CryptoServiceProvider();
					break;

				case "SHA512":
					hash = new SHA512CryptoServiceProvider();
					break;

				// A null or unrecognised name falls back to MD5. VerifyHash must map names to
				// sizes the same way.
				default:
					hash = new MD5CryptoServiceProvider();
					break;
			}

			// Compute hash value of our plain text with appended salt.
			byte[] hashBytes = hash.ComputeHash(plainTextWithSaltBytes);

			// Create array which will hold hash and original salt bytes.
			byte[] hashWithSaltBytes = new byte[hashBytes.Length + saltBytes.Length];

			// Copy hash bytes into resulting array.
			for (int i = 0; i < hashBytes.Length; i++)
				hashWithSaltBytes[i] = hashBytes[i];

			// Append salt bytes to the result.
			for (int i = 0; i < saltBytes.Length; i++)
				hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

			// The layout is digest then salt. SHA256 with a 6-byte salt gives 32 + 6 = 38 bytes,
			// which is 52 Base64 characters.
			return hashWithSaltBytes;
		}


		/// <summary>
		/// Compare plain text with it's hashed value
		/// </summary>
		/// <param name="plainText">Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="hashValue">Hash Generated with ComputeHash</param>
		/// <returns></returns>
		public static bool VerifyHash(string plainText, string hashAlgorithm, string hashValue)
		{
			// The salt is recovered from the bytes past the digest length, so a hash made with any
			// salt length verifies. hashValue must be valid Base64 or the conversion throws.
			return VerifyHash(Encoding.UTF8.GetBytes(plainText), hashAlgorithm, hashValue);
		}

		/// <summary>
		/// Compare plain text with it's hashed value using capable of producing the same hash for given plain text and salt
		/// </summary>
		/// <param name="plainText">Plain Text to hash</param>
		/// <param name="hashAlgorithm">SHA1, SHA256, SHA384, SHA512, or MD5</param>
		/// <param name="hashValue">Hash Generated with ComputeHash</param>
		/// <returns></returns>
		public static bool VerifyHash(byte[] plainTextBytes, string hashAlgorithm, string hashValue)
		{
			// Convert base64-encoded hash value into a byte array.
			byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);

			// Make sure hashing algorithm name is specified.
			if (hashAlgorithm == null)
				hashAlgorithm = "";

			// Initialize appropriate hashing algorithm class.
			int hashSizeInBits;
			// These sizes must match the digests produced in ComputeHashBinary. A mismatch moves
			// the boundary between digest and salt.
			switch (hashAlgorithm.ToUpper())
			{
				case "SHA1":
					hashSizeInBits = 160;
					break;

				case "SHA256":
					hashSizeInBits = 256;
					break;

				case "SHA384":
					hashSizeInBits = 384;
					break;

				case "SHA512":
					hashSizeInBits = 512;
					break;

				default: // Must be MD5
					hashSizeInBits = 128;
					break;
			}

			// Convert required hash size to bytes.
			int hashSizeInBytes = hashSizeInBits / 8;

			// Make sure that passed hash value is big enough.
			if (hashWithSaltBytes.Length < hashSizeInBytes)
				return false;

			// Salt may be present.
			byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];

			// Copy salt from the end of the hash to the new array.
			for (int i = 0; i < saltBytes.Length; i++)
				saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];

			// Compute a new hash string.
			string expectedHashString =
					ComputeHash(plainTextBytes, hashAlgorithm, saltBytes);

			// If the computed hash matches the specified hash,
			// the plain text value must be correct.
			return (hashValue == expectedHashString);
		}
	}
}
