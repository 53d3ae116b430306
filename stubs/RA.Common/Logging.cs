// Stand-in for RA.Common, the maker's shared library, which no registry serves.
// It holds only what the program calls: Logging.Log, which appends one line
// (date and time, source, message) to the log file it is given.
using System;
using System.IO;

namespace RA.Common
{
	public class Logging
	{
		public static void Log(string source, string message, string logFile)
		{
			StreamWriter writer = File.AppendText(logFile);
			writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + source + "\t" + message);
			writer.Close();
		}
	}
}
