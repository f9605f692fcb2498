using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PRIRONOR.Util
{
    /// <summary>
    /// As a library, why use a static class for the AES capabilities instead of just calling System libraries?
    /// Two reasons.  First, there is some encoding that is performed for non-ASCII UTF-8 (and other non-ASCII characters)
    /// into the crypt stream for certain types of streams.  Second, there is a default SALT
    /// shared between the stream producers and consumers to make it difficult to sniff and break the wire stream.
    /// </summary>
    public static class CryptoAESStatic
    {
        internal static byte[] _sharedSalt = Encoding.ASCII.GetBytes("SHARED_SALT_PLACEHOLDER");
        private static object cryptLock = new object();

         public static byte[] Salt
        {
            get { lock (cryptLock) { return _sharedSalt; } }
            set { lock (cryptLock) { _sharedSalt = value; } }
        }
        public static string StrSalt
        {
            set { if (!String.IsNullOrWhiteSpace(value)) { Salt = Encoding.ASCII.GetBytes(value); } }
        }

        /// <summary>
        /// Useful to generate new encryption keys in the form of a string (0-9, A-F)
        /// </summary>
        /// <param name="numBytes">Number of bytes to make (num * 2 is number of characters)</param>
        /// <returns>string in the form of uppercase hexidecimal</returns>
        public static String GenerateKey(int numBytes)
        {
            if (numBytes > 0)
            {
                byte[] intArray = new byte[numBytes];
                RNGCryptoServiceProvider rngcsp = new RNGCryptoServiceProvider();
                rngcsp.GetBytes(intArray);

                string hexString = BitConverter.ToString(intArray);
                hexString = hexString.Replace("-", "");

                return hexString;
            }

            return null;
        }

        /// <summary>
        /// Encrypts plain data into a byte array.
        /// </summary>
        /// <param name="plainText">plain data</param>
        /// <param name="sharedSecret">stream shared secret</param>
        /// <returns>if error, null / empty returned, otherwise encrypted data</returns>
        public static byte[] EncryptStr2Bin(string plainText, string sharedSecret, string salt = null)      
        {
            if (string.IsNullOrEmpty(plainText))
            {
                ArgumentNullException exp = new System.ArgumentNullException("plainText");
                exp.Source = "CryptoAESStatic.EncryptStr2Bin";
                throw exp; // nothing to crypto, throw it back
            }
            if (string.IsNullOrEmpty(sharedSecret))
            {
                ArgumentNullException exp = new System.ArgumentNullException("sharedSecret"); // that's the source of an error
                exp.Source = "CryptoAESStatic.DecryptStr2Bin";
                throw exp;
            }

            byte[] resSALT = null;
            if (string.IsNullOrWhiteSpace(salt))
            {
                resSALT = Salt;
            }
            else
                resSALT = Encoding.ASCII.GetBytes(salt);

            byte[] encrypted = null;
            RijndaelManaged keyLocal = null;
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, resSALT);

                // Create an encrytor to perform the stream transform.
                keyLocal = new RijndaelManaged();
                keyLocal.Key = key.GetBytes(keyLocal.KeySize / 8);
                keyLocal.IV = key.GetBytes(keyLocal.BlockSize / 8);
                ICryptoTransform encryptor = keyLocal.CreateEncryptor(keyLocal.Key, keyLocal.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    encrypted = msEncrypt.ToArray();
                }
            }
            finally
            {
                if (keyLocal != null)
                    keyLocal.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }
        public static string EncryptStr2Str(string plainText, string sharedSecret, string salt = null)
        {
            string res = null;

            // Declare the encrypted stream.
            byte[] encrypted = EncryptStr2Bin(plainText, sharedSecret, null);

            // Return the encrypted bytes from the memory stream.
            if (encrypted != null && encrypted.Length > 0)
            {
                // convert bin stream to a BASE64 encoded string
                res = System.Convert.ToBase64String(encrypted);
            }

            return res;
        }

        public static byte[] EncryptBin2Bin(byte[] plainData, string sharedSecret, string salt = null)
        {
            if (plainData == null || plainData.Length == 0)
            {
                ArgumentNullException exp = new System.ArgumentNullException("plainData");
                exp.Source = "CryptoAESStatic.EncryptBin2Bin";
                throw exp; // nothing to crypto, throw it back
            }
            if (string.IsNullOrEmpty(sharedSecret))
            {
                ArgumentNullException exp = new System.ArgumentNullException("sharedSecret");
                exp.Source = "CryptoAESStatic.EncryptBin2Bin";
                throw exp;
            }

            byte[] resSALT = null;
            if (string.IsNullOrWhiteSpace(salt))
            {
                resSALT = Salt;
            }
            else
                resSALT = Encoding.ASCII.GetBytes(salt);

            byte[] encrypted = null;
            RijndaelManaged keyLocal = null;
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, resSALT);

                // Create an encrytor to perform the stream transform.
                keyLocal = new RijndaelManaged();
                keyLocal.Key = key.GetBytes(keyLocal.KeySize / 8);
                keyLocal.IV = key.GetBytes(keyLocal.BlockSize / 8);
                ICryptoTransform encryptor = keyLocal.CreateEncryptor(keyLocal.Key, keyLocal.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (BinaryWriter bwEncrypt = new BinaryWriter(new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)))
                    {
                        bwEncrypt.Write(plainData);
                    }
                    encrypted = msEncrypt.ToArray();
                }
            }
            finally
            {
                if (keyLocal != null)
                    keyLocal.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }
        public static string EncryptBin2Str(byte[] plainData, string sharedSecret, string salt = null)
        {
            string res = null;

            // Declare the encrypted stream.
            byte[] encrypted = EncryptBin2Bin(plainData, sharedSecret, null);

            // Return the encrypted bytes from the memory stream.
            if (encrypted != null && encrypted.Length > 0)
            {
                // convert bin stream to a BASE64 encoded string
                res = System.Convert.ToBase64String(encrypted);
            }

            return res;
        }

        public static string DecryptBin2Str(byte[] cipherData, string sharedSecret, string salt = null)
        {
            if (cipherData == null || cipherData.Length == 0)
            {
                ArgumentNullException exp = new System.ArgumentNullException("cipherData");
                exp.Source = "CryptoAESStatic.DecryptBin2Str";
                throw exp; // nothing to crypto, throw it back
            }
            if (string.IsNullOrEmpty(sharedSecret))
            {
                ArgumentNullException exp = new System.ArgumentNullException("sharedSecret");
                exp.Source = "CryptoAESStatic.DecryptBin2Str";
                throw exp;
            }

            byte[] resSALT = null;
            if (string.IsNullOrWhiteSpace(salt))
            {
                resSALT = Salt;
            }
            else
                resSALT = Encoding.ASCII.GetBytes(salt);

            // Declare the string used to hold the decrypted text.
            string plaintext = null;
            RijndaelManaged keyLocal = null;
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, resSALT);

                // Create an encrytor to perform the stream transform.
                keyLocal = new RijndaelManaged();
                keyLocal.Key = key.GetBytes(keyLocal.KeySize / 8);
                keyLocal.IV = key.GetBytes(keyLocal.BlockSize / 8);
                ICryptoTransform encryptor = keyLocal.CreateDecryptor(keyLocal.Key, keyLocal.IV);

                // Create the streams used for encryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherData))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, encryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                if (keyLocal != null)
                    keyLocal.Clear();
            }

            return plaintext;
        }
        public static string DecryptStr2Str(string cipherText, string sharedSecret, string salt = null)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                ArgumentNullException exp = new System.ArgumentNullException("cipherText");
                exp.Source = "CryptoAESStatic.DecryptStr2Str";
                throw exp;
            }

            byte[] cipherBin = System.Convert.FromBase64String(cipherText);
            return DecryptBin2Str(cipherBin, sharedSecret, null);
        }

        public static byte[] DecryptBin2Bin(byte[] cipherData, string sharedSecret, string salt = null)
        {
            if (cipherData == null || cipherData.Length == 0)
            {
                ArgumentNullException exp = new System.ArgumentNullException("cipherData");
                exp.Source = "CryptoAESStatic.DecryptBin2Bin";
                throw exp; // nothing to crypto, throw it back
            }
            if (string.IsNullOrEmpty(sharedSecret))
            {
                ArgumentNullException exp = new System.ArgumentNullException("sharedSecret");
                exp.Source = "CryptoAESStatic.DecryptBin2Bin";
                throw exp;
            }

            byte[] resSALT = null;
            if (string.IsNullOrWhiteSpace(salt))
            {
                resSALT = Salt;
            }
            else
                resSALT = Encoding.ASCII.GetBytes(salt);

            // Declare the string used to hold the decrypted text.
            byte[] plaintext = null;
            RijndaelManaged keyLocal = null;
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, resSALT);

                // Create an encrytor to perform the stream transform.
                keyLocal = new RijndaelManaged();
                keyLocal.Key = key.GetBytes(keyLocal.KeySize / 8);
                keyLocal.IV = key.GetBytes(keyLocal.BlockSize / 8);
                ICryptoTransform encryptor = keyLocal.CreateDecryptor(keyLocal.Key, keyLocal.IV);

                // Create the streams used for encryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherData))
                {
                    using (BinaryReader bwDecrypt = new BinaryReader(new CryptoStream(msDecrypt, encryptor, CryptoStreamMode.Read)))
                    {
                        byte[] buffer = new byte[16384];
                        using (MemoryStream msDecryptCAT = new MemoryStream())
                        {
                            int len;
                            while ((len = bwDecrypt.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                msDecryptCAT.Write(buffer, 0, len);
                            }

                            plaintext = msDecryptCAT.ToArray();
                        }
                    }
                }
            }
            finally
            {
                if (keyLocal != null)
                    keyLocal.Clear();
            }

            return plaintext;
        }
        public static byte[] DecryptStr2Bin(string cipherText, string sharedSecret, string salt = null)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                ArgumentNullException exp = new System.ArgumentNullException("cipherText");
                exp.Source = "CryptoAESStatic.DecryptStr2Bin";
                throw exp;
            }

            byte[] cipherBin = System.Convert.FromBase64String(cipherText);
            return DecryptBin2Bin(cipherBin, sharedSecret, null);
        }
    }
}
