using System;


namespace PRIRONOR.Util
{


    /// <summary>
    /// This class provides encryption using AES for the ICrypto interface.
    /// </summary>
    public class CryptoAES : ICrypto, ICloneable
    {

        private string _cryptKey;
        /// <summary>
        /// Null salt is passed on as is to the static helpers.
        /// </summary>
        internal string _salt = null;
        private readonly object cryptLock = new object();

        public CryptoAES()
        {
        }

        public CryptoAES(string CryptKey, string Salt = null)
        {
            this.CryptKey = CryptKey;
            this.Salt = Salt;
        }

        public string Salt { set { lock (cryptLock) { _salt = value; } } }
        public string CryptKey { set { lock (cryptLock) { _cryptKey = value; } } }
        /// <summary>
        /// Read without the lock; an empty key counts as not set.
        /// </summary>
        public bool IsCryptKeySet { get { return !string.IsNullOrEmpty(_cryptKey); } }
        public string CryptType { get { return "AES"; } }

        #region CLONE
        public object Clone()
        {
            CryptoAES c = null;
            // The lock gives the clone a matching key and salt pair even while another thread sets
            // them.
            lock (cryptLock) { c = new CryptoAES(_cryptKey, _salt); }
            return c;
        }
        #endregion

        #region CRYPT_TEXT

        /// <summary>Encrypts clear text UTF8 string to byte array encrypted data.</summary>
        /// <param name="plainText">The clear text string to be encrypted.</param>
        /// <returns>
        /// A byte array of ciphered data representing the cleartext UTF8 string parameter.
        /// </returns>
        public byte[] EncryptStr2Bin(string plainText)
        {
            string key, salt;
            // Key and salt are copied under the lock so one call uses a consistent pair while the
            // slow work runs outside it.
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.EncryptStr2Bin(plainText, key, salt);
        }

        /// <summary>Encrypts clear text UTF8 string to string encrypted data.</summary>
        /// <param name="plainText">The clear text string to be encrypted.</param>
        /// <returns>
        /// A string of ciphered Base64 data representing the cleartext UTF8 string parameter.
        /// </returns>
        public string EncryptStr2Str(string plainText)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.EncryptStr2Str(plainText, key, salt);
        }

        #endregion

        #region CRYPT_BINARY

        public byte[] EncryptBin2Bin(byte[] plainData)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.EncryptBin2Bin(plainData, key, salt);
        }

        public string EncryptBin2Str(byte[] plainData)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.EncryptBin2Str(plainData, key, salt);
        }

        #endregion

        #region DECRYPT_BINARY

        public string DecryptBin2Str(byte[] cipherData)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.DecryptBin2Str(cipherData, key, salt);
        }

        #endregion

        #region DECRYPT_TEXT

        /// <summary>Decrypts Base64 encoded and encrypted string to clear text UTF8 string.</summary>
        /// <param name="cipherText">The ciphered Base64 encoded UTF8 string to be decrypted.</param>
        /// <returns>
        /// A cleartext UTF8 string representing the decrypted cipherText parameter, if key is 
        /// correct.
        /// </returns>
        public string DecryptStr2Str(string cipherText)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.DecryptStr2Str(cipherText, key, salt);
        }


        public byte[] DecryptBin2Bin(byte[] cipherData)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.DecryptBin2Bin(cipherData, key, salt);
        }

        /// <summary>Decrypts Base64 encoded and encrypted string to byte array encoded unencrypted data.</summary>
        /// <param name="cipherText">The ciphered Base64 encoded UTF8 string to be decrypted.</param>
        /// <returns>
        /// A byte array of UTF8 cleartext, representing the decrypted cipherText parameter, if key is 
        /// correct.
        /// </returns>
        public byte[] DecryptStr2Bin(string cipherText)
        {
            string key, salt;
            lock (cryptLock) { key = _cryptKey; salt = _salt; }
            return CryptoAESStatic.DecryptStr2Bin(cipherText, key, salt);
        }

        #endregion

    }
}
