/*
 * Implements ICrypto with no cipher at all: string-to-string and binary-to-binary calls hand back
 * their input, text-to-binary goes through UTF-8, and binary-to-text goes through Base64 on the
 * encrypt side. The salt and key are only stored and copied by Clone.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Clear Text Cryptography :-)
    /// </summary>
    public class CryptoCLEAR : ICrypto, ICloneable
    {
        #region ICrypto Members

        internal string _salt = null;
        public string Salt
        {
            set { _salt = value; }
        }

        private string _cryptKey = null;
        public string CryptKey 
        {
            set { _cryptKey = value; }
        }

        /// <summary>
        /// True once a non-empty key has been set, although no method here reads the key.
        /// </summary>
        public bool IsCryptKeySet { get { return !String.IsNullOrEmpty(_cryptKey); } }

        public string CryptType { get { return "NONE"; } }

        public object Clone()
        {
            // The copy shares the same salt and key strings, and because strings are immutable
            // this does not tie the two instances together.
            CryptoCLEAR Ret = new CryptoCLEAR();
            Ret.Salt = _salt;
            Ret.CryptKey = _cryptKey;
            return Ret;
        }
        public byte[] EncryptStr2Bin(string plainText)
        {
            // A null plainText makes the encoder throw ArgumentNullException.
            return UTF8Encoding.UTF8.GetBytes(plainText);
        }

        public string EncryptStr2Str(string plainText)
        {
            return plainText;
        }

        public byte[] EncryptBin2Bin(byte[] plainData)
        {
            // Hands back the caller's own array, not a copy.
            return plainData;
        }

        public string EncryptBin2Str(byte[] plainData)
        {
            return System.Convert.ToBase64String(plainData);
        }

        public string DecryptBin2Str(byte[] cipherData)
        {
            return cipherData.ToStringUTF8();
        }

        public string DecryptStr2Str(string cipherText)
        {
            return cipherText;
        }

        public byte[] DecryptBin2Bin(byte[] cipherData)
        {
            return cipherData;
        }

        public byte[] DecryptStr2Bin(string cipherText)
        {
            // Pairs with EncryptBin2Str, and text that is not valid Base64 throws FormatException.
            return System.Convert.FromBase64String(cipherText);
        }
        #endregion
    }
}
