/*
 * Calls ExportData2Sql directly on in-memory DataTables, with no server involved. The tests check
 * three things: how each value type becomes a literal under a comma-decimal culture, that excluded
 * columns must match whole names, and that each row gives one line while progress counts up to the
 * row count.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Export2SQL.Tests
{
	public class ExportData2SqlTests
	{
		[Fact]
		public void EachKindOfValueIsAnSqlLiteral()
		{
			DataTable table = new DataTable("Items");
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Note", typeof(string));
			table.Columns.Add("Count", typeof(int));
			table.Columns.Add("Price", typeof(decimal));
			table.Columns.Add("Weight", typeof(double));
			table.Columns.Add("Added", typeof(DateTime));
			table.Columns.Add("Active", typeof(bool));
			table.Columns.Add("Data", typeof(byte[]));
			// Each cell tests one branch of GetSqlValue. O'Brien doubles its quote to N'O''Brien,
			// DBNull gives NULL, true gives 1, and the bytes 0x0A, 0xFF give 0x0AFF.
			table.Rows.Add("O'Brien", DBNull.Value, 3, 12.50m, 1.5, new DateTime(2006, 9, 23, 14, 5, 6), true, new byte[] { 0x0A, 0xFF });

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes 12.50m as 12,50, so a comma in the output would mean a value was
			// formatted by the current culture and not the invariant one. The finally block
			// restores the culture for later tests on this thread.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				string[] lines = new Export2SQL().ExportData2Sql(table, "");
				Assert.Equal(new string[] { "INSERT INTO Items ([Name], [Note], [Count], [Price], [Weight], [Added], [Active], [Data]) VALUES (N'O''Brien', NULL, 3, 12.50, 1.5, '2006-09-23T14:05:06.000', 1, 0x0AFF)" }, lines);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ExcludedColumnsAreMatchedAsWholeNames()
		{
			DataTable table = new DataTable("T");
			table.Columns.Add("ID", typeof(int));
			table.Columns.Add("IDX", typeof(int));
			table.Columns.Add("Key ID", typeof(int));
			table.Rows.Add(1, 2, 3);

			// "ID " splits into "ID" and an empty name, and ArrayList.Contains compares whole
			// strings. So IDX and "Key ID" stay.
			string[] lines = new Export2SQL().ExportData2Sql(table, "ID ");

			Assert.Equal(new string[] { "INSERT INTO T ([IDX], [Key ID]) VALUES (2, 3)" }, lines);
		}

		[Fact]
		public void OneLinePerRowAndProgressFromZeroToRowCount()
		{
			DataTable table = new DataTable("T");
			table.Columns.Add("N", typeof(int));
			for (int i = 0; i < 3; i++)
				table.Rows.Add(i);
			Export2SQL export = new Export2SQL();
			ArrayList seen = new ArrayList();
			export.Progress += delegate(object source, ProgressEventArgs e) { seen.Add(e.min + "/" + e.pos + "/" + e.max); };

			string[] lines = export.ExportData2Sql(table, "");

			Assert.Equal(new string[] { "INSERT INTO T ([N]) VALUES (0)", "INSERT INTO T ([N]) VALUES (1)", "INSERT INTO T ([N]) VALUES (2)" }, lines);
			// ExportData2Sql raises every event with the same ProgressEventArgs object, so the
			// handler copies the values to a string at each call. The first event already shows
			// position 1.
			Assert.Equal(new object[] { "0/1/3", "0/2/3", "0/3/3" }, seen.ToArray());
		}
	}
}
