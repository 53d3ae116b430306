/*
 * Holds the bounds and a changeable position for a Progress event, declares that event's handler
 * signature, and gives static helpers for the application folder and its error log path.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Export2SQL
{
	#region event + delegate

	//-----------------------------------------------------------------
	//
	// Définition d'un nouvel événement : Progress
	//
	//-----------------------------------------------------------------

	public class ProgressEventArgs : EventArgs
	{
		private int _max = 0;
		private int _min = 0;
		private int _pos = 0;

		public ProgressEventArgs(int min, int max)
		{
			_max = max;
			_min = min;
			_pos = pos;
		}

		/// <summary>
		/// Neither increase nor decrease checks min or max, so pos can move past either bound.
		/// </summary>
		public void increase()
		{
			_pos++;
		}

		public void decrease()
		{
			_pos--;
		}

		public int max
		{
			get
			{
				return _max;
			}
		}

		public int min
		{
			get
			{
				return _min;
			}
		}

		public int pos
		{
			get
			{
				return _pos;
			}
		}
	}

	public delegate void ProgressEventHandler(object source, ProgressEventArgs e);
	#endregion

	public class Tools
	{
		public static string GetAppPath()
		{
			return System.AppDomain.CurrentDomain.BaseDirectory;
		}

		public static string GetLogFile()
		{
			// The log path is the base directory joined to Err.log by plain string concatenation.
			return GetAppPath() + "Err.log";
		}
	}
}
