// Part of the SQL Server stand-in: one client connection speaking TDS 7.4 (MS-TDS),
// answered from SQLite.
using System.Data;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	/// <summary>
	/// Serves one TCP client until it disconnects or a login fails. Run reads each TDS message,
	/// which may span several packets, and dispatches on its type to prelogin, login, SQL batch,
	/// RPC or attention handling. Each handler appends tokens to one shared response buffer, and
	/// Send then splits that buffer into packets of the size the login asked for. Statements run
	/// against the session's current SQLite database from Catalog under a lock on its connection,
	/// and SqlType maps each result column to a SQL Server type and encodes its values.
	/// </summary>
	public class TdsSession
	{
		private const string ServerName = "SqlServer";

		private readonly TcpClient _client;
		private readonly Stream _stream;
		private readonly Catalog _catalog;
		private readonly string _user;
		private readonly string _password;
		private readonly MemoryStream _response = new MemoryStream();
		private readonly BinaryWriter _out;
		private int _packetSize = 4096;
		private string _loginDatabase = "master";
		private string _database = "master";

		public TdsSession(TcpClient client, Catalog catalog, string user, string password)
		{
			_client = client;
			_stream = client.GetStream();
			_catalog = catalog;
			_user = user;
			_password = password;
			_out = new BinaryWriter(_response, Encoding.Unicode);
		}

		public void Run()
		{
			try
			{
				byte type;
				byte status;
				byte[] message;
				while ((message = ReadMessage(out type, out status)) != null)
				{
					// a pooled connection taken back is reset to its login state
					if ((status & 0x18) != 0)
						_database = _loginDatabase;
					bool open = true;
					switch (type)
					{
						case 0x12:
							PreLogin();
							break;
						case 0x10:
							open = Login(message);
							break;
						case 0x01:
							Batch(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)));
							break;
						case 0x03:
							Rpc(message);
							break;
						case 0x06:
							Done(0xFD, 0x20, 0, 0);
							break;
						default:
							Error(8009, "The request type 0x" + type.ToString("X2") + " is not supported.");
							Done(0xFD, 0x02, 0, 0);
							break;
					}
					Send();
					if (!open)
						break;
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				_client.Close();
			}
		}

		private byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			status = 0;
			byte packetStatus;
			do
			{
				if (!ReadFully(header))
					return null;
				if (message.Length == 0)
				{
					type = header[0];
					status = header[1];
				}
				packetStatus = header[1];
				byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
				if (!ReadFully(payload))
					return null;
				message.Write(payload);
			}
			while ((packetStatus & 0x01) == 0);
			return message.ToArray();
		}

		private bool ReadFully(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = _stream.Read(buffer, read, buffer.Length - read);
				if (n == 0)
					return false;
				read += n;
			}
			return true;
		}

		/// <summary>
		/// Sends the response built so far as packets of the negotiated size
		/// </summary>
		private void Send()
		{
			byte[] data = _response.ToArray();
			_response.SetLength(0);
			int offset = 0;
			byte packetId = 1;
			do
			{
				int length = Math.Min(_packetSize - 8, data.Length - offset);
				bool last = offset + length == data.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)(packet.Length >> 8);
				packet[3] = (byte)packet.Length;
				packet[6] = packetId++;
				Array.Copy(data, offset, packet, 8, length);
				_stream.Write(packet, 0, packet.Length);
				offset += length;
			}
			while (offset < data.Length);
		}

		private void PreLogin()
		{
			// options VERSION, ENCRYPTION (not supported), INSTOPT (ok), THREADID (empty), MARS (off)
			byte[][] options = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				_out.Write((byte)i);
				WriteBigEndian((ushort)offset);
				WriteBigEndian((ushort)options[i].Length);
				offset += options[i].Length;
			}
			_out.Write((byte)0xFF);
			foreach (byte[] option in options)
				_out.Write(option);
		}

		private bool Login(byte[] login)
		{
			_packetSize = BitConverter.ToInt32(login, 8);
			string user = LoginString(login, 40);
			byte[] password = new byte[BitConverter.ToUInt16(login, 46) * 2];
			for (int i = 0; i < password.Length; i++)
			{
				int b = login[BitConverter.ToUInt16(login, 44) + i] ^ 0xA5;
				password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
			}
			string database = LoginString(login, 68);
			if (database == "")
				database = "master";

			// Any login that asks for Windows authentication is refused here, whereas SQL Server
			// can accept integrated logins; only the one user name and password given at start get
			// in.
			if ((login[25] & 0x80) != 0)
			{
				Error(18452, "Login failed. The login is from an untrusted domain and cannot be used with Windows authentication.", 14);
				Done(0xFD, 0x02, 0, 0);
				return false;
			}
			if (user != _user || Encoding.Unicode.GetString(password) != _password)
			{
				Error(18456, "Login failed for user '" + user + "'.", 14);
				Done(0xFD, 0x02, 0, 0);
				return false;
			}
			if (_catalog.Find(ref database) == null)
			{
				Error(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11);
				Done(0xFD, 0x02, 0, 0);
				return false;
			}
			_loginDatabase = database;
			_database = database;

			EnvChange(1, database, "master");
			_out.Write((byte)0xE3);
			_out.Write((ushort)(3 + SqlType.Collation.Length));
			_out.Write((byte)7);
			_out.Write((byte)SqlType.Collation.Length);
			_out.Write(SqlType.Collation);
			_out.Write((byte)0);
			EnvChange(4, _packetSize.ToString(), _packetSize.ToString());

			// LOGINACK: TDS 7.4, "Microsoft SQL Server" 11.0.3000
			string program = "Microsoft SQL Server";
			_out.Write((byte)0xAD);
			_out.Write((ushort)(10 + program.Length * 2));
			_out.Write((byte)1);
			_out.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			WriteBVarChar(program);
			_out.Write(new byte[] { 11, 0, 0x0B, 0xB8 });
			Done(0xFD, 0, 0, 0);
			return true;
		}

		private static string LoginString(byte[] login, int at)
		{
			return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
		}

		private static int HeadersLength(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		private void Batch(string sql)
		{
			// A batch switches the database only when it is nothing but one USE statement; SQL
			// Server also accepts USE inside a longer batch, which here is handed to SQLite
			// unchanged.
			Match use = Regex.Match(sql, @"^\s*use\s+(\[(?<db>[^\]]*)\]|(?<db>\S+?))\s*;?\s*$", RegexOptions.IgnoreCase);
			if (use.Success)
			{
				string database = use.Groups["db"].Value;
				if (_catalog.Find(ref database) == null)
				{
					Error(911, "Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
					Done(0xFD, 0x02, 0, 0);
					return;
				}
				EnvChange(1, database, _database);
				_database = database;
				Info(5701, "Changed database context to '" + database + "'.");
				Done(0xFD, 0, 0, 0);
				return;
			}
			Done(0xFD, Execute(sql, new Dictionary<string, object>(), 0xFD), 0, 0);
		}

		/// <summary>
		/// RPC: sp_executesql with its statement, its declaration and the parameters' values
		/// </summary>
		private void Rpc(byte[] message)
		{
			int at = HeadersLength(message);
			ushort nameLength = BitConverter.ToUInt16(message, at);
			at += 2;
			string procedure = "sp_executesql";
			if (nameLength == 0xFFFF)
			{
				if (BitConverter.ToUInt16(message, at) != 10)
					procedure = "#" + BitConverter.ToUInt16(message, at);
				at += 2;
			}
			else
			{
				procedure = Encoding.Unicode.GetString(message, at, nameLength * 2);
				at += nameLength * 2;
			}
			at += 2;

			// parameters: name, status, nvarchar(n) type and value
			string failure = null;
			List<object> values = new List<object>();
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			while (at < message.Length)
			{
				string name = Encoding.Unicode.GetString(message, at + 1, message[at] * 2);
				at += 1 + message[at] * 2 + 1;
				if (message[at] != 0xE7 || BitConverter.ToUInt16(message, at + 1) == 0xFFFF)
				{
					failure = "The parameter type 0x" + message[at].ToString("X2") + " of " + name + " is not supported.";
					break;
				}
				at += 8;
				ushort length = BitConverter.ToUInt16(message, at);
				at += 2;
				object value = DBNull.Value;
				if (length != 0xFFFF)
				{
					value = Encoding.Unicode.GetString(message, at, length);
					at += length;
				}
				values.Add(value);
				if (values.Count > 2)
					parameters[name] = value;
			}

			// Only sp_executesql is served, and only with nvarchar parameters, whereas SQL Server
			// runs any existing stored procedure and accepts every parameter type.
			if (failure == null && (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count < 1))
				failure = "Could not find stored procedure '" + procedure + "'.";
			byte status = 0x02;
			if (failure != null)
				Error(2812, failure);
			else
				status = Execute((string)values[0], parameters, 0xFF);
			// RETURNSTATUS, DONEPROC
			_out.Write((byte)0x79);
			_out.Write(status == 0 ? 0 : 1);
			Done(0xFE, status, 0xE0, 0);
		}

		/// <summary>
		/// Runs the SQL in the current database and writes its results; returns the status of the final DONE
		/// </summary>
		private byte Execute(string sql, Dictionary<string, object> parameters, byte doneToken)
		{
			// The SQL runs in SQLite's dialect, so T-SQL that SQLite lacks fails here even though
			// SQL Server would run it; the only rewrite is a leading SELECT TOP.
			string database = _database;
			SqliteConnection connection = _catalog.Find(ref database);
			// T-SQL's SELECT TOP n is SQLite's LIMIT n
			Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (top.Success)
				sql = "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value;
			try
			{
				lock (connection)
				{
					SqliteCommand command = connection.CreateCommand();
					command.CommandText = sql;
					foreach (KeyValuePair<string, object> parameter in parameters)
						command.Parameters.AddWithValue(parameter.Key, parameter.Value);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						do
						{
							if (reader.FieldCount > 0)
								WriteResult(connection, reader, doneToken);
						}
						while (reader.NextResult());
					}
				}
				return 0;
			}
			catch (Exception e) when (e is SqliteException || e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				Error(e is SqliteException ? ((SqliteException)e).SqliteErrorCode : 8114, e.Message);
				return 0x02;
			}
		}

		private void WriteResult(SqliteConnection connection, SqliteDataReader reader, byte doneToken)
		{
			List<object[]> rows = new List<object[]>();
			string[] declared = new string[reader.FieldCount];
			DataTable schema = null;
			for (int i = 0; i < declared.Length; i++)
			{
				declared[i] = reader.GetDataTypeName(i);
				// the reader drops a decimal's (precision, scale): the table's column has it
				if (Regex.IsMatch(declared[i], "DEC|NUMERIC", RegexOptions.IgnoreCase) && (schema ??= reader.GetSchemaTable()).Rows[i]["BaseTableName"] is string table)
				{
					SqliteCommand column = new SqliteCommand("SELECT type FROM pragma_table_info(@table) WHERE name = @column", connection);
					column.Parameters.AddWithValue("@table", table);
					column.Parameters.AddWithValue("@column", schema.Rows[i]["BaseColumnName"]);
					declared[i] = (string)column.ExecuteScalar();
				}
			}
			while (reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				reader.GetValues(row);
				rows.Add(row);
			}

			MemoryStream tokens = new MemoryStream();
			BinaryWriter output = new BinaryWriter(tokens, Encoding.Unicode);
			output.Write((byte)0x81);
			output.Write((ushort)declared.Length);
			SqlType[] types = new SqlType[declared.Length];
			for (int i = 0; i < types.Length; i++)
			{
				object sample = rows.Select(r => r[i]).FirstOrDefault(v => v != DBNull.Value);
				types[i] = SqlType.Of(declared[i], sample);
				output.Write(0);
				output.Write((ushort)0x0001);
				types[i].WriteTypeInfo(output);
				output.Write((byte)reader.GetName(i).Length);
				output.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
			}
			foreach (object[] row in rows)
			{
				output.Write((byte)0xD1);
				for (int i = 0; i < types.Length; i++)
					types[i].WriteValue(output, row[i]);
			}
			// only a complete result is sent: a value that does not convert is an error instead
			_out.Write(tokens.ToArray());
			Done(doneToken, 0x11, 0xC1, rows.Count);
		}

		private void EnvChange(byte type, string newValue, string oldValue)
		{
			_out.Write((byte)0xE3);
			_out.Write((ushort)(3 + (newValue.Length + oldValue.Length) * 2));
			_out.Write(type);
			WriteBVarChar(newValue);
			WriteBVarChar(oldValue);
		}

		private void Error(int number, string message, byte severity = 16)
		{
			Message(0xAA, number, message, severity);
		}

		private void Info(int number, string message)
		{
			Message(0xAB, number, message, 0);
		}

		private void Message(byte token, int number, string message, byte severity)
		{
			_out.Write(token);
			_out.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + ServerName.Length * 2 + 1 + 4));
			_out.Write(number);
			_out.Write((byte)1);
			_out.Write(severity);
			_out.Write((ushort)message.Length);
			_out.Write(Encoding.Unicode.GetBytes(message));
			WriteBVarChar(ServerName);
			_out.Write((byte)0);
			_out.Write(1);
		}

		private void Done(byte token, int status, int command, long rows)
		{
			_out.Write(token);
			_out.Write((ushort)status);
			_out.Write((ushort)command);
			_out.Write(rows);
		}

		private void WriteBVarChar(string text)
		{
			_out.Write((byte)text.Length);
			_out.Write(Encoding.Unicode.GetBytes(text));
		}

		private void WriteBigEndian(ushort value)
		{
			_out.Write((byte)(value >> 8));
			_out.Write((byte)value);
		}
	}

	/// <summary>
	/// A result column's SQL Server type: from the SQLite column's declared type, else from its values
	/// </summary>
	public class SqlType
	{
		// Latin1_General_CI_AS
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private readonly string _kind;
		private readonly byte _precision;
		private readonly byte _scale;

		private SqlType(string kind, byte precision = 0, byte scale = 0)
		{
			_kind = kind;
			_precision = precision;
			_scale = scale;
		}

		public static SqlType Of(string declared, object sample)
		{
			string type = (declared ?? "").ToUpperInvariant();
			if (type.Contains("BIGINT"))
				return new SqlType("bigint");
			if (type.Contains("INT"))
				return new SqlType("int");
			if (type.Contains("BIT") || type.Contains("BOOL"))
				return new SqlType("bit");
			if (type.Contains("DATE") || type.Contains("TIME"))
				return new SqlType("datetime");
			if (type.Contains("DEC") || type.Contains("NUMERIC"))
			{
				Match size = Regex.Match(type, @"\(\s*(\d+)\s*(,\s*(\d+)\s*)?\)");
				return new SqlType("decimal", size.Success ? byte.Parse(size.Groups[1].Value) : (byte)18, size.Groups[3].Success ? byte.Parse(size.Groups[3].Value) : (byte)0);
			}
			if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB"))
				return new SqlType("float");
			if (type.Contains("CHAR") || type.Contains("TEXT") || type.Contains("CLOB"))
				return new SqlType("nvarchar");
			if (type.Contains("BLOB") || type.Contains("BINARY"))
				return new SqlType("varbinary");
			if (sample is long)
				return new SqlType("bigint");
			if (sample is double)
				return new SqlType("float");
			if (sample is byte[])
				return new SqlType("varbinary");
			return new SqlType("nvarchar");
		}

		public void WriteTypeInfo(BinaryWriter output)
		{
			switch (_kind)
			{
				case "int":
					output.Write(new byte[] { 0x26, 4 });
					break;
				case "bigint":
					output.Write(new byte[] { 0x26, 8 });
					break;
				case "float":
					output.Write(new byte[] { 0x6D, 8 });
					break;
				case "bit":
					output.Write(new byte[] { 0x68, 1 });
					break;
				case "datetime":
					output.Write(new byte[] { 0x6F, 8 });
					break;
				case "decimal":
					output.Write(new byte[] { 0x6A, 17, _precision, _scale });
					break;
				// Every text column is reported as nvarchar(max), whatever its declared length or
				// character kind, whereas SQL Server reports the column's own type and size, such
				// as nvarchar(50).
				case "nvarchar":
					// nvarchar(max)
					output.Write(new byte[] { 0xE7, 0xFF, 0xFF });
					output.Write(Collation);
					break;
				default:
					// varbinary(max)
					output.Write(new byte[] { 0xA5, 0xFF, 0xFF });
					break;
			}
		}

		public void WriteValue(BinaryWriter output, object value)
		{
			if (value == DBNull.Value)
			{
				if (_kind == "nvarchar" || _kind == "varbinary")
					output.Write(ulong.MaxValue);
				else
					output.Write((byte)0);
				return;
			}
			CultureInfo invariant = CultureInfo.InvariantCulture;
			switch (_kind)
			{
				case "int":
					output.Write((byte)4);
					output.Write(Convert.ToInt32(value, invariant));
					break;
				case "bigint":
					output.Write((byte)8);
					output.Write(Convert.ToInt64(value, invariant));
					break;
				case "float":
					output.Write((byte)8);
					output.Write(Convert.ToDouble(value, invariant));
					break;
				case "bit":
					bool bit = value is string ? bool.Parse((string)value) : Convert.ToInt64(value, invariant) != 0;
					output.Write((byte)1);
					output.Write((byte)(bit ? 1 : 0));
					break;
				case "datetime":
					// days since 1900-01-01 and three-hundredths of a second since midnight
					DateTime time = DateTime.Parse(Convert.ToString(value, invariant), invariant);
					output.Write((byte)8);
					output.Write((time.Date - new DateTime(1900, 1, 1)).Days);
					output.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
					break;
				case "decimal":
					decimal number = Math.Round(Convert.ToDecimal(value, invariant), _scale);
					for (int i = 0; i < _scale; i++)
						number *= 10;
					int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(number)));
					output.Write((byte)17);
					output.Write((byte)(number < 0 ? 0 : 1));
					output.Write(bits[0]);
					output.Write(bits[1]);
					output.Write(bits[2]);
					output.Write(0);
					break;
				default:
					// PLP: total length, one chunk, terminator
					byte[] data = _kind == "nvarchar" ? Encoding.Unicode.GetBytes(Convert.ToString(value, invariant)) : (byte[])value;
					output.Write((ulong)data.Length);
					if (data.Length > 0)
					{
						output.Write(data.Length);
						output.Write(data);
					}
					output.Write(0);
					break;
			}
		}
	}
}
