/*
 * Describes a cloneable cipher whose salt and key can be written but not read. Method names read
 * input-to-output, so EncryptStr2Bin takes a string and returns bytes, and all four forms exist
 * each way.
 */
using System;

namespace PRIRONOR.Util
{
	public interface ICrypto : ICloneable
	{
		string Salt { set; }
		string CryptKey { set; }
		bool IsCryptKeySet { get; }

		string CryptType { get; }
		byte[] EncryptStr2Bin(string plainText);
		string EncryptStr2Str(string plainText);
		byte[] EncryptBin2Bin(byte[] plainData);
		string EncryptBin2Str(byte[] plainData);
		string DecryptBin2Str(byte[] cipherData);
		string DecryptStr2Str(string cipherText);
		byte[] DecryptBin2Bin(byte[] cipherData);
		byte[] DecryptStr2Bin(string cipherText);
	}
}
