using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Export2SQL
{
	/// <summary>
	/// Finds the SQL Servers of the network through the SQL Server Browser service (UDP 1434)
	/// </summary>
	public class SQLLocator
	{
		/// <summary>
		/// Asks every SQL Server Browser for its instances
		/// </summary>
		/// <returns>NAME for a default instance, NAME\INSTANCE otherwise</returns>
		public static string[] GetServers()
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				// SQLLOCATOR_ADDRESS asks one address instead of the whole network
				string address = Environment.GetEnvironmentVariable("SQLLOCATOR_ADDRESS");
				if (address == null || address == "")
					address = "255.255.255.255";
				socket.EnableBroadcast = true;
				socket.SendTo(new byte[] { 0x02 }, new IPEndPoint(IPAddress.Parse(address), 1434));

				ArrayList servers = new ArrayList();
				byte[] buffer = new byte[65535];
				DateTime end = DateTime.Now.AddSeconds(2);
				int wait;
				while ((wait = (int)(end - DateTime.Now).TotalMilliseconds) > 0 && socket.Poll(wait * 1000, SelectMode.SelectRead))
				{
					int length = socket.Receive(buffer);
					if (length < 3 || buffer[0] != 0x05)
						continue;
					string text = Encoding.ASCII.GetString(buffer, 3, length - 3);
					foreach (string server in text.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
					{
						string[] parts = server.Split(';');
						string name = "";
						string instance = "";
						for (int i = 0; i + 1 < parts.Length; i += 2)
						{
							if (parts[i] == "ServerName")
								name = parts[i + 1];
							else if (parts[i] == "InstanceName")
								instance = parts[i + 1];
						}
						if (instance != "" && instance.ToUpper() != "MSSQLSERVER")
							name = name + "\\" + instance;
						if (name != "" && !servers.Contains(name))
							servers.Add(name);
					}
				}
				return (string[])servers.ToArray(typeof(string));
			}
			catch (Exception e)
			{
				RA.Common.Logging.Log("SQLLocator.GetServers", e.Message + " " + e.StackTrace, Tools.GetLogFile());
				throw e;
			}
			finally
			{
				socket.Close();
			}
		}
	}
}
