/*
 * Holds a URL in a fixed 595-byte UTF-8 buffer. ToStream writes the type byte, ExtensionItem, then
 * the buffer; FromStreamTheRest reads only the buffer, so callers must consume the first two
 * fields beforehand.
 */
using System;
using System.IO;
using System.Text;

namespace PRIRONOR.StoredData
{
	public class NewsItemExtra : NewsFileItem
	{
		private byte[] _URL = new byte[595];

		public NewsItemExtra()
		{
			ItemType = NewsItemType.ExtensionRecord;
		}

		public string URL
		{
			get => Encoding.UTF8.GetString(_URL).Trim(trimchars);
			set => NewsFileItem.StringToUTF8Bytes(value, ref _URL);
		}

		public override void ToStream(BinaryWriter writer)
		{
			writer.Write((byte)ItemType);
			writer.Write(ExtensionItem);
			writer.Write(_URL);
		}

		public override void FromStreamTheRest(BinaryReader reader)
		{
			reader.Read(_URL, 0, _URL.Length); //595
		}
	}
}
