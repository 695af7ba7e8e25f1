/*
 * Defines the envelope that appenders and profiler instances exchange, and turns it into Protocol
 * Buffers bytes and back by hand. A Builder holds every field. Build gives the wrapper its own
 * copy, and the wrapper reads only through that copy. ToByteArray writes fields 1 to 20 with
 * ProtoWriter, nesting parameters and stack frames as length-delimited sub-messages. ParseFrom
 * walks those fields back with ProtoReader into a fresh Builder. Parameter is the nested record
 * for statement parameters, and Types holds the message kinds sent as field 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.ProtocolBuffers;
using SolsaVels.Profiler.Appender.StackTraces;

namespace SolsaVels.Profiler.Appender.Messages
{
	/// <summary>
	/// The envelope of every message between a profiled application (or a profiler instance) and
	/// the profiler's back end. Which fields are filled depends on Type. On the wire it is a
	/// Protocol Buffers message; streams carry it as field 1, length-delimited.
	/// </summary>
	public class MessageWrapper : IMessage
	{
		/// <summary>
		/// The fields live in a private Builder that only Build and ToBuilder create, each by
		/// copying, so later changes to a caller's builder do not reach a built message.
		/// </summary>
		private readonly Builder data;

		private MessageWrapper(Builder data)
		{
			this.data = data;
		}

		public string MessageId { get { return data.MessageId; } }
		public Types.MessageType Type { get { return data.Type; } }
		/// <summary>The appender's key of the session (any text; a Guid keeps its value in the profiler).</summary>
		public string SessionId { get { return data.SessionId; } }
		public string ApplicationId { get { return data.ApplicationId; } }
		/// <summary>Session name, application name or entity name, by Type.</summary>
		public string Name { get { return data.Name; } }
		public string Url { get { return data.Url; } }
		/// <summary>When it happened in the profiled application; default when not sent.</summary>
		public DateTime Timestamp { get { return data.Timestamp; } }
		public string Sql { get { return data.Sql; } }
		public IList<Parameter> Parameters { get { return data.Parameters; } }
		public int? DurationInDatabase { get { return data.DurationInDatabase; } }
		public int? DurationTotal { get { return data.DurationTotal; } }
		public IList<int> CountOfRows { get { return data.CountOfRows; } }
		public bool IsCached { get { return data.IsCached; } }
		public bool IsDDL { get { return data.IsDDL; } }
		public bool IsTransaction { get { return data.IsTransaction; } }
		public bool IsSelect { get { return data.IsSelect; } }
		public string IsolationLevel { get { return data.IsolationLevel; } }
		public StackTraceInfo StackTrace { get { return data.StackTrace; } }
		public string ContextFile { get { return data.ContextFile; } }
		public string EntityId { get { return data.EntityId; } }

		/// <summary>A builder holding a copy of this message's fields.</summary>
		public Builder ToBuilder()
		{
			// Copy gives the new builder new lists, but the Parameter objects and the
			// StackTraceInfo are the same instances this message holds.
			return data.Copy();
		}

		public byte[] ToByteArray()
		{
			// Null strings, false booleans, null durations and a default Timestamp are not written
			// at all, so ParseFrom leaves those builder fields at their defaults; an empty string
			// is still written and parses back as empty, not null.
			var writer = new ProtoWriter();
			writer.String(1, MessageId);
			writer.Varint(2, (int)Type);
			writer.String(3, SessionId);
			writer.String(4, ApplicationId);
			writer.String(5, Name);
			writer.String(6, Url);
			// Ticks go out as a varint; ParseFrom rebuilds the value with new DateTime(ticks), so
			// the DateTimeKind is not carried.
			if (Timestamp != default(DateTime))
				writer.Varint(7, Timestamp.Ticks);
			writer.String(8, Sql);
			// Each non-null parameter becomes its own field 9 entry, a nested message of Name,
			// Value and Type; null entries are dropped, so the parsed list can be shorter than
			// this one.
			foreach (var parameter in Parameters.Where(x => x != null))
			{
				var p = new ProtoWriter();
				p.String(1, parameter.Name);
				p.String(2, parameter.Value);
				p.String(3, parameter.Type);
				writer.Bytes(9, p.ToArray());
			}
			if (DurationInDatabase != null)
				writer.Varint(10, DurationInDatabase.Value);
			if (DurationTotal != null)
				writer.Varint(11, DurationTotal.Value);
			// Row counts are written unpacked, one varint per element under field 12, and
			// ParseFrom appends them back in the same order.
			foreach (var rows in CountOfRows)
				writer.Varint(12, rows);
			writer.Bool(13, IsCached);
			writer.Bool(14, IsDDL);
			writer.Bool(15, IsTransaction);
			writer.Bool(16, IsSelect);
			writer.String(17, IsolationLevel);
			if (StackTrace != null)
			{
				var s = new ProtoWriter();
				// A null Frames array still produces an empty field 18, which ParseStackTrace
				// turns into a StackTraceInfo with an empty array rather than null Frames; Line
				// and Column are written even when zero.
				foreach (var frame in StackTrace.Frames ?? new StackTraceFrame[0])
				{
					var f = new ProtoWriter();
					f.String(1, frame.Type);
					f.String(2, frame.Namespace);
					f.String(3, frame.Method);
					f.String(4, frame.Filename);
					f.Varint(5, frame.Line);
					f.Varint(6, frame.Column);
					s.Bytes(1, f.ToArray());
				}
				writer.Bytes(18, s.ToArray());
			}
			writer.String(19, ContextFile);
			writer.String(20, EntityId);
			return writer.ToArray();
		}

		/// <summary>
		/// Unknown field numbers are ignored, a scalar field that appears twice keeps its last
		/// value, and fields 9 and 12 accumulate; malformed bytes surface as InvalidDataException
		/// from ProtoReader.
		/// </summary>
		public static MessageWrapper ParseFrom(byte[] bytes)
		{
			var builder = new Builder();
			var reader = new ProtoReader(bytes);
			while (reader.Next())
			{
				switch (reader.Field)
				{
					case 1: builder.MessageId = reader.Text; break;
					case 2: builder.Type = (Types.MessageType)reader.Value; break;
					case 3: builder.SessionId = reader.Text; break;
					case 4: builder.ApplicationId = reader.Text; break;
					case 5: builder.Name = reader.Text; break;
					case 6: builder.Url = reader.Text; break;
					case 7: builder.Timestamp = new DateTime(reader.Value); break;
					case 8: builder.Sql = reader.Text; break;
					case 9: builder.Parameters.Add(ParseParameter(reader.Data)); break;
					case 10: builder.DurationInDatabase = (int)reader.Value; break;
					case 11: builder.DurationTotal = (int)reader.Value; break;
					case 12: builder.CountOfRows.Add((int)reader.Value); break;
					// Any nonzero varint counts as true, matching ProtoWriter.Bool, which writes 1
					// and omits false.
					case 13: builder.IsCached = reader.Value != 0; break;
					case 14: builder.IsDDL = reader.Value != 0; break;
					case 15: builder.IsTransaction = reader.Value != 0; break;
					case 16: builder.IsSelect = reader.Value != 0; break;
					case 17: builder.IsolationLevel = reader.Text; break;
					case 18: builder.StackTrace = ParseStackTrace(reader.Data); break;
					case 19: builder.ContextFile = reader.Text; break;
					case 20: builder.EntityId = reader.Text; break;
				}
			}
			return builder.Build();
		}

		private static Parameter ParseParameter(byte[] bytes)
		{
			var parameter = new Parameter();
			var reader = new ProtoReader(bytes);
			while (reader.Next())
			{
				switch (reader.Field)
				{
					case 1: parameter.Name = reader.Text; break;
					case 2: parameter.Value = reader.Text; break;
					case 3: parameter.Type = reader.Text; break;
				}
			}
			return parameter;
		}

		private static StackTraceInfo ParseStackTrace(byte[] bytes)
		{
			var frames = new List<StackTraceFrame>();
			var reader = new ProtoReader(bytes);
			while (reader.Next())
			{
				// Only field 1 entries are frames; anything else in the stack trace message is
				// passed over.
				if (reader.Field != 1)
					continue;
				var frame = new StackTraceFrame();
				var f = new ProtoReader(reader.Data);
				while (f.Next())
				{
					switch (f.Field)
					{
						case 1: frame.Type = f.Text; break;
						case 2: frame.Namespace = f.Text; break;
						case 3: frame.Method = f.Text; break;
						case 4: frame.Filename = f.Text; break;
						case 5: frame.Line = (int)f.Value; break;
						case 6: frame.Column = (int)f.Value; break;
					}
				}
				frames.Add(frame);
			}
			return new StackTraceInfo { Frames = frames.ToArray() };
		}

		/// <summary>
		/// Mutable holder of every field; Parameters and CountOfRows start as empty lists so
		/// ToByteArray can enumerate them.
		/// </summary>
		public class Builder
		{
			public Builder()
			{
				Parameters = new List<Parameter>();
				CountOfRows = new List<int>();
			}

			public string MessageId { get; set; }
			public Types.MessageType Type { get; set; }
			public string SessionId { get; set; }
			public string ApplicationId { get; set; }
			public string Name { get; set; }
			public string Url { get; set; }
			public DateTime Timestamp { get; set; }
			public string Sql { get; set; }
			public List<Parameter> Parameters { get; set; }
			public int? DurationInDatabase { get; set; }
			public int? DurationTotal { get; set; }
			public List<int> CountOfRows { get; set; }
			public bool IsCached { get; set; }
			public bool IsDDL { get; set; }
			public bool IsTransaction { get; set; }
			public bool IsSelect { get; set; }
			public string IsolationLevel { get; set; }
			public StackTraceInfo StackTrace { get; set; }
			public string ContextFile { get; set; }
			public string EntityId { get; set; }

			/// <summary>
			/// Build copies, so one builder can produce several messages with separate lists.
			/// </summary>
			public MessageWrapper Build()
			{
				return new MessageWrapper(Copy());
			}

			internal Builder Copy()
			{
				// MemberwiseClone copies every property value; then the two lists are replaced by
				// new lists with the same items, and a null list becomes empty so that ToByteArray
				// can still enumerate it.
				var copy = (Builder)MemberwiseClone();
				copy.Parameters = new List<Parameter>(Parameters ?? new List<Parameter>());
				copy.CountOfRows = new List<int>(CountOfRows ?? new List<int>());
				return copy;
			}
		}

		public static class Types
		{
			public enum MessageType
			{
				ShutdownRequest = 1,
				SessionOpened = 2,
				SessionClosed = 3,
				Statement = 4,
				EntityLoaded = 5,
				ApplicationAttached = 6,
				ApplicationDetached = 7,
				/// <summary>Sent by a second profiler instance to the one owning the port; carries ContextFile.</summary>
				BringApplicationToFront = 8,
			}
		}
	}

	/// <summary>A parameter of a statement; Value is written as a SQL literal (42, 'abc', NULL).</summary>
	public class Parameter
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public string Type { get; set; }
	}
}
