/*
 * Holds a string in a fixed 594-byte UTF-16 buffer, trimmed of trimchars when read, using the same
 * type-byte and ExtensionItem prefix as the URL record.
 */
using System;
using System.IO;
using System.Text;

namespace PRIRONOR.StoredData
{
	public class SymbolIndexItem : NewsFileItem
	{
		private byte[] _str = new byte[594];

		public SymbolIndexItem()
		{
			ItemType = NewsItemType.SymbolIndex;
		}

		public string Str
		{
			get => Encoding.Unicode.GetString(_str).Trim(trimchars);
			set => NewsFileItem.StringToUnicodeBytes(value, ref _str);
		}

		public override void ToStream(BinaryWriter writer)
		{
			writer.Write((byte)ItemType);
			writer.Write(ExtensionItem);
			writer.Write(_str);
			// The zero byte pads the payload to 595 bytes, and FromStreamTheRest discards it with
			// ReadByte.
			byte zero = 0;
			writer.Write(zero);
		}

		public override void FromStreamTheRest(BinaryReader reader)
		{
			reader.Read(_str, 0, _str.Length); //594
			reader.ReadByte();
		}
	}
}
