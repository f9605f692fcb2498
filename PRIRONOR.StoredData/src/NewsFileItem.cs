using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// The base class for fixed-size file records. Every record begins with a type byte and an int
	/// extension field, 5 bytes in all.
	/// </summary>
	public class NewsFileItem
	{
        // it is up to the caller to ensure there is enough space in Utf8Bytes before calling this method
        public static void StringToUTF8Bytes(string value, ref byte[] Utf8Bytes)
        {
            byte[] titleutf8 = Encoding.UTF8.GetBytes(value);
            Array.Clear(Utf8Bytes,0,Utf8Bytes.Length);
            // Silently cuts the text off at the buffer length and zero-fills whatever remains.
            Buffer.BlockCopy(titleutf8,0,Utf8Bytes,0,Math.Min(Utf8Bytes.Length,titleutf8.Length));
        }
        // it is up to the caller to ensure there is enough space in UnicodeBytes before calling this method
        public static void StringToUnicodeBytes(string value, ref byte[] UnicodeBytes)
        {
            byte[] titleutf8 = Encoding.Unicode.GetBytes(value);
            Array.Clear(UnicodeBytes,0,UnicodeBytes.Length);
            Buffer.BlockCopy(titleutf8,0,UnicodeBytes,0,Math.Min(UnicodeBytes.Length,titleutf8.Length));
        }

        public static void StringToCharArray(string value, ref char [] ChArr)
        {
            char[] arr = value.ToCharArray();
            Array.Clear(ChArr,0,ChArr.Length);
            // BlockCopy counts bytes, so the char count is doubled.
            Buffer.BlockCopy(arr,0,ChArr,0,2 * Math.Min(ChArr.Length,arr.Length));
        }
		public void FromStream(BinaryReader reader)
		{
			FromStreamHeader(reader);
			FromStreamTheRest(reader);
		}
		public virtual void FromStreamHeader(BinaryReader reader)
		{
			ItemType = (NewsItemType)reader.ReadByte();
			ExtensionItem = reader.ReadInt32();
		}
		public virtual void FromStreamTheRest(BinaryReader reader)
		{
			FromStreamSkipTheRest(reader);
		}
		public void FromStreamSkipTheRest(BinaryReader reader)
		{
			// Skips the rest of a record whose 5-byte header has already been read. With Size at
			// 600, that is 595 bytes.
			reader.ReadBytes(Size-5);
		}
        public virtual void ToStream(BinaryWriter writer)
        {
        }
        protected char[] trimchars = {' ','\0'};

		public NewsItemType ItemType = NewsItemType.SymbolIndex;
		public int ExtensionItem = -1;

		// size of a normal NewsItem on the stream - may change with newversions
		public static int Size = 600;
        public static int URLMainSize = 332;
        public static int URLExtraSize = 595;
        public static int SymbolIndexExtraSize = 297;
	}
} // PRIRONOR.StoredData namespace
