/*
 * Writes and reads the part of the Protocol Buffers wire format that MessageWrapper needs.
 * ProtoWriter appends tag-prefixed fields to an in-memory stream. A nested message is built by a
 * separate writer whose bytes go in as one length-delimited field. ProtoReader walks a byte array
 * one field at a time, exposing the field number with either a varint Value or a copied Data
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SolsaVels.Profiler.Appender.Messages
{
	/// <summary>
	/// The few pieces of the Protocol Buffers wire format the messages use: varints (wire type 0)
	/// and length-delimited strings and nested messages (wire type 2).
	/// </summary>
	internal class ProtoWriter
	{
		private readonly MemoryStream output = new MemoryStream();

		/// <summary>
		/// Seven bits go in each byte, lowest first, with the high bit set on every byte but the
		/// last; 300 becomes 0xAC 0x02.
		/// </summary>
		public static void WriteVarint(Stream stream, ulong value)
		{
			while (value >= 0x80)
			{
				stream.WriteByte((byte)(value | 0x80));
				value >>= 7;
			}
			stream.WriteByte((byte)value);
		}

		public void Varint(int field, long value)
		{
			// The tag is field << 3 with wire type 0; a negative value becomes a large ulong and
			// takes ten bytes.
			WriteVarint(output, (ulong)(field << 3));
			WriteVarint(output, (ulong)value);
		}

		public void Bool(int field, bool value)
		{
			if (value)
				Varint(field, 1);
		}

		public void Bytes(int field, byte[] value)
		{
			// Wire type 2 writes the tag, the length as a varint, then the bytes; field 9 gives
			// tag byte 0x4A.
			WriteVarint(output, (ulong)((field << 3) | 2));
			WriteVarint(output, (ulong)value.Length);
			output.Write(value, 0, value.Length);
		}

		public void String(int field, string value)
		{
			if (value != null)
				Bytes(field, Encoding.UTF8.GetBytes(value));
		}

		public byte[] ToArray()
		{
			return output.ToArray();
		}
	}

	internal class ProtoReader
	{
		private readonly byte[] buffer;
		private int position;

		public ProtoReader(byte[] buffer)
		{
			this.buffer = buffer;
		}

		public int Field { get; private set; }
		public long Value { get; private set; }
		public byte[] Data { get; private set; }

		/// <summary>
		/// Meaningful only right after a length-delimited field, because Next sets Data to null for
		/// varints.
		/// </summary>
		public string Text
		{
			get { return Encoding.UTF8.GetString(Data); }
		}

		/// <summary>Moves to the next field; unknown wire types of fixed length are skipped.</summary>
		public bool Next()
		{
			// Fixed 64-bit and 32-bit fields are skipped without returning, so callers see only
			// varint and length-delimited fields; groups and unknown wire types throw.
			while (position < buffer.Length)
			{
				var tag = ReadVarint();
				Field = (int)(tag >> 3);
				switch ((int)(tag & 7))
				{
					case 0:
						Value = (long)ReadVarint();
						Data = null;
						return true;
					case 2:
						var length = (int)ReadVarint();
						if (length < 0 || position + length > buffer.Length)
							throw new InvalidDataException("Truncated message");
						Data = new byte[length];
						Array.Copy(buffer, position, Data, 0, length);
						position += length;
						return true;
					case 1:
						position += 8;
						break;
					case 5:
						position += 4;
						break;
					default:
						throw new InvalidDataException("Unsupported wire type " + (tag & 7));
				}
			}
			return false;
		}

		private ulong ReadVarint()
		{
			ulong result = 0;
			for (int shift = 0; ; shift += 7)
			{
				// The shift guard limits a varint to ten bytes, and running off the buffer is
				// reported as truncation.
				if (position >= buffer.Length || shift > 63)
					throw new InvalidDataException("Truncated varint");
				var b = buffer[position++];
				result |= (ulong)(b & 0x7F) << shift;
				if ((b & 0x80) == 0)
					return result;
			}
		}
	}
}
