/*
 * Runs a three-tab wizard that connects to a SQL Server, picks a database and either a table or a
 * free query, and shows the exported SQL text for saving. GetConnString reads the first tab.
 * TestConn applies that string to the one shared connection, _SqlConn, which every later query
 * reuses. Each method opens and closes that connection itself. Lookup and result tables are cached
 * by name in the shared DataSet _ds. Entering the export tab validates the choices and calls
 * Export, which fills a table and hands it to _Export2Sql, whose Progress event drives the
 * progress bar.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;

namespace Export2SQL
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.TabPage tabConnection;
		private System.Windows.Forms.RadioButton radioLocal;
		private System.Windows.Forms.RadioButton radioRemote;
		private System.Windows.Forms.GroupBox groupConnType;
		private System.Windows.Forms.GroupBox groupAuthentication;
		private System.Windows.Forms.RadioButton radioWindows;
		private System.Windows.Forms.RadioButton radioSQL;
		private System.Windows.Forms.TextBox textUsername;
		private System.Windows.Forms.TextBox textPassword;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.Button buttonTestConn;
		private System.Windows.Forms.Label labelServerName;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabDBTablesQuery;
		private System.Windows.Forms.GroupBox groupSqlQuery;
		private System.Windows.Forms.TabPage tabExport;
		private System.Windows.Forms.GroupBox groupResult;
		private System.Windows.Forms.TextBox textSqlQuery;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.GroupBox groupBoxProgressSave;
		private System.Windows.Forms.ProgressBar progressExport;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.TextBox textResult;
		private System.Windows.Forms.ComboBox comboSQLServer;
		/// <summary>
		/// Its ConnectionString is assigned only in TestConn, so the database and table steps work
		/// only after a test has run. Entering tab 1 always runs that test. Every user opens the
		/// connection and closes it again in a finally block.
		/// </summary>
		private System.Data.SqlClient.SqlConnection _SqlConn;
		private System.Windows.Forms.Splitter splitter1;
		/// <summary>
		/// Holds the named tables sysdatabases, dbtables and excludedColumns, plus one table named
		/// after the exported table; each is cleared or removed before it is refilled.
		/// </summary>
		private System.Data.DataSet _ds;
		private System.Windows.Forms.GroupBox groupOptions;
		/// <summary>
		/// Its ExportData2Sql returns the lines shown in the result box; its Progress event is
		/// wired in the constructor.
		/// </summary>
		private Export2SQL _Export2Sql;
		private System.Windows.Forms.Label labelTop;
		/// <summary>
		/// Range 0 to 99999 comes from the designer defaults and Maximum; 0 means GetSqlQuery adds
		/// no TOP clause.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericTopRows;
		private System.Windows.Forms.RadioButton radioSqlQuery;
		private System.Windows.Forms.RadioButton radioTable;
		private System.Windows.Forms.CheckBox checkExcludeIds;
		private System.Windows.Forms.GroupBox groupDataSource;
		private System.Windows.Forms.CheckBox checkDisplaySysObjects;
		private System.Windows.Forms.ComboBox comboDB;
		private System.Windows.Forms.Label labelTable;
		private System.Windows.Forms.ComboBox comboTable;
		private System.Windows.Forms.Label labelDB;
		private System.Windows.Forms.Label labelSourceInfo;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first so the controls exist before the exporter's Progress
		/// handler can touch progressExport.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			_SqlConn = new SqlConnection();
			_ds = new DataSet();
			_Export2Sql = new Export2SQL();
			
			_Export2Sql.Progress += new ProgressEventHandler(this.Export2Sql_Progress);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabConnection = new System.Windows.Forms.TabPage();
			this.labelSourceInfo = new System.Windows.Forms.Label();
			this.buttonTestConn = new System.Windows.Forms.Button();
			this.groupAuthentication = new System.Windows.Forms.GroupBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.labelUsername = new System.Windows.Forms.Label();
			this.textPassword = new System.Windows.Forms.TextBox();
			this.textUsername = new System.Windows.Forms.TextBox();
			this.radioSQL = new System.Windows.Forms.RadioButton();
			this.radioWindows = new System.Windows.Forms.RadioButton();
			this.groupConnType = new System.Windows.Forms.GroupBox();
			this.comboSQLServer = new System.Windows.Forms.ComboBox();
			this.labelServerName = new System.Windows.Forms.Label();
			this.radioRemote = new System.Windows.Forms.RadioButton();
			this.radioLocal = new System.Windows.Forms.RadioButton();
			this.tabDBTablesQuery = new System.Windows.Forms.TabPage();
			this.groupDataSource = new System.Windows.Forms.GroupBox();
			this.checkDisplaySysObjects = new System.Windows.Forms.CheckBox();
			this.comboDB = new System.Windows.Forms.ComboBox();
			this.labelTable = new System.Windows.Forms.Label();
			this.comboTable = new System.Windows.Forms.ComboBox();
			this.labelDB = new System.Windows.Forms.Label();
			this.groupOptions = new System.Windows.Forms.GroupBox();
			this.labelTop = new System.Windows.Forms.Label();
			this.numericTopRows = new System.Windows.Forms.NumericUpDown();
			this.radioSqlQuery = new System.Windows.Forms.RadioButton();
			this.radioTable = new System.Windows.Forms.RadioButton();
			this.checkExcludeIds = new System.Windows.Forms.CheckBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.groupSqlQuery = new System.Windows.Forms.GroupBox();
			this.textSqlQuery = new System.Windows.Forms.TextBox();
			this.tabExport = new System.Windows.Forms.TabPage();
			this.groupResult = new System.Windows.Forms.GroupBox();
			this.textResult = new System.Windows.Forms.TextBox();
			this.groupBoxProgressSave = new System.Windows.Forms.GroupBox();
			this.progressExport = new System.Windows.Forms.ProgressBar();
			this.buttonSave = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.panel = new System.Windows.Forms.Panel();
			this.buttonClose = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonBack = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.tabConnection.SuspendLayout();
			this.groupAuthentication.SuspendLayout();
			this.groupConnType.SuspendLayout();
			this.tabDBTablesQuery.SuspendLayout();
			this.groupDataSource.SuspendLayout();
			this.groupOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericTopRows)).BeginInit();
			this.groupSqlQuery.SuspendLayout();
			this.tabExport.SuspendLayout();
			this.groupResult.SuspendLayout();
			this.groupBoxProgressSave.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.tabConnection,
																					 this.tabDBTablesQuery,
																					 this.tabExport});
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(856, 397);
			this.tabControl.TabIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// tabConnection
			// 
			this.tabConnection.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.labelSourceInfo,
																						this.buttonTestConn,
																						this.groupAuthentication,
																						this.groupConnType});
			this.tabConnection.Location = new System.Drawing.Point(4, 22);
			this.tabConnection.Name = "tabConnection";
			this.tabConnection.Size = new System.Drawing.Size(848, 371);
			this.tabConnection.TabIndex = 0;
			this.tabConnection.Text = "SQL Connection";
			// 
			// labelSourceInfo
			// 
			this.labelSourceInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelSourceInfo.Location = new System.Drawing.Point(0, 339);
			this.labelSourceInfo.Name = "labelSourceInfo";
			this.labelSourceInfo.Size = new System.Drawing.Size(848, 32);
			this.labelSourceInfo.TabIndex = 3;
			this.labelSourceInfo.Text = "this tool is opensource. source and updates:  ftp://ftp.cyvazo.example";
			this.labelSourceInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// buttonTestConn
			// 
			this.buttonTestConn.Location = new System.Drawing.Point(664, 200);
			this.buttonTestConn.Name = "buttonTestConn";
			this.buttonTestConn.Size = new System.Drawing.Size(104, 23);
			this.buttonTestConn.TabIndex = 2;
			this.buttonTestConn.Text = "Test Connection";
			this.buttonTestConn.Click += new System.EventHandler(this.buttonTestConn_Click);
			// 
			// groupAuthentication
			// 
			this.groupAuthentication.Controls.AddRange(new System.Windows.Forms.Control[] {
																							   this.labelPassword,
																							   this.labelUsername,
																							   this.textPassword,
																							   this.textUsername,
																							   this.radioSQL,
																							   this.radioWindows});
			this.groupAuthentication.Location = new System.Drawing.Point(416, 64);
			this.groupAuthentication.Name = "groupAuthentication";
			this.groupAuthentication.Size = new System.Drawing.Size(352, 120);
			this.groupAuthentication.TabIndex = 1;
			this.groupAuthentication.TabStop = false;
			this.groupAuthentication.Text = "Authentication";
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(104, 88);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(72, 20);
			this.labelPassword.TabIndex = 4;
			this.labelPassword.Text = "Password";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelUsername
			// 
			this.labelUsername.Location = new System.Drawing.Point(104, 60);
			this.labelUsername.Name = "labelUsername";
			this.labelUsername.Size = new System.Drawing.Size(72, 20);
			this.labelUsername.TabIndex = 2;
			this.labelUsername.Text = "Username";
			this.labelUsername.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// textPassword
			// 
			this.textPassword.Location = new System.Drawing.Point(184, 88);
			this.textPassword.Name = "textPassword";
			this.textPassword.PasswordChar = '*';
			this.textPassword.ReadOnly = true;
			this.textPassword.Size = new System.Drawing.Size(152, 20);
			this.textPassword.TabIndex = 5;
			this.textPassword.Text = "";
			// 
			// textUsername
			// 
			this.textUsername.Location = new System.Drawing.Point(184, 60);
			this.textUsername.Name = "textUsername";
			this.textUsername.ReadOnly = true;
			this.textUsername.Size = new System.Drawing.Size(152, 20);
			this.textUsername.TabIndex = 3;
			this.textUsername.Text = "";
			// 
			// radioSQL
			// 
			this.radioSQL.Location = new System.Drawing.Point(16, 56);
			this.radioSQL.Name = "radioSQL";
			this.radioSQL.Size = new System.Drawing.Size(72, 24);
			this.radioSQL.TabIndex = 1;
			this.radioSQL.Text = "SQL";
			this.radioSQL.CheckedChanged += new System.EventHandler(this.radioSQL_CheckedChanged);
			// 
			// radioWindows
			// 
			this.radioWindows.Checked = true;
			this.radioWindows.Location = new System.Drawing.Point(16, 24);
			this.radioWindows.Name = "radioWindows";
			this.radioWindows.Size = new System.Drawing.Size(72, 24);
			this.radioWindows.TabIndex = 0;
			this.radioWindows.TabStop = true;
			this.radioWindows.Text = "Windows";
			// 
			// groupConnType
			// 
			this.groupConnType.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.comboSQLServer,
																						this.labelServerName,
																						this.radioRemote,
																						this.radioLocal});
			this.groupConnType.Location = new System.Drawing.Point(40, 64);
			this.groupConnType.Name = "groupConnType";
			this.groupConnType.Size = new System.Drawing.Size(352, 120);
			this.groupConnType.TabIndex = 0;
			this.groupConnType.TabStop = false;
			this.groupConnType.Text = "Type";
			// 
			// comboSQLServer
			// 
			this.comboSQLServer.Enabled = false;
			this.comboSQLServer.Location = new System.Drawing.Point(184, 67);
			this.comboSQLServer.Name = "comboSQLServer";
			this.comboSQLServer.Size = new System.Drawing.Size(152, 21);
			this.comboSQLServer.TabIndex = 3;
			this.comboSQLServer.DropDown += new System.EventHandler(this.comboSQLServer_DropDown);
			// 
			// labelServerName
			// 
			this.labelServerName.Location = new System.Drawing.Point(104, 68);
			this.labelServerName.Name = "labelServerName";
			this.labelServerName.Size = new System.Drawing.Size(72, 20);
			this.labelServerName.TabIndex = 2;
			this.labelServerName.Text = "Servername";
			this.labelServerName.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// radioRemote
			// 
			this.radioRemote.Location = new System.Drawing.Point(16, 64);
			this.radioRemote.Name = "radioRemote";
			this.radioRemote.Size = new System.Drawing.Size(64, 24);
			this.radioRemote.TabIndex = 1;
			this.radioRemote.Text = "Remote";
			this.radioRemote.CheckedChanged += new System.EventHandler(this.radioRemote_CheckedChanged);
			// 
			// radioLocal
			// 
			this.radioLocal.Checked = true;
			this.radioLocal.Location = new System.Drawing.Point(16, 32);
			this.radioLocal.Name = "radioLocal";
			this.radioLocal.Size = new System.Drawing.Size(64, 24);
			this.radioLocal.TabIndex = 0;
			this.radioLocal.TabStop = true;
			this.radioLocal.Text = "Local";
			// 
			// tabDBTablesQuery
			// 
			this.tabDBTablesQuery.Controls.AddRange(new System.Windows.Forms.Control[] {
																						   this.groupDataSource,
																						   this.groupOptions,
																						   this.splitter1,
																						   this.groupSqlQuery});
			this.tabDBTablesQuery.Location = new System.Drawing.Point(4, 22);
			this.tabDBTablesQuery.Name = "tabDBTablesQuery";
			this.tabDBTablesQuery.Size = new System.Drawing.Size(848, 371);
			this.tabDBTablesQuery.TabIndex = 1;
			this.tabDBTablesQuery.Text = "DB & Tables & Query";
			// 
			// groupDataSource
			// 
			this.groupDataSource.Controls.AddRange(new System.Windows.Forms.Control[] {
																						  this.checkDisplaySysObjects,
																						  this.comboDB,
																						  this.labelTable,
																						  this.comboTable,
																						  this.labelDB});
			this.groupDataSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupDataSource.Location = new System.Drawing.Point(0, 0);
			this.groupDataSource.Name = "groupDataSource";
			this.groupDataSource.Size = new System.Drawing.Size(424, 195);
			this.groupDataSource.TabIndex = 6;
			this.groupDataSource.TabStop = false;
			this.groupDataSource.Text = "Data Source";
			// 
			// checkDisplaySysObjects
			// 
			this.checkDisplaySysObjects.Location = new System.Drawing.Point(120, 112);
			this.checkDisplaySysObjects.Name = "checkDisplaySysObjects";
			this.checkDisplaySysObjects.Size = new System.Drawing.Size(224, 21);
			this.checkDisplaySysObjects.TabIndex = 4;
			this.checkDisplaySysObjects.Text = "Display System Objects";
			this.checkDisplaySysObjects.CheckedChanged += new System.EventHandler(this.checkDisplaySysObjects_CheckedChanged);
			// 
			// comboDB
			// 
			this.comboDB.Location = new System.Drawing.Point(120, 48);
			this.comboDB.Name = "comboDB";
			this.comboDB.Size = new System.Drawing.Size(248, 21);
			this.comboDB.TabIndex = 1;
			this.comboDB.Leave += new System.EventHandler(this.comboDB_Leave);
			this.comboDB.Enter += new System.EventHandler(this.comboDB_Enter);
			// 
			// labelTable
			// 
			this.labelTable.Location = new System.Drawing.Point(40, 80);
			this.labelTable.Name = "labelTable";
			this.labelTable.Size = new System.Drawing.Size(64, 21);
			this.labelTable.TabIndex = 2;
			this.labelTable.Text = "Table";
			// 
			// comboTable
			// 
			this.comboTable.Location = new System.Drawing.Point(120, 80);
			this.comboTable.Name = "comboTable";
			this.comboTable.Size = new System.Drawing.Size(248, 21);
			this.comboTable.TabIndex = 3;
			this.comboTable.SelectedValueChanged += new System.EventHandler(this.comboTable_SelectedValueChanged);
			// 
			// labelDB
			// 
			this.labelDB.Location = new System.Drawing.Point(40, 48);
			this.labelDB.Name = "labelDB";
			this.labelDB.Size = new System.Drawing.Size(64, 21);
			this.labelDB.TabIndex = 0;
			this.labelDB.Text = "Database";
			// 
			// groupOptions
			// 
			this.groupOptions.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.labelTop,
																					   this.numericTopRows,
																					   this.radioSqlQuery,
																					   this.radioTable,
																					   this.checkExcludeIds});
			this.groupOptions.Dock = System.Windows.Forms.DockStyle.Right;
			this.groupOptions.Location = new System.Drawing.Point(424, 0);
			this.groupOptions.Name = "groupOptions";
			this.groupOptions.Size = new System.Drawing.Size(424, 195);
			this.groupOptions.TabIndex = 5;
			this.groupOptions.TabStop = false;
			this.groupOptions.Text = "Options";
			// 
			// labelTop
			// 
			this.labelTop.Location = new System.Drawing.Point(328, 48);
			this.labelTop.Name = "labelTop";
			this.labelTop.Size = new System.Drawing.Size(64, 20);
			this.labelTop.TabIndex = 4;
			this.labelTop.Text = "rows of top";
			// 
			// numericTopRows
			// 
			this.numericTopRows.Location = new System.Drawing.Point(264, 48);
			this.numericTopRows.Maximum = new System.Decimal(new int[] {
																		   99999,
																		   0,
																		   0,
																		   0});
			this.numericTopRows.Name = "numericTopRows";
			this.numericTopRows.Size = new System.Drawing.Size(56, 20);
			this.numericTopRows.TabIndex = 3;
			this.numericTopRows.ValueChanged += new System.EventHandler(this.numericTopRows_ValueChanged);
			// 
			// radioSqlQuery
			// 
			this.radioSqlQuery.Location = new System.Drawing.Point(32, 88);
			this.radioSqlQuery.Name = "radioSqlQuery";
			this.radioSqlQuery.Size = new System.Drawing.Size(104, 21);
			this.radioSqlQuery.TabIndex = 1;
			this.radioSqlQuery.Text = "SQL-Query";
			this.radioSqlQuery.CheckedChanged += new System.EventHandler(this.radioSqlQuery_CheckedChanged);
			// 
			// radioTable
			// 
			this.radioTable.Checked = true;
			this.radioTable.Location = new System.Drawing.Point(32, 48);
			this.radioTable.Name = "radioTable";
			this.radioTable.Size = new System.Drawing.Size(104, 21);
			this.radioTable.TabIndex = 0;
			this.radioTable.TabStop = true;
			this.radioTable.Text = "Table";
			this.radioTable.CheckedChanged += new System.EventHandler(this.radioTable_CheckedChanged);
			// 
			// checkExcludeIds
			// 
			this.checkExcludeIds.Location = new System.Drawing.Point(152, 48);
			this.checkExcludeIds.Name = "checkExcludeIds";
			this.checkExcludeIds.Size = new System.Drawing.Size(88, 21);
			this.checkExcludeIds.TabIndex = 2;
			this.checkExcludeIds.Text = "Exclude IDs";
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 195);
			this.splitter1.MinSize = 15;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(848, 8);
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			// 
			// groupSqlQuery
			// 
			this.groupSqlQuery.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.textSqlQuery});
			this.groupSqlQuery.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupSqlQuery.Location = new System.Drawing.Point(0, 203);
			this.groupSqlQuery.Name = "groupSqlQuery";
			this.groupSqlQuery.Size = new System.Drawing.Size(848, 168);
			this.groupSqlQuery.TabIndex = 2;
			this.groupSqlQuery.TabStop = false;
			this.groupSqlQuery.Text = "SQL-Query";
			// 
			// textSqlQuery
			// 
			this.textSqlQuery.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textSqlQuery.Location = new System.Drawing.Point(3, 16);
			this.textSqlQuery.Multiline = true;
			this.textSqlQuery.Name = "textSqlQuery";
			this.textSqlQuery.ReadOnly = true;
			this.textSqlQuery.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textSqlQuery.Size = new System.Drawing.Size(842, 149);
			this.textSqlQuery.TabIndex = 0;
			this.textSqlQuery.Text = "";
			this.textSqlQuery.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textSqlQuery_KeyDown);
			// 
			// tabExport
			// 
			this.tabExport.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.groupResult});
			this.tabExport.Location = new System.Drawing.Point(4, 22);
			this.tabExport.Name = "tabExport";
			this.tabExport.Size = new System.Drawing.Size(848, 371);
			this.tabExport.TabIndex = 2;
			this.tabExport.Text = "Export";
			// 
			// groupResult
			// 
			this.groupResult.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.textResult,
																					  this.groupBoxProgressSave});
			this.groupResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupResult.Location = new System.Drawing.Point(0, 0);
			this.groupResult.Name = "groupResult";
			this.groupResult.Size = new System.Drawing.Size(848, 371);
			this.groupResult.TabIndex = 0;
			this.groupResult.TabStop = false;
			this.groupResult.Text = "Result";
			// 
			// textResult
			// 
			this.textResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textResult.Location = new System.Drawing.Point(3, 16);
			this.textResult.Multiline = true;
			this.textResult.Name = "textResult";
			this.textResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textResult.Size = new System.Drawing.Size(842, 312);
			this.textResult.TabIndex = 4;
			this.textResult.Text = "";
			// 
			// groupBoxProgressSave
			// 
			this.groupBoxProgressSave.Controls.AddRange(new System.Windows.Forms.Control[] {
																							   this.progressExport,
																							   this.buttonSave});
			this.groupBoxProgressSave.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBoxProgressSave.Location = new System.Drawing.Point(3, 328);
			this.groupBoxProgressSave.Name = "groupBoxProgressSave";
			this.groupBoxProgressSave.Size = new System.Drawing.Size(842, 40);
			this.groupBoxProgressSave.TabIndex = 3;
			this.groupBoxProgressSave.TabStop = false;
			// 
			// progressExport
			// 
			this.progressExport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressExport.Location = new System.Drawing.Point(3, 16);
			this.progressExport.Name = "progressExport";
			this.progressExport.Size = new System.Drawing.Size(761, 21);
			this.progressExport.TabIndex = 4;
			// 
			// buttonSave
			// 
			this.buttonSave.Dock = System.Windows.Forms.DockStyle.Right;
			this.buttonSave.Location = new System.Drawing.Point(764, 16);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(75, 21);
			this.buttonSave.TabIndex = 3;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 445);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(856, 24);
			this.statusBar1.TabIndex = 2;
			this.statusBar1.Resize += new System.EventHandler(this.statusBar1_Resize);
			// 
			// panel
			// 
			this.panel.Controls.AddRange(new System.Windows.Forms.Control[] {
																				this.buttonClose,
																				this.buttonNext,
																				this.buttonBack});
			this.panel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel.Location = new System.Drawing.Point(0, 397);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(856, 48);
			this.panel.TabIndex = 1;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(776, 8);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 32);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNext.Location = new System.Drawing.Point(688, 8);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(75, 32);
			this.buttonNext.TabIndex = 0;
			this.buttonNext.Text = ">>";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBack.Location = new System.Drawing.Point(600, 8);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(75, 32);
			this.buttonBack.TabIndex = 2;
			this.buttonBack.Text = "<<";
			this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// MainForm
			// 
			this.AcceptButton = this.buttonNext;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(856, 469);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tabControl,
																		  this.panel,
																		  this.statusBar1});
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(830, 415);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Export2SQL";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.tabControl.ResumeLayout(false);
			this.tabConnection.ResumeLayout(false);
			this.groupAuthentication.ResumeLayout(false);
			this.groupConnType.ResumeLayout(false);
			this.tabDBTablesQuery.ResumeLayout(false);
			this.groupDataSource.ResumeLayout(false);
			this.groupOptions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericTopRows)).EndInit();
			this.groupSqlQuery.ResumeLayout(false);
			this.tabExport.ResumeLayout(false);
			this.groupResult.ResumeLayout(false);
			this.groupBoxProgressSave.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shown in the status bar by MainForm_Load; the other three strings are joined with spaces
		/// into the window title.
		/// </summary>
		private String _ReleaseDate = "23.09.2006";
		private String _VersionString = "v0.2.2";
		private String _ProgramName = "Export2SQL";
		private String _RAText = "| Freeware by www.CyvaZo.example";


		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Blocks on the message loop until the form closes; STAThread is needed for Windows
			// Forms and the save dialog.
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Gets the SQL-Connection-String
		/// </summary>
		/// <returns>SQL Connection-String</returns>
		private string GetConnString()
		{
			// Composes a keyword=value string that always opens the master catalog; Export and
			// FillComboTable switch databases later with ChangeDatabase. Example: Local plus
			// Windows gives data source=localhost and integrated security=SSPI with empty user id
			// and password, while Remote plus SQL takes the combo text, username and password and
			// leaves integrated security empty.
			try
			{
                String dataSource	= "";
                String authStr		= "";
                String user			= "";
                String pass			= "";
                String packetSize	= "4096";
                
				// Make a hostname accessible
				String hostname = System.Net.Dns.GetHostName();
                
				// If LocalButton is checked, then Local SQl-Server will be
				// used, else the remote server.
				if( radioLocal.Checked )
					dataSource = "localhost";
				else
					dataSource = comboSQLServer.Text;
				
				// If SSPI is selected, it's the windows user account
				// wich the runtime uses for login purposes.
				if( radioWindows.Checked )
					authStr = "SSPI";
				else
				{
					// If a usr/pass is specified, it will be injected into
					// the conneciton string
					user = textUsername.Text;
					pass = textPassword.Text;
				}
                
				// Compose the connection string.
				String connString =
					"workstation id=" +
					hostname + ";packet size=" + packetSize +
					";integrated security=" + authStr +
					";user id=" + user +
					";password=" + pass +
					";data source=" + dataSource +
                    ";persist security info=False;initial catalog=master";

                
				return connString;
			}	
			catch(Exception e)
			{
				// Logs with a stack trace and rethrows, so the calling event handler is the one
				// that shows the message box; the other helpers repeat this pattern.
				RA.Common.Logging.Log("Main.GetConnString", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
		}

		/// <summary>
		/// Builds the text shown in the query box and run by Export. In table mode with Top at 25
		/// and table Orders, it returns SELECT TOP 25 * FROM Orders. With Top at 0 it returns
		/// SELECT * FROM Orders. In query mode the box's own text comes back unchanged.
		/// </summary>
		private string GetSqlQuery()
		{
			try
			{
				if (radioSqlQuery.Checked == false)
					if (numericTopRows.Value > 0)
						return "SELECT TOP " + numericTopRows.Value.ToString() + " * FROM " + GetTableName();
					else
						return "SELECT * FROM " + comboTable.Text;
				else
					return textSqlQuery.Text;
			}
			catch(Exception e)
			{
				RA.Common.Logging.Log("Main.GetSqlQuery", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
		}

		/// <summary>
		/// Gives the name used for the result table in _ds and for the identity-column lookup. In
		/// query mode it takes the word after the first FROM, matched case-insensitively. For
		/// select a from Orders where x = 1, that word is Orders.
		/// </summary>
		private string GetTableName()
		{
			try
			{
				if (radioSqlQuery.Checked)
				{
					// get Tablename form SQL-Query
					string query = textSqlQuery.Text;
					// When FROM is missing, IndexOf returns -1, so the sum is 4 and the check
					// below falls back to the table combo.
					int startTableName = query.IndexOf("FROM ", 0, StringComparison.OrdinalIgnoreCase) + 5;
					if (startTableName < 5)
						return comboTable.Text;
					// If no space follows the name, IndexOf gives -1, length turns negative, and
					// the else branch takes the rest of the query.
					int length = query.IndexOf(" ", startTableName) - startTableName;
					if (length >= 0)
						return query.Substring(startTableName, length);
					else
						return query.Substring(startTableName);
				}
				else
					// get Tablename form ComboBox
					return comboTable.Text;			
			}
			catch(Exception e)
			{
				RA.Common.Logging.Log("Main.GetTableName", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
		}

		/// <summary>
		/// Tests the Database Connection
		/// </summary>
		/// <returns>bool</returns>
		private bool TestConn(ref string errMsg)
		{
			
			// Returns true after a successful open. A SqlException yields false, with its message
			// in errMsg. Any other exception is logged and rethrown. The finally block closes the
			// connection on every path.
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The connection is always closed here, because every method shuts it in finally,
				// and SqlConnection allows ConnectionString to change only while closed.
				_SqlConn.ConnectionString = GetConnString();
				_SqlConn.Open();
				// Reads DataSource while the connection is still open, before finally closes it.
				statusBarPanel1.Text = "SQL-Server: '" + _SqlConn.DataSource.ToString() + "'";
				this.Cursor = Cursors.Default;
				return true;
			}
			catch(SqlException e)
			{
				this.Cursor = Cursors.Default;
				errMsg = e.Message;
				return false;
			}
			catch(Exception e)
			{
				this.Cursor = Cursors.Default;
				RA.Common.Logging.Log("Master.TestConn", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
			finally
			{
				if (_SqlConn.State == ConnectionState.Open)
				{
					_SqlConn.Close();
				}
			}
		}

		/// <summary>
		///  Export Method
		/// </summary>
		private void Export()
		{
			// Opens the chosen database and, if Exclude IDs is checked, collects column names into
			// a space-separated string. It then runs the export query with the same adapter into a
			// table named by GetTableName, and shows the exporter's lines.
			try
			{
				this.Cursor = Cursors.WaitCursor;
				string selectedDB = comboDB.Text;
				string TableName = GetTableName();

				// Columns exclude
				string columnsExclude = "";

				// get excluded Columns
				_SqlConn.Open();
				_SqlConn.ChangeDatabase(selectedDB);
				// Keeps columns of the named object whose status is at least 0x80. The table name
				// is bound as a parameter rather than joined into the text.
				System.Data.SqlClient.SqlDataAdapter excludeCommand = new SqlDataAdapter("SELECT syscolumns.name FROM syscolumns INNER JOIN sysobjects ON syscolumns.id = sysobjects.id WHERE (syscolumns.status >= 0x80) AND (sysobjects.name = @tableName)", _SqlConn);
				excludeCommand.SelectCommand.Parameters.AddWithValue("@tableName", TableName);
				if (checkExcludeIds.Checked == true)
				{					
					if (_ds.Tables["excludedColumns"] != null)
						_ds.Tables["excludedColumns"].Clear();
					excludeCommand.Fill(_ds, "excludedColumns");
					if (!(_ds.Tables["excludedColumns"] == null) && _ds.Tables["excludedColumns"].Rows.Count > 0)
					{
						for (int i=0;i < _ds.Tables["excludedColumns"].Rows.Count;i++)
						{						
							// Each name is followed by one space, so columns id and rowguid give
							// "id rowguid "; ExportData2Sql receives this string.
							columnsExclude = columnsExclude + _ds.Tables["excludedColumns"].Rows[i].ItemArray[0] + " ";
						}
						
					}
				}

				// Clearing the parameter before swapping the command text keeps @tableName from
				// being sent with a query that does not use it.
				excludeCommand.SelectCommand.Parameters.Clear();
				excludeCommand.SelectCommand.CommandText = GetSqlQuery();

				// The table is removed rather than cleared so Fill rebuilds its columns, since
				// another query under the same name can return a different shape.
				if (_ds.Tables[TableName] != null)
					_ds.Tables.Remove(TableName);
				excludeCommand.Fill(_ds, TableName);

				textResult.Lines = _Export2Sql.ExportData2Sql(_ds.Tables[TableName], columnsExclude);
				// The number shown is the count of lines in the result box.
				statusBarPanel1.Text = "Exported rows: " + textResult.Lines.GetLength(0).ToString();

				// Sets the bar to full, whatever range the last progress event left.
				progressExport.Minimum = 0;
				progressExport.Maximum = 1;
				progressExport.Value = 1;

				this.Cursor = Cursors.Default;
			}
			catch(Exception e)
			{
				this.Cursor = Cursors.Default;
				RA.Common.Logging.Log("Main.Export", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
			finally
			{
				// Also runs after a failure, so an empty result box shows a placeholder instead of
				// staying blank.
				if	(textResult.Text == "")
				{
					textResult.Text = "<no results>";
					textResult.Refresh();
				}
				if (_SqlConn.State == ConnectionState.Open)
				{
					_SqlConn.Close();
				}
			}
		}

		/// <summary>
		/// Binds the table combo to table names from the database named in comboDB: xtype 'u' for
		/// user tables, plus 's' for system tables when the checkbox is on. Nothing happens while
		/// comboDB is empty.
		/// </summary>
		private void FillComboTable()
		{
			try
			{
				string command;
				if (checkDisplaySysObjects.Checked == true)
					command = "SELECT name FROM sysobjects WHERE (xtype = 'u' OR xtype = 's')order by name";
				else
					command = "SELECT name FROM sysobjects WHERE (xtype = 'u')order by name";
				if (comboDB.Text != "")
				{
					System.Data.SqlClient.SqlDataAdapter tableCommand = new SqlDataAdapter(command, _SqlConn);
					_SqlConn.Open();
					_SqlConn.ChangeDatabase(comboDB.Text);
					if (_ds.Tables["dbtables"] !=  null)
						_ds.Tables["dbtables"].Clear();
					tableCommand.Fill(_ds, "dbtables");
					comboTable.DisplayMember = "name";
					comboTable.ValueMember = "name";
					// DisplayMember and ValueMember are set before DataSource, so the combo shows
					// the name column as soon as it binds.
					comboTable.DataSource = _ds.Tables["dbtables"];
				}

			}
			catch (Exception e)
			{
				RA.Common.Logging.Log("Main.FillComboTable", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
			finally
			{
				if (_SqlConn.State == ConnectionState.Open)
					_SqlConn.Close();
			}

		}

		/// <summary>
		/// Setting SelectedIndex raises SelectedIndexChanged for the lower tab, so stepping back
		/// from tab 2 to tab 1 runs the connection test again.
		/// </summary>
		private void SelectPreviousTab()
		{
			try
			{
				if (tabControl.SelectedIndex > 0)
				{
					tabControl.SelectedIndex = tabControl.SelectedIndex - 1;
					tabControl.SelectedTab.Refresh();
				}
			}
			catch (Exception e)
			{
				RA.Common.Logging.Log("Main.SelectPreviousTab", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
		}

		private void RefreshTextSqlQuery()
		{
			try
			{
				// In query mode GetSqlQuery returns this box's own text, so the assignment leaves
				// the user's query as it is.
				textSqlQuery.Text = GetSqlQuery();
			}
			catch (Exception e)
			{
				RA.Common.Logging.Log("Main.RefreshTextSqlQuery", e.Message + " " + e.StackTrace, Tools.GetLogFile());
                throw e;
			}
		}

		private void radioRemote_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Local mode ignores the combo, since GetConnString then uses localhost.
				comboSQLServer.Enabled = radioRemote.Checked;
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.radioRemote_CheckedChanged", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void radioSQL_CheckedChanged(object sender, System.EventArgs e)
		{
			// With Windows chosen, any text left in these boxes stays there but GetConnString does
			// not read it.
			textUsername.ReadOnly = !radioSQL.Checked;
			textPassword.ReadOnly = !radioSQL.Checked;
		}

		private void radioSqlQuery_CheckedChanged(object sender, System.EventArgs e)
		{
			// The query box is editable only in query mode; in table mode its text is generated by
			// RefreshTextSqlQuery.
			textSqlQuery.ReadOnly = !radioSqlQuery.Checked;
		}

		/// <summary>
		/// Runs when Table mode is switched on or off.
		/// </summary>
		private void radioTable_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				comboTable.Enabled = radioTable.Checked;
				numericTopRows.Enabled = radioTable.Checked;
				// Setting Top to 0 raises numericTopRows_ValueChanged only if the value was not
				// already 0, so the query box is refreshed explicitly afterwards as well.
				numericTopRows.Value = 0;
				checkDisplaySysObjects.Enabled = radioTable.Checked;
				RefreshTextSqlQuery();
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.radioTable_CheckedChanged", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void buttonTestConn_Click(object sender, System.EventArgs e)
		{
			try
			{
				string errMsg = "";
				if (TestConn(ref errMsg) == true)
					System.Windows.Forms.MessageBox.Show("Test successful!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information );
				else
					System.Windows.Forms.MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.buttonTestConn_Click", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		/// <summary>
		/// On tab 0, moving on needs a successful test, and the tab change then tests once more in
		/// SelectedIndexChanged. On tab 1 the button moves on without checks, because the
		/// tab-change handler validates and exports. On tab 2 it does nothing.
		/// </summary>
		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				string errMsg = "";
				switch (tabControl.SelectedIndex)
				{
					case 0:
						if (TestConn(ref errMsg) == true)
							tabControl.SelectedIndex = tabControl.SelectedIndex + 1;
						else
							System.Windows.Forms.MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
						break;
					case 1:
						tabControl.SelectedIndex = tabControl.SelectedIndex + 1;
						break;
				}
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.buttonNext_Click", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void buttonBack_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Moving back onto tab 1 reruns the connection test through SelectedIndexChanged.
				if (tabControl.SelectedIndex != 0)
					tabControl.SelectedIndex = tabControl.SelectedIndex - 1;
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.buttonBack_Click", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			try
			{
				// No is the default answer; this button is also the form's CancelButton, so Escape
				// leads to the same question.
				if (System.Windows.Forms.MessageBox.Show("Close Application?", "Close", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					this.Close();
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.buttonClose_Click", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Windows.Forms.SaveFileDialog savDlg = new SaveFileDialog();
				savDlg.Filter = "SQL|*.sql|Text|*.txt|All|*.*";
				savDlg.Title="Save License File";
				if (savDlg.ShowDialog() == DialogResult.OK)
				{
					System.IO.StreamWriter stream;
					// Overwrites any existing file and writes the text in the system default
					// encoding.
					stream = new System.IO.StreamWriter(savDlg.FileName, false, System.Text.Encoding.Default);
					statusBarPanel1.Text = "Writing file: " + savDlg.FileName + "...";
					stream.Write(textResult.Text);
					stream.Close();
					statusBarPanel1.Text = "Results saved to: " + savDlg.FileName;
					statusBar1.Refresh();
				}
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.buttonSave_Click", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		/// <summary>
		/// Loads the database list from sysdatabases only while the combo is empty, so later focus
		/// changes reuse the first list. It depends on the connection string already set by
		/// TestConn.
		/// </summary>
		private void comboDB_Enter(object sender, System.EventArgs e)
		{
			try
			{
				// fill dropdown list only if it is empty
				if (comboDB.Items.Count == 0)
				{
					string command = "SELECT name FROM sysdatabases ORDER BY name ASC";
					System.Data.SqlClient.SqlDataAdapter dbCommand = new SqlDataAdapter(command, _SqlConn);
					_SqlConn.Open();
					if (_ds.Tables["sysdatabases"] !=  null)
						_ds.Tables["sysdatabases"].Clear();
					dbCommand.Fill(_ds, "sysdatabases");
					comboDB.DataSource = _ds.Tables["sysdatabases"];
					comboDB.DisplayMember = "name";
					comboDB.ValueMember = "name";
				}
			}
			catch (Exception ex)
			{
				RA.Common.Logging.Log("Main.comboDB_Enter", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
			finally
			{
				if (_SqlConn.State == System.Data.ConnectionState.Open)
					_SqlConn.Close();
			}
		}

		private void comboDB_Leave(object sender, System.EventArgs e)
		{
			try
			{
				// Reloads the table list every time focus leaves the combo, whether or not the
				// database changed.
				FillComboTable();
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.comboDB_Leave", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void comboTable_SelectedValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				RefreshTextSqlQuery();
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.comboTable_SelectedValueChanged", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		/// <summary>
		/// Checks every tab change, whether it comes from the buttons or from clicking a tab
		/// header. Entering tab 1 retests the connection. Entering tab 2 needs a database plus
		/// either a query or a table, then runs Export. Each failed check steps back before showing
		/// its message.
		/// </summary>
		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				switch(tabControl.SelectedIndex)
				{
					case 1:
						string errMsg = "";
						// The tab is repainted before and after the test, because TestConn blocks
						// the UI thread while it connects.
						tabDBTablesQuery.Refresh();
						if (TestConn(ref errMsg) == false)
						{
							SelectPreviousTab();
							System.Windows.Forms.MessageBox.Show(errMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
						}
						tabDBTablesQuery.Refresh();
						break;
					case 2:
						if (comboDB.Text == "")
						{
							SelectPreviousTab();
							System.Windows.Forms.MessageBox.Show("Select a DB!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							break;
						}
                        
						// check combotable or sql-query
						if (radioSqlQuery.Checked)
						{
							if (textSqlQuery.Text == "")
							{
								SelectPreviousTab();
								System.Windows.Forms.MessageBox.Show("Enter a Query!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								break;
							}
						}
						else
						{
							if (comboTable.Text == "")
							{
								SelectPreviousTab();
								System.Windows.Forms.MessageBox.Show("Select a Table!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								break;
							}
						}

						// Export runs every time tab 2 is entered, so returning to it queries the
						// database and rebuilds the result again.
						tabExport.Refresh();
						Export();
						break;
					default:
						break;
				}
			}	
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.tabControl_SelectedIndexChanged", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}

		}

		private void Export2Sql_Progress(object sender, ProgressEventArgs e)
		{
            try
            {
                // Value is assigned last so it is checked against the new range; a ProgressBar
                // throws if Value falls outside Minimum to Maximum.
                progressExport.Minimum = e.min;
			    progressExport.Maximum = e.max;
			    progressExport.Value = e.pos;
            }
            catch (System.Exception ex)
            {
                RA.Common.Logging.Log("Main.Export2Sql_Progress", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
		}

		private void checkDisplaySysObjects_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// Rebuilds the table list with or without system tables.
				FillComboTable();
				this.Cursor = Cursors.Default;
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.checkDisplaySysObjects_CheckedChanged", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void numericTopRows_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				RefreshTextSqlQuery();
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.numericTopRows_ValueChanged", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void statusBar1_Resize(object sender, System.EventArgs e)
		{
			try
			{
				// Stretches the single panel across the bar; errors here go only to the console.
				if (statusBarPanel1.MinWidth < statusBar1.Width)
				{
					statusBarPanel1.Width = statusBar1.Width;
				}
			}
			catch(Exception ee)
			{
				System.Console.WriteLine(ee.Message);
			}
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				// The panel is sized at load because the status bar's width is only known once the
				// form is laid out.
				statusBarPanel1.Width = statusBar1.Width;
				statusBarPanel1.Text = "Release-Date: " + _ReleaseDate;
				this.Text = _ProgramName + " " + _VersionString + " " + _RAText;
			}
			catch(Exception ee)
			{
				System.Console.WriteLine(ee.Message);
			}
		}

		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// CTRL+A in result text
				if (e.KeyCode == Keys.A && e.Control == true)
				{
					textResult.Focus();
					textResult.SelectAll();
				}
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.MainForm_KeyDown", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void textSqlQuery_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// CTRL+A in sql query
				if (e.KeyCode == Keys.A && e.Control == true)
				{
					textSqlQuery.Focus();
					textSqlQuery.SelectAll();
				}
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.textSqlQuery_KeyDown", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void comboSQLServer_DropDown(object sender, System.EventArgs e)
		{
			try
			{
				// Searches the network on every drop-down, but only in Remote mode. A null or
				// empty result leaves the list empty and says so in the status bar.
				if (radioRemote.Checked)
				{
					this.Cursor = Cursors.WaitCursor;
					comboSQLServer.Items.Clear();
					string[] saServer = SQLLocator.GetServers();

					if ((saServer != null) && (saServer.Length > 0))
					{
						comboSQLServer.Items.AddRange(saServer);
					}
					else
					{
						statusBarPanel1.Text = "No SQL-Servers found in the Network.";
					}
					this.Cursor = Cursors.Default;
				}
			}
			catch(Exception ex)
			{
				RA.Common.Logging.Log("Main.comboSQLServer_DropDown", ex.Message + " " + ex.StackTrace, Tools.GetLogFile());
				System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}
	}
}
