// Stand-in for Microsoft SQL Server: one TDS connection, run against its own PostgreSQL connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
	sealed class TdsSession
	{
		const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, Prelogin = 0x12;
		const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
		static readonly byte[] msCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		readonly TcpClient mClient;
		readonly NetworkStream mStream;
		NpgsqlConnection mDatabase;

		public TdsSession(TcpClient client)
		{
			mClient = client;
			mStream = client.GetStream();
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] message;
				while ((message = ReadMessage(out type)) != null)
				{
					if (type == Prelogin)
						Send(PreloginReply());
					else if (type == Login7)
					{
						if (!Login(message))
							break;
					}
					else if (type == Batch)
						Send(Execute(Encoding.Unicode.GetString(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)), new List<NpgsqlParameter>()));
					else if (type == Rpc)
						Send(ExecuteRpc(message));
					else if (type == Attention)
						Send(Done(DoneAttention, 0));
					else
						Send(Error(50000, 16, "Unsupported TDS request " + type));
				}
			}
			catch (IOException)
			{
				// the client went away
			}
			finally
			{
				if (mDatabase != null)
					mDatabase.Dispose();
				mClient.Close();
			}
		}

		#region Requests

		/// <summary>
		/// ENCRYPTION is answered as not supported, so no TLS handshake follows, whereas SQL Server
		/// offers at least encryption of the login packet.
		/// </summary>
		byte[] PreloginReply()
		{
			// VERSION at offset 11 (6 bytes), ENCRYPTION at offset 17 (1 byte: not supported), terminator
			return new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 };
		}

		bool Login(byte[] login)
		{
			string user = LoginString(login, 40, false);
			string password = LoginString(login, 44, true);
			string database = LoginString(login, 68, false);
			// PostgreSQL, not this session, checks the TDS user name and password. An empty
			// database falls back to postgres, whereas SQL Server uses the login's default
			// database.
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
			builder.Host = Program.Setting("PGHOST", "127.0.0.1");
			builder.Port = int.Parse(Program.Setting("PGPORT", "5432"));
			builder.Username = user;
			builder.Password = password;
			builder.Database = database.Length > 0 ? database : "postgres";
			builder.Pooling = false;
			try
			{
				mDatabase = new NpgsqlConnection(builder.ToString());
				mDatabase.Open();
			}
			catch (Exception ex) when (ex is NpgsqlException || ex is ArgumentException)
			{
				Console.WriteLine("Login refused for {0}: {1}", user, ex.Message);
				Send(Error(18456, 14, string.Format("Login failed for user '{0}'.", user)));
				return false;
			}

			// Only a collation change, LOGINACK and DONE follow, while SQL Server also reports the
			// database, language and packet size.
			TokenWriter reply = new TokenWriter();
			reply.Bytes(0xE3, 0x08, 0x00, 0x07, 0x05).Bytes(msCollation).Bytes(0x00);
			byte[] program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
			reply.Bytes(0xAD).UInt16((ushort)(10 + program.Length)).Bytes(0x01, 0x74, 0x00, 0x00, 0x04)
				.Bytes((byte)(program.Length / 2)).Bytes(program).Bytes(0x0F, 0x00, 0x07, 0xD0);
			reply.Bytes(Done(0, 0));
			Send(reply.ToArray());
			return true;
		}

		static string LoginString(byte[] login, int at, bool password)
		{
			int offset = BitConverter.ToUInt16(login, at);
			int length = BitConverter.ToUInt16(login, at + 2) * 2;
			byte[] text = new byte[length];
			Array.Copy(login, offset, text, 0, length);
			if (password)
			{
				for (int i = 0; i < text.Length; i++)
				{
					int b = text[i] ^ 0xA5;
					text[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
				}
			}
			return Encoding.Unicode.GetString(text);
		}

		static int AllHeadersLength(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		/// <summary>
		/// sp_executesql by id: the statement, its declarations, then the values by name.
		/// </summary>
		byte[] ExecuteRpc(byte[] message)
		{
			RpcReader reader = new RpcReader(message, AllHeadersLength(message));
			// Only sp_executesql called by procedure id runs here; SQL Server also takes procedure
			// names and other procedures.
			if (reader.UInt16() != 0xFFFF || reader.UInt16() != 10)
				return Error(50000, 16, "Only sp_executesql is supported.");
			reader.UInt16();
			string sql = null;
			List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();
			for (int index = 0; !reader.AtEnd; index++)
			{
				string name;
				object value = reader.Parameter(out name);
				if (index == 0)
					sql = (string)value;
				else if (index > 1)
					parameters.Add(new NpgsqlParameter(name.TrimStart('@'), value ?? DBNull.Value));
			}
			return Execute(sql, parameters);
		}

		/// <summary>
		/// Statements reach PostgreSQL as written, so they must be PostgreSQL SQL rather than
		/// T-SQL, and any failure comes back as error 50000.
		/// </summary>
		byte[] Execute(string sql, List<NpgsqlParameter> parameters)
		{
			TokenWriter reply = new TokenWriter();
			try
			{
				using (NpgsqlCommand command = new NpgsqlCommand(sql, mDatabase))
				{
					command.Parameters.AddRange(parameters.ToArray());
					using (NpgsqlDataReader reader = command.ExecuteReader())
					{
						bool anyRows = false;
						do
						{
							if (reader.FieldCount > 0)
							{
								anyRows = true;
								reply.Bytes(Done(DoneCount | DoneMore, reply.Rows(reader)));
							}
						}
						while (reader.NextResult());
						reader.Close();
						reply.Bytes(anyRows || reader.RecordsAffected < 0 ? Done(0, 0) : Done(DoneCount, reader.RecordsAffected));
					}
				}
			}
			catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException)
			{
				PostgresException postgres = ex as PostgresException;
				Console.WriteLine("Statement failed: {0}", ex.Message);
				reply.Bytes(Error(50000, 16, postgres != null ? postgres.MessageText : ex.Message));
			}
			return reply.ToArray();
		}

		#endregion

		#region Tokens and Packets

		static byte[] Done(ushort status, long rows)
		{
			return new TokenWriter().Bytes(0xFD).UInt16(status).UInt16(0).Bytes(BitConverter.GetBytes(rows)).ToArray();
		}

		static byte[] Error(int number, byte severity, string message)
		{
			TokenWriter error = new TokenWriter();
			error.Bytes(BitConverter.GetBytes(number)).Bytes(0x01, severity).UsVarchar(message).BVarchar(Environment.MachineName).BVarchar("").Bytes(BitConverter.GetBytes(1));
			byte[] body = error.ToArray();
			return new TokenWriter().Bytes(0xAA).UInt16((ushort)body.Length).Bytes(body).Bytes(Done(DoneError, 0)).ToArray();
		}

		byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			while (true)
			{
				if (!ReadFully(header))
					return null;
				type = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(body))
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		bool ReadFully(byte[] buffer)
		{
			for (int read = 0; read < buffer.Length;)
			{
				int count = mStream.Read(buffer, read, buffer.Length - read);
				if (count == 0)
					return false;
				read += count;
			}
			return true;
		}

		void Send(byte[] message)
		{
			// Packets are cut at a fixed 4096 bytes, whatever packet size the client asked for at
			// login.
			const int PacketSize = 4096;
			int offset = 0;
			do
			{
				int length = Math.Min(PacketSize - 8, message.Length - offset);
				bool last = offset + length == message.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = Reply;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)(packet.Length >> 8);
				packet[3] = (byte)packet.Length;
				packet[6] = 1;
				Array.Copy(message, offset, packet, 8, length);
				mStream.Write(packet, 0, packet.Length);
				offset += length;
			}
			while (offset < message.Length);
		}

		#endregion
	}
}
