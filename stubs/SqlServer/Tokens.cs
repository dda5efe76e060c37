// Stand-in for Microsoft SQL Server: writing TDS tokens and reading sp_executesql parameters.
using System;
using System.IO;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
	sealed class TokenWriter
	{
		readonly MemoryStream mBuffer = new MemoryStream();

		public TokenWriter Bytes(params byte[] bytes)
		{
			mBuffer.Write(bytes, 0, bytes.Length);
			return this;
		}

		public TokenWriter UInt16(ushort value)
		{
			return Bytes((byte)value, (byte)(value >> 8));
		}

		public TokenWriter BVarchar(string text)
		{
			return Bytes((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text));
		}

		public TokenWriter UsVarchar(string text)
		{
			return UInt16((ushort)text.Length).Bytes(Encoding.Unicode.GetBytes(text));
		}

		public byte[] ToArray()
		{
			return mBuffer.ToArray();
		}

		/// <summary>
		/// COLMETADATA and a ROW for each row of the current result: integers as INTN, booleans as BITN,
		/// other numbers as FLTN, everything else as NVARCHAR(MAX) text. Returns the row count.
		/// </summary>
		public long Rows(NpgsqlDataReader reader)
		{
			char[] kinds = new char[reader.FieldCount];
			Bytes(0x81).UInt16((ushort)reader.FieldCount);
			for (int i = 0; i < reader.FieldCount; i++)
			{
				Type type = reader.GetFieldType(i);
				// Every column goes out as nullable with user type 0, whatever PostgreSQL reports
				// about it.
				Bytes(0, 0, 0, 0, 0x01, 0x00);
				if (type == typeof(int) || type == typeof(long) || type == typeof(short))
				{
					kinds[i] = 'i';
					Bytes(0x26, (byte)(type == typeof(int) ? 4 : type == typeof(long) ? 8 : 2));
				}
				else if (type == typeof(bool))
				{
					kinds[i] = 'b';
					Bytes(0x68, 1);
				}
				else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
				{
					kinds[i] = 'f';
					Bytes(0x6D, 8);
				}
				else
				{
					kinds[i] = 's';
					Bytes(0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34);
				}
				BVarchar(reader.GetName(i));
			}

			long rows = 0;
			for (; reader.Read(); rows++)
			{
				Bytes(0xD1);
				for (int i = 0; i < reader.FieldCount; i++)
				{
					object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
					if (kinds[i] == 's')
						Text(value);
					else if (value == null)
						Bytes(0);
					else if (kinds[i] == 'i')
					{
						int size = reader.GetFieldType(i) == typeof(int) ? 4 : reader.GetFieldType(i) == typeof(long) ? 8 : 2;
						byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(value));
						Bytes((byte)size);
						mBuffer.Write(bytes, 0, size);
					}
					else if (kinds[i] == 'b')
						Bytes(1, (byte)((bool)value ? 1 : 0));
					else
						Bytes(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
				}
			}
			return rows;
		}

		void Text(object value)
		{
			if (value == null)
			{
				Bytes(0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);
				return;
			}
			// Dates go out as NVARCHAR text in this form, not as a SQL Server date type.
			string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(value);
			byte[] bytes = Encoding.Unicode.GetBytes(text);
			Bytes(BitConverter.GetBytes((long)bytes.Length));
			if (bytes.Length > 0)
				Bytes(BitConverter.GetBytes(bytes.Length)).Bytes(bytes);
			Bytes(0, 0, 0, 0);
		}
	}

	/// <summary>
	/// Reads an RPC request: NVARCHAR (also as PLP), NTEXT, INTN and BITN parameters.
	/// </summary>
	sealed class RpcReader
	{
		readonly byte[] mMessage;
		int mPosition;

		public RpcReader(byte[] message, int position)
		{
			mMessage = message;
			mPosition = position;
		}

		public bool AtEnd
		{
			get { return mPosition >= mMessage.Length; }
		}

		public ushort UInt16()
		{
			mPosition += 2;
			return BitConverter.ToUInt16(mMessage, mPosition - 2);
		}

		public object Parameter(out string name)
		{
			int nameLength = mMessage[mPosition++] * 2;
			name = Encoding.Unicode.GetString(mMessage, mPosition, nameLength);
			mPosition += nameLength + 1;
			byte type = mMessage[mPosition++];
			switch (type)
			{
				case 0xE7:
					ushort maxLength = UInt16();
					mPosition += 5;
					if (maxLength == 0xFFFF)
						return PartiallyLengthPrefixed();
					ushort length = UInt16();
					return length == 0xFFFF ? null : Unicode(length);
				case 0x63:
					mPosition += 4 + 5;
					int textLength = Int32();
					return textLength < 0 ? null : Unicode(textLength);
				case 0x26:
				case 0x68:
					mPosition++;
					int size = mMessage[mPosition++];
					long value = 0;
					for (int i = 0; i < size; i++)
						value |= (long)mMessage[mPosition++] << (8 * i);
					if (size == 0)
						return null;
					if (type == 0x68)
						return value != 0;
					return size == 8 ? value : size == 4 ? (object)(int)value : (short)value;
				// Any other parameter type throws, though SQL Server accepts many more.
				default:
					throw new NotSupportedException("Parameter type 0x" + type.ToString("X2"));
			}
		}

		string PartiallyLengthPrefixed()
		{
			long total = BitConverter.ToInt64(mMessage, mPosition);
			mPosition += 8;
			if (total == -1)
				return null;
			StringBuilder text = new StringBuilder();
			for (int chunk = Int32(); chunk > 0; chunk = Int32())
				text.Append(Unicode(chunk));
			return text.ToString();
		}

		int Int32()
		{
			mPosition += 4;
			return BitConverter.ToInt32(mMessage, mPosition - 4);
		}

		string Unicode(int length)
		{
			mPosition += length;
			return Encoding.Unicode.GetString(mMessage, mPosition - length, length);
		}
	}
}
