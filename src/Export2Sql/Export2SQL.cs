using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;

namespace Export2SQL
{
	/// <summary>
	/// Turns the rows of a DataTable into INSERT statements
	/// </summary>
	public class Export2SQL
	{
		public event ProgressEventHandler Progress;

		/// <summary>
		/// One INSERT statement per row into the table's name
		/// </summary>
		/// <param name="table">rows to export, TableName is the target table</param>
		/// <param name="columnsExclude">column names to leave out, each followed by a space</param>
		/// <returns>one line per row</returns>
		public string[] ExportData2Sql(DataTable table, string columnsExclude)
		{
			try
			{
				ArrayList excluded = new ArrayList(columnsExclude.Split(' '));
				ArrayList columns = new ArrayList();
				StringBuilder names = new StringBuilder();
				foreach (DataColumn column in table.Columns)
				{
					if (excluded.Contains(column.ColumnName))
						continue;
					if (columns.Count > 0)
						names.Append(", ");
					names.Append("[" + column.ColumnName + "]");
					columns.Add(column);
				}

				string[] lines = new string[table.Rows.Count];
				ProgressEventArgs progress = new ProgressEventArgs(0, table.Rows.Count);
				for (int i = 0; i < table.Rows.Count; i++)
				{
					StringBuilder values = new StringBuilder();
					foreach (DataColumn column in columns)
					{
						if (values.Length > 0)
							values.Append(", ");
						values.Append(GetSqlValue(table.Rows[i][column]));
					}
					lines[i] = "INSERT INTO " + table.TableName + " (" + names + ") VALUES (" + values + ")";

					progress.increase();
					if (Progress != null)
						Progress(this, progress);
				}
				return lines;
			}
			catch (Exception e)
			{
				RA.Common.Logging.Log("Export2SQL.ExportData2Sql", e.Message + " " + e.StackTrace, Tools.GetLogFile());
				throw e;
			}
		}

		/// <summary>
		/// A value as T-SQL literal
		/// </summary>
		private string GetSqlValue(object value)
		{
			if (value == null || value == DBNull.Value)
				return "NULL";
			if (value is bool)
				return (bool)value ? "1" : "0";
			if (value is DateTime)
				return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
			if (value is byte[])
			{
				StringBuilder hex = new StringBuilder("0x");
				foreach (byte b in (byte[])value)
					hex.Append(b.ToString("X2"));
				return hex.ToString();
			}
			if (value is byte || value is short || value is int || value is long || value is decimal || value is float || value is double)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			return "N'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
		}
	}
}
