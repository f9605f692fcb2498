/*
 * Implements textbook RSA with OAEP and PKCS #1 v1.5 padding, over keys read from XML text.
 * FromXml (or the cached RSAxParametersLock.Create) turns base64 key parts into BigIntegers
 * through RSAxUtils.OS2IP, and RSAx then pads a message, converts the block to an integer, raises
 * it to E or D mod N, and writes it back as a k-byte block with I2OSP. Decryption runs the same
 * path in reverse: exponent first, then unpadding. The padding scheme and the key half are chosen
 * per call, so both sides of an exchange must pass matching fOAEP and usePrivate values and use
 * the same hash.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace PRIRONOR.RSA
{
    /// <summary>
    /// The numbers of an RSA key as BigIntegers. The public part (N, E) is always there; D and
    /// the CRT parts (P, Q, DP, DQ, InverseQ) only for a private key.
    /// </summary>
    public class RSAxParameters
    {
        public enum RSAxHashAlgorithm { SHA1, SHA256, SHA512, MD5 }

        public BigInteger N { get; private set; }
        public BigInteger E { get; private set; }
        public BigInteger D { get; private set; }
        public BigInteger P { get; private set; }
        public BigInteger Q { get; private set; }
        public BigInteger DP { get; private set; }
        public BigInteger DQ { get; private set; }
        public BigInteger InverseQ { get; private set; }

        /// <summary>
        /// Modulus length k in bytes, derived from the bit size the caller passes; for example 2048
        /// gives 256. Block sizes, padding layout and length checks all use this value.
        /// </summary>
        public int OctetsInModulus { get; private set; }
        public bool Has_PRIVATE_Info { get; private set; }
        public bool Has_CRT_Info { get; private set; }

        /// <summary>
        /// modulusSize is in bits and is trusted as given; it is not checked against the actual
        /// size of N.
        /// </summary>
        public RSAxParameters(byte[] modulus, byte[] exponent, int modulusSize)
        {
            N = RSAxUtils.OS2IP(modulus, false);
            E = RSAxUtils.OS2IP(exponent, false);
            OctetsInModulus = modulusSize / 8;
        }

        public RSAxParameters(byte[] modulus, byte[] exponent, byte[] d, int modulusSize) : this(modulus, exponent, modulusSize)
        {
            D = RSAxUtils.OS2IP(d, false);
            Has_PRIVATE_Info = true;
        }

        public RSAxParameters(byte[] modulus, byte[] exponent, byte[] d, byte[] p, byte[] q, byte[] dp, byte[] dq, byte[] inverseQ, int modulusSize)
            : this(modulus, exponent, d, modulusSize)
        {
            P = RSAxUtils.OS2IP(p, false);
            Q = RSAxUtils.OS2IP(q, false);
            DP = RSAxUtils.OS2IP(dp, false);
            DQ = RSAxUtils.OS2IP(dq, false);
            InverseQ = RSAxUtils.OS2IP(inverseQ, false);
            Has_CRT_Info = true;
        }

        /// <summary>
        /// Reads an XML key (&lt;RSAKeyValue&gt; with base64 Modulus and Exponent, and for a private
        /// key D, and P, Q, DP, DQ, InverseQ when present).
        /// </summary>
        public static RSAxParameters FromXml(string xmlKey, int modulusSize)
        {
            var root = XElement.Parse(xmlKey);
            Func<string, byte[]> get = name =>
            {
                var el = root.Element(name);
                return el == null || string.IsNullOrWhiteSpace(el.Value) ? null : Convert.FromBase64String(el.Value.Trim());
            };
            byte[] n = get("Modulus"), e = get("Exponent"), d = get("D");
            if (n == null || e == null) throw new ArgumentException("The key has no Modulus or Exponent.", nameof(xmlKey));
            if (d == null) return new RSAxParameters(n, e, modulusSize);
            byte[] p = get("P"), q = get("Q"), dp = get("DP"), dq = get("DQ"), iq = get("InverseQ");
            if (p == null || q == null || dp == null || dq == null || iq == null) return new RSAxParameters(n, e, d, modulusSize);
            return new RSAxParameters(n, e, d, p, q, dp, dq, iq, modulusSize);
        }
    }

    /// <summary>
    /// Parameters built from key text, kept per key text and size so each key is parsed once.
    /// </summary>
    public static class RSAxParametersLock
    {
        private static readonly Dictionary<string, RSAxParameters> _cache = new Dictionary<string, RSAxParameters>();

        public static RSAxParameters Create(string keyText, int modulusSize)
        {
            // The size is part of the key because OctetsInModulus depends on it, so the same XML
            // with two sizes gives two entries.
            string cacheKey = modulusSize + "|" + keyText;
            // The lock makes the lookup and insert a single step; entries are only added, never
            // removed, and every caller of the same key gets the same instance.
            lock (_cache)
            {
                if (!_cache.TryGetValue(cacheKey, out RSAxParameters p))
                {
                    p = RSAxParameters.FromXml(keyText, modulusSize);
                    _cache[cacheKey] = p;
                }
                return p;
            }
        }
    }

    /// <summary>
    /// Byte/number conversions and OAEP mask generation (PKCS #1 v2).
    /// </summary>
    public static class RSAxUtils
    {
        /// <summary>
        /// Octet string to integer; the bytes are big-endian unless isLittleEndian.
        /// </summary>
        public static BigInteger OS2IP(byte[] data, bool isLittleEndian)
        {
            // The array has one extra trailing zero byte so the two's-complement BigInteger
            // constructor reads the value as non-negative; big-endian {0x80} becomes little-endian
            // {0x80, 0x00}, which is 128, not -128.
            byte[] le = new byte[data.Length + 1];
            for (int i = 0; i < data.Length; i++)
                le[i] = isLittleEndian ? data[i] : data[data.Length - 1 - i];
            return new BigInteger(le);
        }

        /// <summary>
        /// Integer to a big-endian octet string of exactly length bytes.
        /// </summary>
        public static byte[] I2OSP(BigInteger x, int length)
        {
            // ToByteArray is little-endian two's complement and may end with a 0x00 sign byte;
            // trailing zeros are trimmed before the length check. For x = 255 and length 4: {0xFF,
            // 0x00} trims to 1 byte, giving {0, 0, 0, 0xFF}. Zero trims to nothing and yields all
            // zeros.
            byte[] le = x.ToByteArray();
            int n = le.Length;
            while (n > 0 && le[n - 1] == 0) n--;
            if (n > length) throw new ArgumentException("Integer too large for the octet length.");
            byte[] result = new byte[length];
            for (int i = 0; i < n; i++) result[length - 1 - i] = le[i];
            return result;
        }

        /// <summary>
        /// Mask generation: hashes seed followed by a 4-byte big-endian counter, concatenating the
        /// outputs and cutting the last one short. With maskLen 45 and a 20-byte hash, counters 0,
        /// 1 and 2 give 20 + 20 + 5 bytes.
        /// </summary>
        public static byte[] MGF(byte[] seed, int maskLen, HashAlgorithm hash)
        {
            var result = new byte[maskLen];
            int hLen = hash.HashSize / 8;
            byte[] buf = new byte[seed.Length + 4];
            Buffer.BlockCopy(seed, 0, buf, 0, seed.Length);
            for (int counter = 0, pos = 0; pos < maskLen; counter++, pos += hLen)
            {
                buf[seed.Length] = (byte)(counter >> 24);
                buf[seed.Length + 1] = (byte)(counter >> 16);
                buf[seed.Length + 2] = (byte)(counter >> 8);
                buf[seed.Length + 3] = (byte)counter;
                byte[] h = hash.ComputeHash(buf);
                Buffer.BlockCopy(h, 0, result, pos, Math.Min(hLen, maskLen - pos));
            }
            return result;
        }
    }

    /// <summary>
    /// Raw RSA with either key for either direction (so data can be encrypted with the private
    /// key and decrypted with the public one), with OAEP or PKCS #1 v1.5 padding.
    /// </summary>
    public class RSAx : IDisposable
    {
        private readonly RSAxParameters rsaParams;
        private readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();
        private RSAxParameters.RSAxHashAlgorithm hashAlgorithm;

        public RSAx(RSAxParameters rsaxParams)
        {
            rsaParams = rsaxParams;
            hashAlgorithm = RSAxParameters.RSAxHashAlgorithm.SHA1;
        }

        public RSAx(string keyInfo, int modulusSize) : this(RSAxParameters.FromXml(keyInfo, modulusSize)) { }

        /// <summary>
        /// Use the CRT parts (when the key has them) for the private-key operation.
        /// </summary>
        public bool UseCRTForPublicDecryption { get; set; } = true;

        /// <summary>
        /// The hash used by OAEP. A new hash object is made for every block, so blocks may be
        /// handled on several threads at once.
        /// </summary>
        public RSAxParameters.RSAxHashAlgorithm RSAxHashAlgorithm
        {
            get { return hashAlgorithm; }
            set { hashAlgorithm = value; }
        }

        /// <summary>
        /// Returns a new object each call; the caller disposes it.
        /// </summary>
        private HashAlgorithm NewHash()
        {
            switch (hashAlgorithm)
            {
                case RSAxParameters.RSAxHashAlgorithm.SHA256: return SHA256.Create();
                case RSAxParameters.RSAxHashAlgorithm.SHA512: return SHA512.Create();
                case RSAxParameters.RSAxHashAlgorithm.MD5: return MD5.Create();
                default: return SHA1.Create();
            }
        }

        /// <summary>
        /// Must match the output size of the algorithm NewHash picks, since the OAEP layout uses
        /// this value while MGF uses the hash's own HashSize.
        /// </summary>
        private int HashLength
        {
            get
            {
                switch (hashAlgorithm)
                {
                    case RSAxParameters.RSAxHashAlgorithm.SHA256: return 32;
                    case RSAxParameters.RSAxHashAlgorithm.SHA512: return 64;
                    case RSAxParameters.RSAxHashAlgorithm.MD5: return 16;
                    default: return 20;
                }
            }
        }

        /// <summary>
        /// The longest message one OAEP block holds: k - 2*hLen - 2 bytes.
        /// </summary>
        public int MaxLength => rsaParams.OctetsInModulus - 2 * HashLength - 2;

        private BigInteger RSAPublic(BigInteger m) => BigInteger.ModPow(m, rsaParams.E, rsaParams.N);

        private BigInteger RSAPrivate(BigInteger c)
        {
            if (!rsaParams.Has_PRIVATE_Info) throw new CryptographicException("The key has no private part.");
            // Garner recombination: m1 and m2 are the results mod P and mod Q, and h*Q + m2 lands
            // in [0, N). C# % keeps the sign of the dividend, so a negative m1 - m2 would give a
            // negative h without the correction on the next line.
            if (UseCRTForPublicDecryption && rsaParams.Has_CRT_Info)
            {
                BigInteger m1 = BigInteger.ModPow(c, rsaParams.DP, rsaParams.P);
                BigInteger m2 = BigInteger.ModPow(c, rsaParams.DQ, rsaParams.Q);
                BigInteger h = (rsaParams.InverseQ * (m1 - m2)) % rsaParams.P;
                if (h < 0) h += rsaParams.P;
                return m2 + h * rsaParams.Q;
            }
            return BigInteger.ModPow(c, rsaParams.D, rsaParams.N);
        }

        private byte[] Compute(byte[] block, bool usePrivate)
        {
            BigInteger x = RSAxUtils.OS2IP(block, false);
            if (x >= rsaParams.N) throw new CryptographicException("Data too large for the key.");
            BigInteger y = usePrivate ? RSAPrivate(x) : RSAPublic(x);
            return RSAxUtils.I2OSP(y, rsaParams.OctetsInModulus);
        }

        public byte[] Encrypt(byte[] message, bool usePrivate, bool fOAEP)
        {
            // Padding is applied before the exponent. For PKCS v1.5, usePrivate also picks block
            // type 1 (0xFF fill) versus type 2 (random fill); OAEP encoding is the same for either
            // key.
            return Compute(fOAEP ? EncodeOAEP(message) : EncodePKCS(message, usePrivate), usePrivate);
        }

        /// <summary>
        /// Default direction: encrypt with the public key, matching the Decrypt overload that uses
        /// the private key.
        /// </summary>
        public byte[] Encrypt(byte[] message, bool fOAEP) => Encrypt(message, false, fOAEP);

        public byte[] Decrypt(byte[] message, bool usePrivate, bool fOAEP)
        {
            // A ciphertext must be exactly one k-byte block, as Compute produces.
            if (message.Length != rsaParams.OctetsInModulus) throw new CryptographicException("Bad block length.");
            byte[] em = Compute(message, usePrivate);
            return fOAEP ? DecodeOAEP(em) : DecodePKCS(em);
        }

        public byte[] Decrypt(byte[] message, bool fOAEP) => Decrypt(message, true, fOAEP);

        private byte[] EncodeOAEP(byte[] m)
        {
            using (var hash = NewHash())
            {
            // Layout: EM = 0x00 || maskedSeed || maskedDB, where DB = lHash || zero fill || 0x01
            // || M and has k - hLen - 1 bytes. The leading zero byte is left from allocation.
            int k = rsaParams.OctetsInModulus, hLen = HashLength;
            if (m.Length > MaxLength) throw new CryptographicException("Message too long.");
            // The label is empty, so lHash is the hash of zero bytes; DecodeOAEP must compute the
            // same value.
            byte[] lHash = hash.ComputeHash(new byte[0]);
            byte[] db = new byte[k - hLen - 1];
            Buffer.BlockCopy(lHash, 0, db, 0, hLen);
            // The 0x01 marker sits just before M, and the zero fill between lHash and it comes
            // from the new array. For k = 256, SHA-1 and a 10-byte M: DB has 235 bytes, DB[224] =
            // 1 and M fills 225 to 234.
            db[db.Length - m.Length - 1] = 1;
            Buffer.BlockCopy(m, 0, db, db.Length - m.Length, m.Length);
            byte[] seed = new byte[hLen];
            rng.GetBytes(seed);
            // The DB mask is derived from the random seed, and the seed is then masked using the
            // already masked DB; decoding undoes these in reverse order.
            byte[] dbMask = RSAxUtils.MGF(seed, db.Length, hash);
            for (int i = 0; i < db.Length; i++) db[i] ^= dbMask[i];
            byte[] seedMask = RSAxUtils.MGF(db, hLen, hash);
            for (int i = 0; i < hLen; i++) seed[i] ^= seedMask[i];
            byte[] em = new byte[k];
            Buffer.BlockCopy(seed, 0, em, 1, hLen);
            Buffer.BlockCopy(db, 0, em, 1 + hLen, db.Length);
            return em;
            }
        }

        private byte[] DecodeOAEP(byte[] em)
        {
            using (var hash = NewHash())
            {
            int k = rsaParams.OctetsInModulus, hLen = HashLength;
            if (em[0] != 0) throw new CryptographicException("Decryption error.");
            byte[] seed = new byte[hLen];
            byte[] db = new byte[k - hLen - 1];
            Buffer.BlockCopy(em, 1, seed, 0, hLen);
            Buffer.BlockCopy(em, 1 + hLen, db, 0, db.Length);
            // The seed is recovered first because its mask depends only on the masked DB; only
            // then can the DB mask be rebuilt.
            byte[] seedMask = RSAxUtils.MGF(db, hLen, hash);
            for (int i = 0; i < hLen; i++) seed[i] ^= seedMask[i];
            byte[] dbMask = RSAxUtils.MGF(seed, db.Length, hash);
            for (int i = 0; i < db.Length; i++) db[i] ^= dbMask[i];
            byte[] lHash = hash.ComputeHash(new byte[0]);
            // Every check failure throws the same message, so the caller cannot tell which check
            // failed.
            for (int i = 0; i < hLen; i++)
                if (db[i] != lHash[i]) throw new CryptographicException("Decryption error.");
            int pos = hLen;
            while (pos < db.Length && db[pos] == 0) pos++;
            if (pos >= db.Length || db[pos] != 1) throw new CryptographicException("Decryption error.");
            pos++;
            byte[] m = new byte[db.Length - pos];
            Buffer.BlockCopy(db, pos, m, 0, m.Length);
            return m;
            }
        }

        private byte[] EncodePKCS(byte[] m, bool usePrivate)
        {
            int k = rsaParams.OctetsInModulus;
            // The 11-byte overhead is 0x00, the type byte, at least 8 padding bytes and the 0x00
            // separator.
            if (m.Length > k - 11) throw new CryptographicException("Message too long.");
            byte[] em = new byte[k];
            em[1] = (byte)(usePrivate ? 1 : 2);
            // For k = 256 and a 100-byte M: psLen = 153, the fill covers 2 to 154, em[155] stays 0
            // as the separator and M fills 156 to 255.
            int psLen = k - m.Length - 3;
            if (usePrivate)
                for (int i = 0; i < psLen; i++) em[2 + i] = 0xFF;
            else
            {
                byte[] ps = new byte[psLen];
                // Non-zero bytes are required so the first zero after the fill can only be the
                // separator.
                rng.GetNonZeroBytes(ps);
                Buffer.BlockCopy(ps, 0, em, 2, psLen);
            }
            Buffer.BlockCopy(m, 0, em, k - m.Length, m.Length);
            return em;
        }

        private static byte[] DecodePKCS(byte[] em)
        {
            // Accepts both block types, so blocks made with either key decode the same way.
            if (em[0] != 0 || (em[1] != 1 && em[1] != 2)) throw new CryptographicException("Decryption error.");
            int pos = 2;
            while (pos < em.Length && em[pos] != 0) pos++;
            if (pos >= em.Length) throw new CryptographicException("Decryption error.");
            pos++;
            byte[] m = new byte[em.Length - pos];
            Buffer.BlockCopy(em, pos, m, 0, m.Length);
            return m;
        }

        public void Dispose()
        {
            // Releases the random generator; padding a new message needs it, but decoding does
            // not.
            rng.Dispose();
        }
    }
}
