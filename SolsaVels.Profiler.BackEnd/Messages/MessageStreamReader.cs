using System.IO;
using SolsaVels.Profiler.Appender.Messages;

namespace SolsaVels.Profiler.BackEnd.Messages
{
	/// <summary>
	/// Reads back what MessageStreamWriter writes: each message as field 1, length-delimited
	/// (0x0A, a varint length, the message bytes). Used for appender connections and saved files.
	/// </summary>
	public class MessageStreamReader
	{
		private readonly Stream input;

		public MessageStreamReader(Stream input)
		{
			this.input = input;
		}

		/// <summary>The next message, or null at the end of the stream.</summary>
		public MessageWrapper Read()
		{
			var tag = input.ReadByte();
			if (tag == -1)
				return null;
			if (tag != 0x0A)
				throw new InvalidDataException("Unexpected tag " + tag + " in message stream");
			var length = 0;
			for (int shift = 0; ; shift += 7)
			{
				var b = input.ReadByte();
				if (b == -1 || shift > 28)
					throw new InvalidDataException("Truncated message length");
				length |= (b & 0x7F) << shift;
				if ((b & 0x80) == 0)
					break;
			}
			var bytes = new byte[length];
			var read = 0;
			while (read < length)
			{
				var count = input.Read(bytes, read, length - read);
				if (count == 0)
					throw new EndOfStreamException("Truncated message");
				read += count;
			}
			return MessageWrapper.ParseFrom(bytes);
		}
	}
}
