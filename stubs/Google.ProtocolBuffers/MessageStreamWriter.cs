// Stand-in for Google.ProtocolBuffers (the protobuf C# port, which no registry serves): the message
// interface and the stream writer the client's shutdown command uses.
using System.IO;

namespace Google.ProtocolBuffers
{
	/// <summary>A message that can write its own Protocol Buffers bytes.</summary>
	public interface IMessage
	{
		byte[] ToByteArray();
	}

	/// <summary>Writes each message as field 1, length-delimited: 0x0A, varint length, message bytes.</summary>
	public class MessageStreamWriter<T> where T : IMessage
	{
		private readonly Stream output;

		public MessageStreamWriter(Stream output)
		{
			this.output = output;
		}

		public void Write(T message)
		{
			byte[] bytes = message.ToByteArray();
			output.WriteByte(0x0A);
			uint length = (uint)bytes.Length;
			while (length >= 0x80)
			{
				output.WriteByte((byte)(length | 0x80));
				length >>= 7;
			}
			output.WriteByte((byte)length);
			output.Write(bytes, 0, bytes.Length);
		}

		public void Flush()
		{
			output.Flush();
		}
	}
}
