using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace PRIRONOR.Util
{
	// Here is the problem: while initializing a mosaic is going wrong. It worked so far
	// because there were a lot of skipped cubes which were only initialized on ValueChanged.
	// Now we need to do readstream & generate first -> skipped cubes are not initialized.
	// So here is the plan: instead of a bool array, const uint array will be used.
	// Hopefully when they are init to 0 they will be 0 like bool array. after reading the
	// native uint from steam value will be 0x80x00x00x00 for each set bit. There will not
	// be a mismatch since length is serialized and BitArray itself does not contain that.
	public class MTBitArray
	{
		int _length;
		public uint[] _data;
		/// <summary>
		/// Word-index hint for FindFirstZero. Every word below it is all ones, because clearing a
		/// bit lowers it and only FindFirstZero raises it.
		/// </summary>
		int lastZeroFound = 0;
		public MTBitArray(int length)
		{
			var ulen = UnderlyingLength(length);
			_data = new uint[ulen];
			_length = length;
		}
		public MTBitArray(int length, uint[] FromData)
			: this(length)
		{
			// FromData must hold exactly UnderlyingLength(length) words.
			if (_data.Length != FromData.Length)
				throw new ArgumentOutOfRangeException(
					"MTBitArray creation array length mismatch",
					$"length={_length}, datalength={FromData.Length}") { Source = "MTBitArray" };
			Array.Copy(FromData, _data, _data.Length);
		}
		public static int UnderlyingLength(int length)
		{
			// Gives the number of 32-bit words needed: 32 bits need 1 word and 33 need 2. A length
			// of 0 still gets 1 word because integer division truncates toward zero.
			return ((length - 1) / 32) + 1;
		}
		public static int MemorySize(int length)
		{
			var undlength = UnderlyingLength(length);
			// This matches the full ToStream layout. Length 100 gives 4 words * 4 + 4 = 20 bytes.
			return (undlength * sizeof(uint)) + sizeof(int); //capacity + length
		}
		public void Resize(int newlength)
		{
			// Existing bits are kept. Only growing works, because Array.Copy throws when the old
			// array is longer than the new one.
			var ulen = UnderlyingLength(newlength);
			uint[] expanded = new uint[ulen];
			Array.Copy(_data, expanded, _data.Length);
			_data = expanded;
			_length = newlength;
		}

		public bool this[int index]
		{
			get
			{
				if (index < 0 || index > _length - 1)
					throw new ArgumentOutOfRangeException(
						"MTBitArray index out of bounds",
						$"length={_length}, index={index}") { Source = "MTBitArray" };
				// index >> 5 selects the word and index & 31 selects the bit. Index 37 is word 1,
				// bit 5.
				return (_data[index >> 5] & (1 << (index & 31))) != 0;
			}
			set
			{
				if (index < 0 || index > _length - 1)
					throw new ArgumentOutOfRangeException(
						"MTBitArray index out of bounds",
						$"length={_length}, index={index}") { Source = "MTBitArray" };
				if (value)
					_data[index >> 5] |= (uint)(1 << (index & 31));
				else
				{
					var ind = index >> 5;
					if (lastZeroFound > ind)
						lastZeroFound = ind;
					_data[ind] &= ~(uint)(1 << (index & 31));
				}
			}
		}
		public int Length { get { return _length; } }
		public void Clear()
		{
			Array.Clear(_data, 0, _data.Length);
			lastZeroFound = 0;
		}

		// as far as I can tell there is no fast way of counting the set bits
		// in BitArray implementation. This is in the public domain and purportedly
		// the fastest known method. 
		// http://stackoverflow.com/questions/3974836/what-is-the-best-way-in-c-sharp-to-count-the-number-of-toggled-bits-in-a-32-bit-i/3974876#3974876
		public uint CountFilled()
		{
			uint count = 0;
			for (int n = 0; n < _data.Length; n++)
			{
				uint _local = _data[n];
				// Bits are summed in pairs, then in nibbles, then in bytes. The multiply gathers
				// the byte sums into the top byte, so 0xF0 counts as 4.
				_local -= (_local >> 1) & 0x55555555;
				_local = (_local & 0x33333333) + ((_local >> 2) & 0x33333333);
				count += ((_local + (_local >> 4) & 0xF0F0F0F) * 0x1010101) >> 24;
			}
			return count;
		}

		/// <summary>
		/// The unused bits of the last word also count, so the result can be at or past Length once
		/// every real bit is set. It is -1 only when all words are full.
		/// </summary>
		public int FindFirstZero()
		{
			for (int n = lastZeroFound; n < _data.Length; n++)
				if (_data[n] != 0xffffffff)
				{
					uint local = _data[n];
					uint mask = 0x00000001;
					for (int m = 0; m < 32; m++)
					{
						if ((local & mask) == 0)
						{
							lastZeroFound = n;
							return n * 32 + m;
						}
						mask <<= 1;
					}
				}
			return -1;
		}

		public void ToStream(BinaryWriter writer, int whichindex = -1)
		{
			if (whichindex == -1)
			{
				writer.Write(_length);
				byte[] buffer = new byte[sizeof(uint) * _data.Length];
				// Words are copied in memory byte order after the int length.
				Buffer.BlockCopy(_data, 0, buffer, 0, buffer.Length);
				writer.Write(buffer);
			}
			else // just write single value
			{
				// whichindex is a word index, not a bit index. Only that word is written, with no
				// length prefix.
				writer.Write(_data[whichindex]);
			}
		}
		public void FromStream(BinaryReader reader)
		{
			_length = reader.ReadInt32();
			if (_length < 0)
				throw new ArgumentOutOfRangeException(
					"MTBitArray Length from stream invalid",
					$"length read = {_length}") { Source = "MTBitArray.FromStream" };
			_data = new uint[UnderlyingLength(_length)];
			// At the end of the stream ReadBytes returns fewer bytes. Only those are copied, and
			// the remaining words stay zero.
			byte[] buffer = reader.ReadBytes(sizeof(uint) * _data.Length);
			Buffer.BlockCopy(buffer, 0, _data, 0, buffer.Length);
			lastZeroFound = 0;
		}

	}
}
