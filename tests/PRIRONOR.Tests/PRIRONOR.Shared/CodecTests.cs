/*
 * Checks the shared encoding helpers by round trips and fixed values: passphrase encryption with
 * Crypt, block-wise RSA with CryptoRSA in both key directions, MTColor's JSON and long forms, the
 * JSON converters for tick spans and dates, and the exchange letter map in Imbalances.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests.SharedPart
{
    public class CodecTests
    {
        [Theory]
        [InlineData("hello")]
        [InlineData("")]
        [InlineData("ünïcode ✓ text")]
        public void CryptRoundTrip(string text)
        {
            string c1 = Crypt.Encrypt(text, "pass");
            // Encrypting the same text twice must give different output, yet each result decrypts
            // back, including the empty string and non-ASCII text.
            Assert.NotEqual(c1, Crypt.Encrypt(text, "pass"));
            Assert.Equal(text, Crypt.Decrypt(c1, "pass"));
        }

        [Fact]
        public void CryptWrongPassphraseFails()
        {
            string c = Crypt.Encrypt("secret text", "right");
            // ThrowsAny also accepts subtypes of CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => Crypt.Decrypt(c, "wrong"));
        }

        [Fact]
        public void RsaPrivateEncryptsAndPublicDecryptsManyBlocks()
        {
            string privateKey, publicKey;
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                privateKey = rsa.ToXmlString(true);
                publicKey = rsa.ToXmlString(false);
            }
            string text = new string('x', 250) + " end";
            using (var priv = new CryptoRSA(privateKey))
            using (var pub = new CryptoRSA(publicKey))
            {
                Assert.Equal("RSA-PRIVATE", priv.CryptType);
                Assert.False(pub.IsPrivate);
                byte[] cipher = priv.EncryptStr2Bin(text);
                // A 1024-bit key gives 128-byte blocks; the 254-character text does not fit in two
                // blocks under the padding, so three blocks, 384 bytes, are expected.
                Assert.Equal(3 * 128, cipher.Length);
                Assert.Equal(text, pub.DecryptBin2Str(cipher));
                // The reverse direction, public encrypt and private decrypt, goes through the
                // string forms.
                Assert.Equal("short", priv.DecryptStr2Str(pub.EncryptStr2Str("short")));
                Assert.Throws<ArgumentNullException>(() => pub.DecryptStr2Str(""));
            }
        }

        [Fact]
        public void ColorJsonAndLongValues()
        {
            var red = new MTColor(Color.FromArgb(255, 255, 0, 0));
            Assert.Equal("#FF0000", red.ToJSONValue());
            Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), MTColor.FromJSONValue("#FF0000").ToArgb());
            Assert.Null(MTColor.Empty.ToJSONValue());
            // Red's ARGB 0xFFFF0000 is returned as an unsigned value, and the int constructor's 3
            // is expected in the upper 32 bits: 3 << 32 = 12884901888.
            Assert.Equal(0xFFFF0000L, red.GetLongValue());
            Assert.Equal(3L << 32, new MTColor(3).GetLongValue());
            Assert.True(MTColor.FromJSONValue("not a colour").IsEmpty);
        }

        private class Rec
        {
            [JsonConverter(typeof(MTJSONTimespanTicksConverter))] public long Span;
            [JsonConverter(typeof(MTJSONDateTimeConverter))] public DateTime When;
        }

        [Fact]
        public void ImbalanceJsonConvertersReadAndWrite()
        {
            // The date converter reads the text itself, so the reader must not parse dates first.
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            // 01:30:00 is 90 minutes, 54,000,000,000 ticks, and the date keeps its 250 ms.
            var r = JsonConvert.DeserializeObject<Rec>("{\"Span\":\"01:30:00\",\"When\":\"2024-03-11T15:50:00.250Z\"}", settings);
            Assert.Equal(TimeSpan.FromMinutes(90).Ticks, r.Span);
            Assert.Equal(new DateTime(2024, 3, 11, 15, 50, 0, 250), r.When);
            // Span text that cannot be parsed reads as 0, and long.MaxValue is written as the
            // string "0".
            Assert.Equal(0, JsonConvert.DeserializeObject<Rec>("{\"Span\":\"junk\"}").Span);
            Assert.Contains("\"Span\":\"0\"", JsonConvert.SerializeObject(new Rec { Span = long.MaxValue }));
        }

        [Theory]
        [InlineData("T", "NSDQ")]
        [InlineData("N", "NYSE")]
        [InlineData("?", "UNKN")]
        public void ImbalanceExchangeLetters(string letter, string exchange)
        {
            // Letters with no mapping give UNKN.
            Assert.Equal(exchange, Imbalances.LetterToExchange(letter));
        }
    }
}
