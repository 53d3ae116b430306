// Stand-in for Microsoft SQL Server, which no registry serves: a small TDS server on TCP port 1433
// that hands the SQL work to SQLite (Microsoft.Data.Sqlite). It answers what Export2SQL sends through
// Mono's System.Data.SqlClient, no more. Each NAME.sql script of the data folder is run at start into
// a database NAME; every database holds the catalog sysdatabases, sysobjects and syscolumns.
// It also answers the SQL Server Browser on UDP port 1434 with its one instance.
// Start: dotnet SqlServer.dll DATAFOLDER --user NAME --password PASS
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	public static class Program
	{
		public const int Port = 1433;

		public static int Main(string[] args)
		{
			string user = null;
			string password = null;
			for (int i = 1; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--user")
					user = args[i + 1];
				else if (args[i] == "--password")
					password = args[i + 1];
			}
			if (user == null || password == null)
			{
				Console.Error.WriteLine("usage: SqlServer DATAFOLDER --user NAME --password PASS");
				return 2;
			}

			Catalog catalog = new Catalog(args[0]);
			new Thread(Browser) { IsBackground = true }.Start();
			TcpListener listener = new TcpListener(IPAddress.IPv6Any, Port);
			listener.Server.DualMode = true;
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on port " + Port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new TdsSession(client, catalog, user, password).Run()) { IsBackground = true }.Start();
			}
		}

		/// <summary>
		/// SQL Server Browser (MC-SQLR) on UDP port 1434: a request 0x02 or 0x03 gets this server's instance
		/// </summary>
		private static void Browser()
		{
			UdpClient udp = new UdpClient(AddressFamily.InterNetworkV6);
			udp.Client.DualMode = true;
			udp.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, 1434));
			byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;MSSQLSERVER;IsClustered;No;Version;11.0.3000.0;tcp;" + Port + ";;");
			byte[] reply = new byte[text.Length + 3];
			reply[0] = 0x05;
			reply[1] = (byte)text.Length;
			reply[2] = (byte)(text.Length >> 8);
			text.CopyTo(reply, 3);
			while (true)
			{
				IPEndPoint client = null;
				byte[] request = udp.Receive(ref client);
				if (request.Length > 0 && (request[0] == 0x02 || request[0] == 0x03))
					udp.Send(reply, reply.Length, client);
			}
		}
	}

	/// <summary>
	/// The databases: one SQLite connection each, shared by all sessions under a lock
	/// </summary>
	public class Catalog
	{
		private readonly Dictionary<string, SqliteConnection> _databases = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);

		public Catalog(string folder)
		{
			_databases["master"] = Open();
			foreach (string file in Directory.GetFiles(folder, "*.sql").OrderBy(f => f))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				if (!_databases.ContainsKey(name))
					_databases[name] = Open();
				Execute(_databases[name], File.ReadAllText(file));
			}
			foreach (SqliteConnection database in _databases.Values)
			{
				Execute(database,
					"CREATE TABLE sysdatabases (name TEXT COLLATE NOCASE);" +
					"CREATE VIEW sysobjects AS SELECT rowid AS id, name COLLATE NOCASE AS name," +
					" (CASE WHEN name IN ('sysdatabases', 'sysobjects', 'syscolumns') THEN 'S' WHEN type = 'table' THEN 'U' ELSE 'V' END) COLLATE NOCASE AS xtype" +
					" FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!';" +
					"CREATE VIEW syscolumns AS SELECT o.id AS id, c.name COLLATE NOCASE AS name," +
					" (CASE WHEN c.pk = 1 AND upper(c.type) = 'INTEGER' AND (SELECT count(*) FROM pragma_table_info(o.name) WHERE pk > 0) = 1 THEN 128 ELSE 0 END)" +
					" + (CASE WHEN c.\"notnull\" THEN 0 ELSE 8 END) AS status" +
					" FROM sysobjects o JOIN pragma_table_info(o.name) c;");
				foreach (string name in _databases.Keys)
				{
					SqliteCommand insert = database.CreateCommand();
					insert.CommandText = "INSERT INTO sysdatabases (name) VALUES (@name)";
					insert.Parameters.AddWithValue("@name", name);
					insert.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// The database of that name, found case-insensitively, with its own spelling; null when there is none
		/// </summary>
		public SqliteConnection Find(ref string name)
		{
			foreach (string key in _databases.Keys)
			{
				if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
				{
					name = key;
					return _databases[key];
				}
			}
			return null;
		}

		private static SqliteConnection Open()
		{
			SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
			connection.Open();
			return connection;
		}

		private static void Execute(SqliteConnection connection, string sql)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.ExecuteNonQuery();
		}
	}
}
