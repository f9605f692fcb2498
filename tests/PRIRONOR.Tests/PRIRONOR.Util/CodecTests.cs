/*
 * Tests the PRIRONOR.Util codecs with round trips and rejected input. AES is checked through an
 * instance (CryptoAES) and the static form (CryptoAESStatic), across the string and byte forms.
 * GZip is checked through compress and deflate, and EndianBitConverter in both byte orders. Each
 * round-trip test passes when decoding the encoded value gives the input back. The last test
 * expects argument exceptions for null arrays and for offset and count pairs that run past the end
 * of a buffer.
 */
using System;
using System.Linq;
using System.Text;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Util
{
    public class CodecTests
    {
        /// <summary>
        /// The first case passes a null salt, which the constructor must accept. The second mixes
        /// non-ASCII characters, so the string forms must keep UTF-8 text intact.
        /// </summary>
        [Theory]
        [InlineData("hello", "key-1", null)]
        [InlineData("Grüße, 株価 ✓", "another key", "salt of 8+ bytes")]
        public void Aes_EncryptThenDecrypt_GivesTextBack(string text, string key, string salt)
        {
            var aes = new CryptoAES(key, salt);
            string cipher = aes.EncryptStr2Str(text);
            // A cipher text that differs from the plain text shows that the text was really
            // encrypted and not passed through.
            Assert.NotEqual(text, cipher);
            Assert.Equal(text, aes.DecryptStr2Str(cipher));
            // Mixing forms, encrypting to bytes and then decrypting bytes to a string, must agree
            // with the string-only path.
            Assert.Equal(text, aes.DecryptBin2Str(aes.EncryptStr2Bin(text)));

            byte[] data = Encoding.UTF8.GetBytes(text);
            Assert.Equal(data, CryptoAESStatic.DecryptBin2Bin(CryptoAESStatic.EncryptBin2Bin(data, key, salt), key, salt));
            // EncryptBin2Str and DecryptStr2Bin are both called without a salt, so the saltless
            // overloads must match each other.
            Assert.Equal(data, CryptoAESStatic.DecryptStr2Bin(CryptoAESStatic.EncryptBin2Str(data, key), key));
        }

        [Fact]
        public void Aes_WrongKeyDoesNotGiveTextBack_EmptyInputRejected()
        {
            string cipher = CryptoAESStatic.EncryptStr2Str("secret text", "right");
            string back = null;
            // A wrong key may either throw CryptographicException or give other text, and both are
            // accepted. When it throws, back stays null.
            try { back = CryptoAESStatic.DecryptStr2Str(cipher, "wrong"); } catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual("secret text", back);
            // Empty input and a CryptoAES built without a key must both raise
            // ArgumentNullException rather than produce cipher text.
            Assert.Throws<ArgumentNullException>(() => CryptoAESStatic.EncryptStr2Bin("", "key"));
            Assert.Throws<ArgumentNullException>(() => new CryptoAES().EncryptStr2Str("text")); // no key set
        }

        /// <summary>
        /// The empty case makes sure that zero input bytes still compress to data that decompresses
        /// to nothing.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("short")]
        [InlineData("a long and repetitive text, a long and repetitive text, a long and repetitive text")]
        public void GZip_CompressThenDecompress(string text)
        {
            byte[] packed = GZip.Compress(text);
            Assert.Equal(text, Encoding.UTF8.GetString(GZip.Decompress(packed)));
            // Inflate expects a 2-byte zlib header in front of the raw deflate data.
            byte[] zlib = new byte[] { 0x78, 0x9C }.Concat(GZip.Deflate(text)).ToArray();
            Assert.Equal(text, GZip.InflateToUTF8(zlib));
        }

        /// <summary>
        /// Each case gives a value and its big-endian bytes, and the little-endian bytes must be
        /// the same bytes reversed. For example, 0x0102 is 01 02 in big-endian and 02 01 in
        /// little-endian, while -1 is FF FF in both.
        /// </summary>
        [Theory]
        [InlineData((short)0x0102, new byte[] { 0x01, 0x02 })]
        [InlineData((short)-1, new byte[] { 0xFF, 0xFF })]
        [InlineData((short)0x7F00, new byte[] { 0x7F, 0x00 })]
        public void Endian_Int16_BothOrders(short value, byte[] big)
        {
            Assert.Equal(big, EndianBitConverter.Big.GetBytes(value));
            Assert.Equal(Enumerable.Reverse(big).ToArray(), EndianBitConverter.Little.GetBytes(value));
            Assert.Equal(value, EndianBitConverter.Big.ToInt16(big, 0));
            Assert.Equal(value, EndianBitConverter.Little.ToInt16(Enumerable.Reverse(big).ToArray(), 0));
        }

        [Theory]
        [InlineData(0x0102030405060708L)]
        [InlineData(-2L)]
        public void Endian_Int64AndUInt32_RoundTrip(long value)
        {
            byte[] big = EndianBitConverter.Big.GetBytes(value);
            // BitConverter uses the machine's byte order, so its reversed output equals big-endian
            // only on a little-endian machine, which this assertion assumes.
            Assert.Equal(Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray(), big);
            Assert.Equal(value, EndianBitConverter.Big.ToInt64(big, 0));
            Assert.Equal(value, EndianBitConverter.Little.ToInt64(EndianBitConverter.Little.GetBytes(value), 0));
            uint u = unchecked((uint)value);
            byte[] buf = new byte[6];
            // Writes the 4 bytes of u into buf[2..5] of the 6-byte buffer, and ToUInt32 reads them
            // back from the same offset.
            EndianBitConverter.Little.CopyBytes(u, 4, buf, 2);
            Assert.Equal(u, EndianBitConverter.Little.ToUInt32(buf, 2));
            Assert.False(EndianBitConverter.Big.IsLittleEndian());
        }

        [Fact]
        public void GZipAndEndian_BadRangesAreRejected()
        {
            // Offset 2 with count 3 reaches index 4 of a 4-byte array, one past its end. Likewise,
            // ToInt32 at index 1 needs bytes 1 to 4, and copying 4 bytes at index 2 needs bytes 2
            // to 5.
            Assert.Throws<ArgumentOutOfRangeException>(() => GZip.Compress(new byte[4], 2, 3));
            Assert.Throws<ArgumentNullException>(() => GZip.Compress((byte[])null, 0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => EndianBitConverter.Big.ToInt32(new byte[4], 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => EndianBitConverter.Little.CopyBytes(1, 4, new byte[4], 2));
        }
    }
}
