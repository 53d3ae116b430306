/*
 * Drives MainForm through reflection on its private fields and handlers, against the SqlServer
 * program that SqlServerFixture starts on tests/data. The server is queried only on loopback
 * because SQLLOCATOR_ADDRESS points GetServers there. Classes in one collection run one after
 * another, so NoServerTests never runs while the fixture's process is alive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Export2SQL.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServer) on tests/data and stops it after
	/// </summary>
	public class SqlServerFixture : IDisposable
	{
		public const string User = "sa";
		public const string Password = "Exp0rt";
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../"));
		private readonly Process _server;

		public SqlServerFixture()
		{
			// Root sits two directories above the test's base directory, and both the server DLL
			// path and the data folder are built from it.
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Root + "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll\" \"" + Root + "tests/data\" --user " + User + " --password " + Password);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			_server = Process.Start(start);
			// The server prints its first line only after its listener has started, so reading
			// that line makes the constructor wait until port 1433 accepts connections.
			_server.StandardOutput.ReadLine();
		}

		public void Dispose()
		{
			_server.Kill();
			// Waiting for exit ensures ports 1433 and 1434 are released before anything else needs
			// them.
			_server.WaitForExit();
		}
	}

	/// <summary>
	/// The jobs, through MainForm as the program runs them; the server list asks this machine only
	/// </summary>
	[Collection("SqlServer")]
	public class MainFormTests : IClassFixture<SqlServerFixture>, IDisposable
	{
		private readonly MainForm _form = new MainForm();

		public MainFormTests()
		{
			Environment.SetEnvironmentVariable("SQLLOCATOR_ADDRESS", "127.0.0.1");
			_form.Show();
			Get<RadioButton>("radioSQL").Checked = true;
			Get<TextBox>("textUsername").Text = SqlServerFixture.User;
			Get<TextBox>("textPassword").Text = SqlServerFixture.Password;
		}

		public void Dispose()
		{
			_form.Dispose();
		}

		private T Get<T>(string field)
		{
			// A renamed field makes GetField return null, and that shows up here as a
			// NullReferenceException.
			return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
		}

		private object Call(string method, params object[] args)
		{
			return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, args);
		}

		private string Status
		{
			get { return Get<StatusBarPanel>("statusBarPanel1").Text; }
		}

		private static string[] Items(ComboBox combo)
		{
			string[] items = new string[combo.Items.Count];
			for (int i = 0; i < items.Length; i++)
				items[i] = combo.GetItemText(combo.Items[i]);
			return items;
		}

		private void SelectTable(string database, string table)
		{
			// The handlers are called in the order a user's focus would raise them: enter the
			// database box, pick a database, leave it, then pick a table.
			Get<TabControl>("tabControl").SelectedIndex = 1;
			Call("comboDB_Enter", null, EventArgs.Empty);
			Get<ComboBox>("comboDB").SelectedValue = database;
			Call("comboDB_Leave", null, EventArgs.Empty);
			Get<ComboBox>("comboTable").SelectedValue = table;
		}

		private string[] Export()
		{
			// Setting SelectedIndex to its current value raises no change, so moving to page 1
			// first ensures that going to page 2 is a real switch.
			Get<TabControl>("tabControl").SelectedIndex = 1;
			Get<TabControl>("tabControl").SelectedIndex = 2;
			return Get<TextBox>("textResult").Lines;
		}

		[Fact]
		public void ServerListHoldsTheServersThatAnswer()
		{
			Get<RadioButton>("radioRemote").Checked = true;
			ComboBox servers = Get<ComboBox>("comboSQLServer");
			Call("comboSQLServer_DropDown", null, EventArgs.Empty);
			Assert.Equal(new string[] { Environment.MachineName }, Items(servers));

			servers.SelectedIndex = 0;
			// Reflection copies by-ref arguments back into this array, so args[0] holds TestConn's
			// message after the call, as checked at 513.
			object[] args = { "" };
			Assert.True((bool)Call("TestConn", args));
		}

		[Fact]
		public void TestConnectionSucceedsOrShowsTheLoginError()
		{
			object[] args = { "" };
			Assert.True((bool)Call("TestConn", args));
			// With radioRemote left unchecked, the test expects the status to name localhost.
			Assert.Equal("SQL-Server: 'localhost'", Status);

			Get<TextBox>("textPassword").Text = "wrong";
			Assert.False((bool)Call("TestConn", args));
			Assert.StartsWith("Login failed for user 'sa'.", (string)args[0]);
		}

		[Fact]
		public void NextAndBackMoveBetweenThePages()
		{
			Call("buttonNext_Click", null, EventArgs.Empty);
			Assert.Equal(1, Get<TabControl>("tabControl").SelectedIndex);
			Call("buttonBack_Click", null, EventArgs.Empty);
			Assert.Equal(0, Get<TabControl>("tabControl").SelectedIndex);
		}

		[Fact]
		public void DatabaseListIsFilledFromSysdatabases()
		{
			Get<TabControl>("tabControl").SelectedIndex = 1;
			Call("comboDB_Enter", null, EventArgs.Empty);
			// Catalog always creates master and adds one database per .sql file in tests/data, so
			// Shop comes from such a file.
			Assert.Equal(new string[] { "master", "Shop" }, Items(Get<ComboBox>("comboDB")));
		}

		[Fact]
		public void TableListHoldsTheUserTablesAndTheSystemTablesOnRequest()
		{
			SelectTable("Shop", "Products");
			Assert.Equal(new string[] { "Customers", "Products" }, Items(Get<ComboBox>("comboTable")));

			Get<CheckBox>("checkDisplaySysObjects").Checked = true;
			// The catalog's sysobjects view gives sysdatabases, sysobjects and syscolumns the
			// xtype S. They are expected only once the checkbox is set.
			Assert.Equal(new string[] { "Customers", "Products", "syscolumns", "sysdatabases", "sysobjects" }, Items(Get<ComboBox>("comboTable")));
		}

		[Fact]
		public void ExportWritesOneInsertPerRow()
		{
			SelectTable("Shop", "Customers");
			Assert.Equal("SELECT * FROM Customers", Get<TextBox>("textSqlQuery").Text);

			Assert.Equal(new string[] {
				"INSERT INTO Customers ([CustomerID], [Name], [City], [Since], [Active]) VALUES (1, N'O''Brien', N'Dublin', '2006-09-23T14:30:00.000', 1)",
				"INSERT INTO Customers ([CustomerID], [Name], [City], [Since], [Active]) VALUES (2, N'Meier', NULL, NULL, 0)",
				"INSERT INTO Customers ([CustomerID], [Name], [City], [Since], [Active]) VALUES (3, N'Rossi', N'Roma', '2005-01-02T08:00:00.000', 1)" }, Export());
			Assert.Equal("Exported rows: 3", Status);
			ProgressBar progress = Get<ProgressBar>("progressExport");
			Assert.Equal(progress.Maximum, progress.Value);
		}

		[Fact]
		public void TopRowsLimitTheTableQuery()
		{
			SelectTable("Shop", "Products");
			Get<NumericUpDown>("numericTopRows").Value = 1;
			Assert.Equal("SELECT TOP 1 * FROM Products", Get<TextBox>("textSqlQuery").Text);
			Assert.Equal(new string[] { "INSERT INTO Products ([Code], [Price], [Weight], [Picture]) VALUES (N'A-1', 12.50, 0.25, 0xCAFE)" }, Export());
		}

		[Fact]
		public void SqlQueryModeExportsTheQueryIntoItsTable()
		{
			SelectTable("Shop", "Customers");
			Get<RadioButton>("radioSqlQuery").Checked = true;
			Get<TextBox>("textSqlQuery").Text = "SELECT Name FROM Customers WHERE City IS NULL";
			Assert.Equal(new string[] { "INSERT INTO Customers ([Name]) VALUES (N'Meier')" }, Export());

			// the FROM in lower case, identity columns left out; no FROM: the table picked
			Get<CheckBox>("checkExcludeIds").Checked = true;
			Get<TextBox>("textSqlQuery").Text = "select * from Customers where CustomerID = 2";
			Assert.Equal(new string[] { "INSERT INTO Customers ([Name], [City], [Since], [Active]) VALUES (N'Meier', NULL, NULL, 0)" }, Export());
			Get<TextBox>("textSqlQuery").Text = "SELECT 'Huber' AS Name";
			Assert.Equal(new string[] { "INSERT INTO Customers ([Name]) VALUES (N'Huber')" }, Export());
		}

		[Fact]
		public void ExcludeIdsLeavesOutTheIdentityColumn()
		{
			SelectTable("Shop", "Customers");
			Get<CheckBox>("checkExcludeIds").Checked = true;
			// Index 1 is the second exported row, Meier, whose CustomerID 2 is absent once
			// identity columns are excluded.
			Assert.Equal("INSERT INTO Customers ([Name], [City], [Since], [Active]) VALUES (N'Meier', NULL, NULL, 0)", Export()[1]);
		}

		[Fact]
		public void SaveWritesTheResultToTheChosenFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "export2sql-" + Guid.NewGuid().ToString("N") + ".sql");
			SelectTable("Shop", "Products");
			Export();
			// answers the save dialog as a user does: the file's name, then "Save"
			Timer answer = new Timer();
			answer.Interval = 200;
			answer.Tick += delegate
			{
				Form dialog = null;
				foreach (Form form in Application.OpenForms)
				{
					if (form != _form)
						dialog = form;
				}
				if (dialog == null)
					return;
				// Stopping the timer first prevents a later tick from filling in and clicking a
				// second time.
				answer.Stop();
				foreach (Control control in dialog.Controls)
				{
					// The file-name box is taken to be the dialog's combo box with empty text.
					if (control.GetType() == typeof(ComboBox) && control.Text == "")
						control.Text = file;
				}
				foreach (Control control in dialog.Controls)
				{
					if (control is Button && control.Text == "Save")
						((Button)control).PerformClick();
				}
			};
			answer.Start();

			Call("buttonSave_Click", null, EventArgs.Empty);

			Assert.Equal("Results saved to: " + file, Status);
			// Reading the file with Encoding.Default shows the saved file matches the result box
			// character for character.
			Assert.Equal(Get<TextBox>("textResult").Text, File.ReadAllText(file, Encoding.Default));
			Assert.Contains("VALUES (N'B-2', NULL, NULL, NULL)", File.ReadAllText(file));
			File.Delete(file);
		}
	}

	/// <summary>
	/// The server list when no SQL Server answers: runs apart from the stand-in, in its collection
	/// </summary>
	[Collection("SqlServer")]
	public class NoServerTests
	{
		[Fact]
		public void ServerListSaysWhenNoServerAnswers()
		{
			// Nothing answers on port 1434 here, so GetServers returns an empty list after its
			// two-second wait.
			Environment.SetEnvironmentVariable("SQLLOCATOR_ADDRESS", "127.0.0.1");
			MainForm form = new MainForm();
			form.Show();
			BindingFlags member = BindingFlags.NonPublic | BindingFlags.Instance;
			((RadioButton)typeof(MainForm).GetField("radioRemote", member).GetValue(form)).Checked = true;
			typeof(MainForm).GetMethod("comboSQLServer_DropDown", member).Invoke(form, new object[] { null, EventArgs.Empty });
			Assert.Equal("No SQL-Servers found in the Network.", ((StatusBarPanel)typeof(MainForm).GetField("statusBarPanel1", member).GetValue(form)).Text);
			form.Dispose();
		}
	}
}
