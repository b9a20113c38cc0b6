/*
 * Builds the main window of a desktop tool that exports tables from a SQL Server database to CSV,
 * and acts as the IScripterView the progress dialog reads its options from. At load, saved
 * settings are applied first; a server given on the command line overrides them and can start the
 * export and close the form with no user input. With no server known, two local instances are
 * probed on pool threads, and the first that answers becomes the connection. The database list is
 * cached and refiltered locally, and each refresh reapplies the remembered database and table
 * selections. Settings are saved when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SqlScripDBLogic;
using SqlScripDBLogic.Beta;
using SqlScripter.BusinessLogic;
using SqlScripter.Properties;
using SqlScripter.com.obsatra.ads;

namespace SqlScripter {
  public class ScripterForm : System.Windows.Forms.Form, IScripterView {

    public ScripterForm() {
      InitializeComponent();
      InitializeAppTitle();
    }

    public AppSettingsParser Settings { get; set; }

    /// <summary>
    /// Databases last read from the server, kept so toggling the system-database checkbox can
    /// refilter without another query; null until the first successful read.
    /// </summary>
    private List<string> _databaseCache;

    public delegate void RefreshDatabasesDelegate();

    /// <summary>
    /// Tables to re-check after the table list is rebuilt; SetSelectedTables reapplies it on each
    /// RefreshDatabases.
    /// </summary>
    private List<string> _selectedTables = new List<string>();

    /// <summary>
    /// The getter reads the live checked items, while the setter also stores the list so it
    /// survives later list rebuilds, even when it is set before any tables are loaded.
    /// </summary>
    public List<string> SelectedTables {
      get {
        var selectedTables = new List<string>();

        if (uxChLstBoxTables.CheckedItems != null)
          for (int i = 0; i < uxChLstBoxTables.CheckedItems.Count; i++)
            selectedTables.Add(uxChLstBoxTables.CheckedItems[i].ToString());

        return selectedTables;
      }
      set {
        _selectedTables = value;
        SetSelectedTables(value);
      }
    }

    public SqlServerInfo SqlInfo { get; set; }

    public string ConnectionString {
      // Combines the current server info with the chosen database, so it reflects whatever SqlInfo
      // and SelectedDatabase hold at the moment of reading.
      get { return SQL.GetConnectionString(SqlInfo, SelectedDatabase); }
    }

    public string SelectedDatabase { get; protected set; }

    /// <summary>
    /// One-shot flag from the command line: the next SetSelectedTables checks every table instead
    /// of matching names, then clears it.
    /// </summary>
    private bool _selectAllTables;

    /// <summary>
    /// Serializes the two PingSqlServer probes so only one can claim SqlInfo.
    /// </summary>
    private readonly object _pingLock = new object();

    public string AppTitle { get; private set; }

    public int FilePartSize {
      // Converts the megabyte count to bytes, e.g. the default 10 gives 10 * 1024 * 1024 =
      // 10485760; the 1 to 1000 range keeps the result within int.
      get { return Convert.ToInt32(uxNumericUpDownSplitFilesSize.Value * 1024 * 1024); }
    }

    public TablesScriptMode TablesMode {
      // Returns None only if no radio button is checked.
      get {
        if (uxRBtnBoth.Checked)
          return TablesScriptMode.StructureAndData;
        if (uxRBtnStructure.Checked)
          return TablesScriptMode.Structure;
        if (uxRBtnData.Checked)
          return TablesScriptMode.Data;

        return TablesScriptMode.None;
      }
      // Setting None matches no case, so the previously checked radio button stays checked.
      set {
        switch (value) {
          case TablesScriptMode.Structure:
            uxRBtnStructure.Checked = true;
            break;
          case TablesScriptMode.Data:
            uxRBtnData.Checked = true;
            break;
          case TablesScriptMode.StructureAndData:
            uxRBtnBoth.Checked = true;
            break;
        }
      }
    }

    public TableDataActionType TableDataAction {
      get { return TableDataActionType.None; }
    }

    public TableStructureActionType TableStructureAction {
      get { return TableStructureActionType.None; }
    }

    public DatabaseStructureActionType DatabaseStructureAction {
      get { return DatabaseStructureActionType.None; }
    }

    public string CsvOutputDirectory {
      // Trimmed so stray spaces typed around the path are not passed on.
      get { return txtCSVFolder.Text.Trim(); }
      set { txtCSVFolder.Text = value; }
    }

    public CsvOption CsvOption { get; set; }

    //automatically close the app after finishing
    public bool ExitWhenFinish { get; private set; }

    //Target sql output file
    public string SqlOutputFile { get; private set; }

    public SqlOption SqlOption { get; set; }

    public ScripterMode Mode {
      get { return ScripterMode.Csv; }
    }

    public int DatabaseTimeout {
      get { return 600000; }
    }

    #region Events

    private void InitializeAppTitle() {
      // Indexes [0] of the title attributes, so the assembly must carry an AssemblyTitleAttribute;
      // AppTitle becomes the caption of every message box even after OnLoad replaces the window
      // text.
      AppTitle = ((AssemblyTitleAttribute)
                              Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0]).
                              Title;
      Text = AppTitle;
    }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);

      try {

        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        this.Text = string.Format("SQL to Excel {0}.{1}.{2}", version.Major, version.Minor, version.Build);

        Settings = new AppSettingsParser();
        // Saved settings are applied first so command-line values below can override them.
        LoadSettings(Settings);

        CommandLineParser cmdLineParser = new CommandLineParser();

        // The command line counts as supplied only when it names a server; otherwise the settings
        // branch is used.
        if (cmdLineParser.ServerInfo != null && !string.IsNullOrEmpty(cmdLineParser.ServerInfo.Server)) {
          SqlInfo = cmdLineParser.ServerInfo;
          SelectedDatabase = cmdLineParser.DatabaseName;
          // With "all tables" the flag defers checking until the table list exists; otherwise the
          // names are stored for the next refresh.
          if (cmdLineParser.ScriptAllTables)
            _selectAllTables = true;
          else
            SelectedTables = cmdLineParser.Tables;
          TablesMode = cmdLineParser.TablesMode;
          // An empty output path falls back to a fixed file name.
          SqlOutputFile = string.IsNullOrEmpty(cmdLineParser.OutputPath) ? @"C:\temp.sql" : cmdLineParser.OutputPath;
          CsvOutputDirectory = cmdLineParser.OutputPath;
          Visible = !cmdLineParser.HideWindow;
          ExitWhenFinish = cmdLineParser.ExitWhenFinish;

          // Loads databases and reapplies selections now, so a command-line export can run before
          // the form is ever shown.
          RefreshDatabases();
          if (cmdLineParser.RunScripting)
            RunScripting();
        } else {
          Settings = new AppSettingsParser();
          SqlInfo = Settings.ServerInfo;
          SelectedDatabase = Settings.DatabaseName;
          SelectedTables = Settings.Tables;
          TablesMode = Settings.TablesMode;
          SqlOutputFile = string.IsNullOrEmpty(Settings.OutputPath) ? @"C:\temp.sql" : Settings.OutputPath;
        }
      } catch (Exception ex) {
        // Any load failure leaves the output file on the first logical drive, e.g. "C:\" +
        // "temp.sql".
        SqlOutputFile = Environment.GetLogicalDrives()[0] + "temp.sql";
        MessageBox.Show(ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

    }

    protected override void OnShown(EventArgs e) {
      base.OnShown(e);

      // With no server known, both local instance names are probed in parallel; PingSqlServer lets
      // only the first reachable one take effect.
      if (SqlInfo == null || string.IsNullOrEmpty(SqlInfo.Server)) {
        ThreadPool.QueueUserWorkItem(PingSqlServer, ".");
        ThreadPool.QueueUserWorkItem(PingSqlServer, @".\SQLEXPRESS");
      } else
        RefreshDatabases();
    }

    protected override void OnClosed(EventArgs e) {
      base.OnClosed(e);
      // Persists whatever the form holds at close, including the live checked tables read through
      // SelectedTables.
      SaveSettings(Settings);
    }

    private void RefreshTablesList() {
      RefreshTablesList(SelectedDatabase);
    }

    /// <summary>
    /// An empty name clears the list instead of querying; on failure the error is shown and the
    /// list keeps whatever it held before.
    /// </summary>
    private void RefreshTablesList(string dbName) {
      Cursor cursor = Cursor;
      Cursor = Cursors.WaitCursor;
      try {
        // BeginUpdate/EndUpdate batch the redraw, and the finally ensures EndUpdate runs even if
        // the query throws.
        uxChLstBoxTables.BeginUpdate();
        if (string.IsNullOrEmpty(dbName)) {
          uxChLstBoxTables.Items.Clear();
        } else {
          List<string> tables = SQL.GetDatabaseTables(SqlInfo, dbName);
          uxChLstBoxTables.Items.Clear();
          foreach (string table in tables)
            uxChLstBoxTables.Items.Add(table);
        }
      } catch (Exception ex) {
        MessageBox.Show(string.Format(Strings.CanTRetrieveDBTables, ex.Message), AppTitle, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      } finally {
        uxChLstBoxTables.EndUpdate();
      }

      Cursor = cursor;
    }

    private void uxLnkLbl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      Process.Start("http://tools.example/faq/");
    }

    private void uxLnkLblObsaTra_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      Process.Start("http://vendor.example/");
    }

    /// <summary>
    /// Runs on every selection change, including programmatic ones; it enables the option controls
    /// only while a database is selected, reloads its tables and checks them all, and callers that
    /// want a saved table choice must reapply it afterwards.
    /// </summary>
    private void DatabaseSelectionChanged(object sender, EventArgs e) {
      if (dbListBox.SelectedItem != null)
        SelectedDatabase = dbListBox.SelectedItem.ToString();

      CheckControlsEnabling(dbListBox.SelectedIndex > -1);
      RefreshTablesList();
      CheckAllTables(true);
    }

    private void CheckControlsEnabling(bool isEnabled) {
      uxNumericUpDownSplitFilesSize.Enabled = isEnabled;
      uxLnkLblAll.Enabled = isEnabled;
      uxLnkLblNone.Enabled = isEnabled;
      uxRBtnBoth.Enabled = isEnabled;
      uxRBtnData.Enabled = isEnabled;
      uxRBtnStructure.Enabled = isEnabled;
      uxChLstBoxTables.Enabled = isEnabled;
      uxLblSelectTables.Enabled = isEnabled;
    }

    private void CheckAllTables(bool isChecked) {
      uxChLstBoxTables.BeginUpdate();
      for (int i = 0; i < uxChLstBoxTables.Items.Count; i++)
        uxChLstBoxTables.SetItemChecked(i, isChecked);
      uxChLstBoxTables.EndUpdate();
    }

    private void uxLnkLblAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      CheckAllTables(true);
    }

    private void uxLnkLblNone_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      CheckAllTables(false);
    }

    private void uxBtnGenerateScript_Click(object sender, EventArgs e) {
      // The export needs a database; without one it stops before any dialog opens.
      if (dbListBox.SelectedItem == null) {
        MessageBox.Show("Select a database for exporting", AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      RunScripting();
    }

    /// <summary>
    /// The dialog receives this form and runs modally, so control returns here only after the
    /// export dialog closes.
    /// </summary>
    private void RunScripting() {

      if (Mode == ScripterMode.Csv) {
        using (var csvProgressDlg = new CsvScriptingProgressDialog(this)) {
          csvProgressDlg.ShowDialog();
        }
      }

      if (ExitWhenFinish)
        Close();
    }

    /// <summary>
    /// Runs on a thread-pool thread with the instance name as state and tries integrated security
    /// against it.
    /// </summary>
    public void PingSqlServer(object state) {
      string msg = string.Empty;
      var sqlServerInfo = new SqlServerInfo() { IntegratedSecurity = true, Server = state.ToString() };

      //if it is a valid sql, let's populate dbs
      if (SQL.TestConnection(sqlServerInfo, ref msg, true)) {
        //but only make it the default one if it's empty
        lock (_pingLock) {
          // Checked again under the lock so a slower second probe cannot replace a server the
          // first already set.
          if (SqlInfo == null || string.IsNullOrEmpty(SqlInfo.Server)) {
            SqlInfo = sqlServerInfo;
            // Invoke marshals the refresh onto the UI thread and blocks until it finishes, so the
            // lock is held for the whole refresh.
            Invoke(new RefreshDatabasesDelegate(RefreshDatabases));
          }
        }
      }
    }

    /// <summary>
    /// Order matters: the list must be rebuilt before the database can be reselected, and
    /// reselecting fires DatabaseSelectionChanged, which checks all tables, so the saved tables are
    /// applied last to override that.
    /// </summary>
    public void RefreshDatabases() {
      RefreshDbList(true);

      SetSelectedDatabase();
      SetSelectedTables(_selectedTables);
    }

    private void SetSelectedDatabase() {
      bool dbFound = false;
      // Setting SelectedIndex raises SelectedIndexChanged, which reloads the table list for the
      // matching database.
      if (!string.IsNullOrEmpty(SelectedDatabase)) {
        for (int i = 0; i < dbListBox.Items.Count; i++) {
          if (SelectedDatabase == dbListBox.Items[i].ToString()) {
            dbListBox.SelectedIndex = i;
            dbFound = true;
          }
        }
      }

      // An unknown or empty name clears the selection, and the handler is called by hand so the
      // table list is emptied and the option controls disabled, because setting the index may not
      // raise the event.
      if (!dbFound) {
        dbListBox.SelectedIndex = -1;
        SelectedDatabase = string.Empty;
        DatabaseSelectionChanged(dbListBox, EventArgs.Empty);
      }
    }

    private void SetSelectedTables(IEnumerable<string> selectedTables) {
      //regardless it's empty or not do an initial check all or none
      for (int i = 0; i < uxChLstBoxTables.Items.Count; i++) {
        // Resets every item to the flag value, so with the flag off all checks are cleared before
        // matching names are rechecked.
        uxChLstBoxTables.SetItemChecked(i, _selectAllTables);
      }

      //but also uncheck any spare ones if it's not select all
      if (_selectAllTables) {
        // Clears the flag and records the now fully checked list, so later refreshes check these
        // tables by name.
        _selectAllTables = false;
        _selectedTables = SelectedTables; //kept checked by a later refresh
        return;
      }

      // Matches names exactly; names with no matching item are ignored, and duplicates simply
      // check the same item twice.
      if (uxChLstBoxTables.Items != null)
        for (int i = 0; i < uxChLstBoxTables.Items.Count; i++)
          foreach (string table in selectedTables)
            if (table == uxChLstBoxTables.Items[i].ToString())
              uxChLstBoxTables.SetItemChecked(i, true);
    }

    private void linkLblCSVOptions_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // The dialog receives the current CsvOption object.
      using (var csvDialog = new CsvOptionsDialog(CsvOption))
        csvDialog.ShowDialog();
    }

    private void bOpenFolderForCSV_Click(object sender, EventArgs e) {
      // Starts the browser at the typed folder and keeps the text unchanged on cancel.
      csvFolderDialog.SelectedPath = txtCSVFolder.Text;
      if (csvFolderDialog.ShowDialog() == DialogResult.OK) {
        CsvOutputDirectory = csvFolderDialog.SelectedPath;
      }
    }

    /// <summary>
    /// SelectedTables is set here before any tables are listed, so it only stores the names for a
    /// later RefreshDatabases.
    /// </summary>
    private void LoadSettings(SettingsParser settings) {
      SqlInfo = settings.ServerInfo;
      CsvOption = settings.CsvOptions;
      SqlOption = settings.SqlOptions;

      SelectedDatabase = settings.DatabaseName;
      SelectedTables = settings.Tables;
      TablesMode = settings.TablesMode;
      SqlOutputFile = string.IsNullOrEmpty(settings.OutputPath) ? @"C:\temp.sql" : settings.OutputPath;

    }

    /// <summary>
    /// Copies each form value back into the parser before writing it, so every field saved reflects
    /// the form at close.
    /// </summary>
    private void SaveSettings(AppSettingsParser settings) {
      settings.DatabaseName = SelectedDatabase;
      settings.OutputPath = SqlOutputFile;
      settings.TablesMode = TablesMode;
      settings.ServerInfo = SqlInfo;
      settings.CsvOptions = CsvOption;
      settings.SqlOptions = SqlOption;
      settings.Tables = SelectedTables;

      settings.SaveSettings();
    }

    #region Logic

    private void uxBtnConnectSQL_Click(object sender, EventArgs e) {
      ConnectSQL();
    }

    private void ConnectSQL() {
      // Only an OK result replaces SqlInfo and forces a fresh database query; cancelling keeps the
      // current connection and list.
      using (var sqlConnectForm = new SqlConnectDialog(SqlInfo)) {
        if (sqlConnectForm.ShowDialog() == DialogResult.OK) {
          SqlInfo = sqlConnectForm.SqlInfo;
          RefreshDbList(true);
        }
      }
    }

    /// <summary>
    /// With clearCache false an existing cache is reused; the server is queried only when asked or
    /// when nothing has been cached yet.
    /// </summary>
    private void RefreshDbList(bool clearCache) { 
      if (clearCache || _databaseCache == null) {
        Cursor cursor = Cursor;
        Cursor = Cursors.WaitCursor;
        try {
          // An empty server name skips the query and leaves any previous cache in place.
          if (!string.IsNullOrEmpty(SqlInfo.Server))
            _databaseCache = SQL.GetDatabases(SqlInfo);
        } catch (Exception ex) {
          MessageBox.Show(string.Format(Strings.CanTRetrieveDatabases, ex.Message), AppTitle, MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        } finally {
          Cursor = cursor;
        }
      }

      if (_databaseCache != null) {
        try {
          dbListBox.BeginUpdate();
          try {
            dbListBox.Items.Clear();
            foreach (string db in _databaseCache)
              if (uxChbxShowSystemDB.Checked || !SQL.IsSystemDb(db))
                dbListBox.Items.Add(db);

          } finally {
            dbListBox.EndUpdate();
          }
        } catch (Exception ex) {
          MessageBox.Show(string.Format(Strings.CanTRetrieveDatabases, ex.Message), AppTitle, MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
      }
    }

    private void uxChbxShowSystemDB_CheckedChanged(object sender, EventArgs e) {
      // Refilters from the cache without a server round trip, then reselects because clearing the
      // items drops the selection.
      RefreshDbList(false);
      SetSelectedDatabase();
    }
    #endregion #Logic

    private void dbListBox_SelectedIndexChanged(object sender, EventArgs e) {
      DatabaseSelectionChanged(sender, e);
    }

    #endregion

    /// <summary>
    /// Fetches the banner content off the UI thread so a slow or failing service never delays the
    /// form.
    /// </summary>
    private void ScripterForm_Shown(object sender, EventArgs e) {

      var w = new BackgroundWorker();
      w.DoWork += (o, args) => {
        // The worker runs only when given a non-empty argument; any exception turns into a null
        // result, which the completion handler treats as nothing to show.
        if (!String.IsNullOrEmpty(args.Argument as String)) {
          try {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            var advertisementService = new AdvertisementService();
            args.Result = advertisementService.GetAdvertInfo(GetUserId(), "Sql2Excel");
          }
          catch (Exception) {
            args.Result = null;
          }
        }
      };

      // Runs back on the UI thread, so it can touch the banner controls directly.
      w.RunWorkerCompleted += (o, args) => {
        var info = args.Result as AdvertInfo;

        advPanel.SuspendLayout();
        try
        {
          // Without a result the banner is hidden entirely.
          if(info == null)
          {
            advPanel.Visible = false;
            advImage.Visible = false;
            return;
          }

          // The link area is cleared first and set again only after the new text is assigned, so
          // it is applied to the new text.
          advLinkLabel.LinkArea = new System.Windows.Forms.LinkArea();
          advImage.Visible = advPanel.Visible = info.Visible;
          // An empty image location falls back to the picture box's initial image.
          if (!String.IsNullOrEmpty(info.ImageLocation))
            advImage.ImageLocation = info.ImageLocation;
          else
            advImage.Image = advImage.InitialImage;

          advLinkLabel.Text = info.Text;

          // The target is kept in Tag and read back by advLinkLabel_LinkClicked.
          advLinkLabel.Tag = info.LinkTo;

          advLinkLabel.LinkArea = new LinkArea(info.LinkAreaStart, info.LinkAreaLength);
        }
        finally
        {
          advPanel.ResumeLayout();
        }
      };
      w.RunWorkerAsync("Sql2Excel");
    }

    private static String GetUserId() {
      return "00000000-0000-0000-0000-000000000000";
    }

    private void advLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // Opens the target only when it parses as an absolute http or https URI; anything else is
      // ignored without a message.
      string uri = (sender as LinkLabel).Tag as string;
      Uri target;
      if (!String.IsNullOrEmpty(uri)
          && Uri.TryCreate(uri, UriKind.Absolute, out target)
          && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)) {
        try {
          Process.Start(target.AbsoluteUri);
        }
        catch (Exception exp) {
          // A failure to start the browser is reported instead of crashing the click handler.
          MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

      }
    }

    private void ScripterForm_Load(object sender, EventArgs e) {
      // Blanks the designer text so nothing shows in the banner until the background fetch
      // completes.
      advLinkLabel.Text = String.Empty;
    }

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.CheckBox uxChbxShowSystemDB;
    private System.Windows.Forms.NumericUpDown uxNumericUpDownSplitFilesSize;
    private System.Windows.Forms.Label uxLblSplitFiles;
    private System.Windows.Forms.Label uxLblMB;
    private System.Windows.Forms.RadioButton uxRBtnBoth;
    private System.Windows.Forms.RadioButton uxRBtnData;
    private System.Windows.Forms.RadioButton uxRBtnStructure;
    private System.Windows.Forms.CheckedListBox uxChLstBoxTables;
    private System.Windows.Forms.Button uxBtnConnectSQL;
    private System.Windows.Forms.SaveFileDialog uxSaveFileDialogOutputFile;
    private System.Windows.Forms.Label uxLblSelectTables;
    private System.Windows.Forms.LinkLabel uxLnkLblAll;
    private System.Windows.Forms.LinkLabel uxLnkLblNone;
    private System.Windows.Forms.FolderBrowserDialog csvFolderDialog;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.ListBox dbListBox;
    private System.Windows.Forms.Panel advPanel;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
    private System.Windows.Forms.PictureBox advImage;
    private System.Windows.Forms.LinkLabel advLinkLabel;
    private System.Windows.Forms.TextBox txtCSVFolder;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button bOpenFolderForCSV;
    private System.Windows.Forms.LinkLabel lnkCsvOptions;
    private System.Windows.Forms.Button uxBtnGenerateScript;

    /// <summary>
    /// Disposes the designer container, which owns the tooltip, along with the form.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout; the split size ranges from 1 to 1000 and defaults to 10, "Both" starts
    /// checked, and the controls CheckControlsEnabling toggles, apart from the select-tables label,
    /// start disabled until a database is selected.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScripterForm));
      this.uxChbxShowSystemDB = new System.Windows.Forms.CheckBox();
      this.uxNumericUpDownSplitFilesSize = new System.Windows.Forms.NumericUpDown();
      this.uxLblSplitFiles = new System.Windows.Forms.Label();
      this.uxLblMB = new System.Windows.Forms.Label();
      this.uxRBtnBoth = new System.Windows.Forms.RadioButton();
      this.uxRBtnData = new System.Windows.Forms.RadioButton();
      this.uxRBtnStructure = new System.Windows.Forms.RadioButton();
      this.uxChLstBoxTables = new System.Windows.Forms.CheckedListBox();
      this.uxBtnConnectSQL = new System.Windows.Forms.Button();
      this.uxSaveFileDialogOutputFile = new System.Windows.Forms.SaveFileDialog();
      this.uxLblSelectTables = new System.Windows.Forms.Label();
      this.uxLnkLblAll = new System.Windows.Forms.LinkLabel();
      this.uxLnkLblNone = new System.Windows.Forms.LinkLabel();
      this.csvFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.dbListBox = new System.Windows.Forms.ListBox();
      this.advPanel = new System.Windows.Forms.Panel();
      this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
      this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
      this.advImage = new System.Windows.Forms.PictureBox();
      this.advLinkLabel = new System.Windows.Forms.LinkLabel();
      this.txtCSVFolder = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.bOpenFolderForCSV = new System.Windows.Forms.Button();
      this.lnkCsvOptions = new System.Windows.Forms.LinkLabel();
      this.uxBtnGenerateScript = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.uxNumericUpDownSplitFilesSize)).BeginInit();
      this.advPanel.SuspendLayout();
      this.tableLayoutPanel8.SuspendLayout();
      this.flowLayoutPanel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.advImage)).BeginInit();
      this.SuspendLayout();
      // 
      // uxChbxShowSystemDB
      // 
      this.uxChbxShowSystemDB.AutoSize = true;
      this.uxChbxShowSystemDB.Location = new System.Drawing.Point(12, 666);
      this.uxChbxShowSystemDB.Name = "uxChbxShowSystemDB";
      this.uxChbxShowSystemDB.Size = new System.Drawing.Size(144, 17);
      this.uxChbxShowSystemDB.TabIndex = 1;
      this.uxChbxShowSystemDB.Text = "Show System Databases";
      this.uxChbxShowSystemDB.UseVisualStyleBackColor = true;
      this.uxChbxShowSystemDB.CheckedChanged += new System.EventHandler(this.uxChbxShowSystemDB_CheckedChanged);
      // 
      // uxNumericUpDownSplitFilesSize
      // 
      this.uxNumericUpDownSplitFilesSize.Enabled = false;
      this.uxNumericUpDownSplitFilesSize.Location = new System.Drawing.Point(78, 693);
      this.uxNumericUpDownSplitFilesSize.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
      this.uxNumericUpDownSplitFilesSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      this.uxNumericUpDownSplitFilesSize.Name = "uxNumericUpDownSplitFilesSize";
      this.uxNumericUpDownSplitFilesSize.Size = new System.Drawing.Size(43, 20);
      this.uxNumericUpDownSplitFilesSize.TabIndex = 18;
      this.uxNumericUpDownSplitFilesSize.Value = new decimal(new int[] { 10, 0, 0, 0 });
      // 
      // uxLblSplitFiles
      // 
      this.uxLblSplitFiles.AutoSize = true;
      this.uxLblSplitFiles.Location = new System.Drawing.Point(17, 695);
      this.uxLblSplitFiles.Name = "uxLblSplitFiles";
      this.uxLblSplitFiles.Size = new System.Drawing.Size(52, 13);
      this.uxLblSplitFiles.TabIndex = 17;
      this.uxLblSplitFiles.Text = "Files over";
      // 
      // uxLblMB
      // 
      this.uxLblMB.AutoSize = true;
      this.uxLblMB.Location = new System.Drawing.Point(123, 697);
      this.uxLblMB.Name = "uxLblMB";
      this.uxLblMB.Size = new System.Drawing.Size(76, 13);
      this.uxLblMB.TabIndex = 19;
      this.uxLblMB.Text = "MB will be split";
      // 
      // uxRBtnBoth
      // 
      this.uxRBtnBoth.AutoSize = true;
      this.uxRBtnBoth.Checked = true;
      this.uxRBtnBoth.Enabled = false;
      this.uxRBtnBoth.Location = new System.Drawing.Point(140, 719);
      this.uxRBtnBoth.Name = "uxRBtnBoth";
      this.uxRBtnBoth.Size = new System.Drawing.Size(47, 17);
      this.uxRBtnBoth.TabIndex = 7;
      this.uxRBtnBoth.TabStop = true;
      this.uxRBtnBoth.Text = "Both";
      this.uxRBtnBoth.UseVisualStyleBackColor = true;
      // 
      // uxRBtnData
      // 
      this.uxRBtnData.AutoSize = true;
      this.uxRBtnData.Enabled = false;
      this.uxRBtnData.Location = new System.Drawing.Point(86, 719);
      this.uxRBtnData.Name = "uxRBtnData";
      this.uxRBtnData.Size = new System.Drawing.Size(48, 17);
      this.uxRBtnData.TabIndex = 6;
      this.uxRBtnData.Text = "Data";
      this.uxRBtnData.UseVisualStyleBackColor = true;
      // 
      // uxRBtnStructure
      // 
      this.uxRBtnStructure.AutoSize = true;
      this.uxRBtnStructure.Enabled = false;
      this.uxRBtnStructure.Location = new System.Drawing.Point(9, 719);
      this.uxRBtnStructure.Name = "uxRBtnStructure";
      this.uxRBtnStructure.Size = new System.Drawing.Size(68, 17);
      this.uxRBtnStructure.TabIndex = 5;
      this.uxRBtnStructure.Text = "Structure";
      this.uxRBtnStructure.UseVisualStyleBackColor = true;
      // 
      // uxChLstBoxTables
      // 
      this.uxChLstBoxTables.CheckOnClick = true;
      this.uxChLstBoxTables.Enabled = false;
      this.uxChLstBoxTables.FormattingEnabled = true;
      this.uxChLstBoxTables.IntegralHeight = false;
      this.uxChLstBoxTables.Location = new System.Drawing.Point(238, 87);
      this.uxChLstBoxTables.Name = "uxChLstBoxTables";
      this.uxChLstBoxTables.Size = new System.Drawing.Size(210, 238);
      this.uxChLstBoxTables.TabIndex = 4;
      // 
      // uxBtnConnectSQL
      // 
      this.uxBtnConnectSQL.Image = ((System.Drawing.Image)(resources.GetObject("uxBtnConnectSQL.Image")));
      this.uxBtnConnectSQL.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.uxBtnConnectSQL.Location = new System.Drawing.Point(11, 54);
      this.uxBtnConnectSQL.Name = "uxBtnConnectSQL";
      this.uxBtnConnectSQL.Size = new System.Drawing.Size(212, 27);
      this.uxBtnConnectSQL.TabIndex = 0;
      this.uxBtnConnectSQL.Text = "Connect to SQL Server";
      this.uxBtnConnectSQL.UseVisualStyleBackColor = true;
      this.uxBtnConnectSQL.Click += new System.EventHandler(this.uxBtnConnectSQL_Click);
      // 
      // uxSaveFileDialogOutputFile
      // 
      this.uxSaveFileDialogOutputFile.DefaultExt = "sql";
      this.uxSaveFileDialogOutputFile.OverwritePrompt = false;
      // 
      // uxLblSelectTables
      // 
      this.uxLblSelectTables.AutoSize = true;
      this.uxLblSelectTables.Location = new System.Drawing.Point(235, 68);
      this.uxLblSelectTables.Name = "uxLblSelectTables";
      this.uxLblSelectTables.Size = new System.Drawing.Size(68, 13);
      this.uxLblSelectTables.TabIndex = 8;
      this.uxLblSelectTables.Text = "Select tables";
      // 
      // uxLnkLblAll
      // 
      this.uxLnkLblAll.AutoSize = true;
      this.uxLnkLblAll.Enabled = false;
      this.uxLnkLblAll.Location = new System.Drawing.Point(306, 68);
      this.uxLnkLblAll.Name = "uxLnkLblAll";
      this.uxLnkLblAll.Size = new System.Drawing.Size(18, 13);
      this.uxLnkLblAll.TabIndex = 2;
      this.uxLnkLblAll.TabStop = true;
      this.uxLnkLblAll.Text = "All";
      this.uxLnkLblAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uxLnkLblAll_LinkClicked);
      // 
      // uxLnkLblNone
      // 
      this.uxLnkLblNone.AutoSize = true;
      this.uxLnkLblNone.Enabled = false;
      this.uxLnkLblNone.Location = new System.Drawing.Point(324, 68);
      this.uxLnkLblNone.Name = "uxLnkLblNone";
      this.uxLnkLblNone.Size = new System.Drawing.Size(33, 13);
      this.uxLnkLblNone.TabIndex = 3;
      this.uxLnkLblNone.TabStop = true;
      this.uxLnkLblNone.Text = "None";
      this.uxLnkLblNone.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uxLnkLblNone_LinkClicked);
      // 
      // dbListBox
      // 
      this.dbListBox.FormattingEnabled = true;
      this.dbListBox.Location = new System.Drawing.Point(12, 87);
      this.dbListBox.Name = "dbListBox";
      this.dbListBox.Size = new System.Drawing.Size(210, 238);
      this.dbListBox.TabIndex = 1;
      this.dbListBox.SelectedIndexChanged += new System.EventHandler(this.dbListBox_SelectedIndexChanged);
      // 
      // advPanel
      // 
      this.advPanel.AutoSize = true;
      this.advPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.advPanel.Controls.Add(this.tableLayoutPanel8);
      this.advPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.advPanel.Location = new System.Drawing.Point(0, 0);
      this.advPanel.Name = "advPanel";
      this.advPanel.Padding = new System.Windows.Forms.Padding(12, 9, 12, 3);
      this.advPanel.Size = new System.Drawing.Size(460, 48);
      this.advPanel.TabIndex = 68;
      // 
      // tableLayoutPanel8
      // 
      this.tableLayoutPanel8.AutoSize = true;
      this.tableLayoutPanel8.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanel8.BackColor = System.Drawing.Color.FromArgb(175, 245, 168);
      this.tableLayoutPanel8.ColumnCount = 3;
      this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel8.Controls.Add(this.flowLayoutPanel2, 1, 0);
      this.tableLayoutPanel8.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel8.Location = new System.Drawing.Point(12, 9);
      this.tableLayoutPanel8.MinimumSize = new System.Drawing.Size(0, 36);
      this.tableLayoutPanel8.Name = "tableLayoutPanel8";
      this.tableLayoutPanel8.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
      this.tableLayoutPanel8.RowCount = 1;
      this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel8.Size = new System.Drawing.Size(436, 36);
      this.tableLayoutPanel8.TabIndex = 0;
      // 
      // flowLayoutPanel2
      // 
      this.flowLayoutPanel2.AutoSize = true;
      this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.flowLayoutPanel2.Controls.Add(this.advImage);
      this.flowLayoutPanel2.Controls.Add(this.advLinkLabel);
      this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanel2.Location = new System.Drawing.Point(152, 2);
      this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
      this.flowLayoutPanel2.Name = "flowLayoutPanel2";
      this.flowLayoutPanel2.Size = new System.Drawing.Size(131, 34);
      this.flowLayoutPanel2.TabIndex = 0;
      this.flowLayoutPanel2.WrapContents = false;
      // 
      // advImage
      // 
      this.advImage.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.advImage.BackColor = System.Drawing.Color.Transparent;
      this.advImage.ErrorImage = ((System.Drawing.Image)(resources.GetObject("advImage.ErrorImage")));
      this.advImage.Image = ((System.Drawing.Image)(resources.GetObject("advImage.Image")));
      this.advImage.ImageLocation = "";
      this.advImage.InitialImage = ((System.Drawing.Image)(resources.GetObject("advImage.InitialImage")));
      this.advImage.Location = new System.Drawing.Point(3, 3);
      this.advImage.Name = "advImage";
      this.advImage.Size = new System.Drawing.Size(26, 26);
      this.advImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.advImage.TabIndex = 0;
      this.advImage.TabStop = false;
      this.advImage.Visible = false;
      // 
      // advLinkLabel
      // 
      this.advLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.advLinkLabel.AutoSize = true;
      this.advLinkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.advLinkLabel.Location = new System.Drawing.Point(35, 10);
      this.advLinkLabel.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
      this.advLinkLabel.Name = "advLinkLabel";
      this.advLinkLabel.Size = new System.Drawing.Size(93, 16);
      this.advLinkLabel.TabIndex = 1;
      this.advLinkLabel.TabStop = true;
      this.advLinkLabel.Text = "Use The Best!";
      this.advLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.advLinkLabel_LinkClicked);
      // 
      // txtCSVFolder
      // 
      this.txtCSVFolder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
      this.txtCSVFolder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
      this.txtCSVFolder.Location = new System.Drawing.Point(87, 339);
      this.txtCSVFolder.Name = "txtCSVFolder";
      this.txtCSVFolder.Size = new System.Drawing.Size(325, 20);
      this.txtCSVFolder.TabIndex = 48;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(9, 342);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(71, 13);
      this.label2.TabIndex = 52;
      this.label2.Text = "Output Folder";
      // 
      // bOpenFolderForCSV
      // 
      this.bOpenFolderForCSV.Image = ((System.Drawing.Image)(resources.GetObject("bOpenFolderForCSV.Image")));
      this.bOpenFolderForCSV.Location = new System.Drawing.Point(412, 337);
      this.bOpenFolderForCSV.Name = "bOpenFolderForCSV";
      this.bOpenFolderForCSV.Size = new System.Drawing.Size(37, 24);
      this.bOpenFolderForCSV.TabIndex = 49;
      this.bOpenFolderForCSV.UseVisualStyleBackColor = true;
      this.bOpenFolderForCSV.Click += new System.EventHandler(this.bOpenFolderForCSV_Click);
      // 
      // lnkCsvOptions
      // 
      this.lnkCsvOptions.AutoSize = true;
      this.lnkCsvOptions.Location = new System.Drawing.Point(9, 387);
      this.lnkCsvOptions.Name = "lnkCsvOptions";
      this.lnkCsvOptions.Size = new System.Drawing.Size(43, 13);
      this.lnkCsvOptions.TabIndex = 50;
      this.lnkCsvOptions.TabStop = true;
      this.lnkCsvOptions.Text = "Options";
      this.lnkCsvOptions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLblCSVOptions_LinkClicked);
      // 
      // uxBtnGenerateScript
      // 
      this.uxBtnGenerateScript.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
      this.uxBtnGenerateScript.Image = ((System.Drawing.Image)(resources.GetObject("uxBtnGenerateScript.Image")));
      this.uxBtnGenerateScript.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.uxBtnGenerateScript.Location = new System.Drawing.Point(237, 372);
      this.uxBtnGenerateScript.Name = "uxBtnGenerateScript";
      this.uxBtnGenerateScript.Size = new System.Drawing.Size(212, 42);
      this.uxBtnGenerateScript.TabIndex = 51;
      this.uxBtnGenerateScript.Text = "Generate CSV";
      this.uxBtnGenerateScript.UseVisualStyleBackColor = true;
      this.uxBtnGenerateScript.Click += new System.EventHandler(this.uxBtnGenerateScript_Click);
      // 
      // ScripterForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(460, 426);
      this.Controls.Add(this.txtCSVFolder);
      this.Controls.Add(this.advPanel);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.dbListBox);
      this.Controls.Add(this.bOpenFolderForCSV);
      this.Controls.Add(this.uxLnkLblNone);
      this.Controls.Add(this.lnkCsvOptions);
      this.Controls.Add(this.uxRBtnBoth);
      this.Controls.Add(this.uxBtnGenerateScript);
      this.Controls.Add(this.uxLnkLblAll);
      this.Controls.Add(this.uxLblSelectTables);
      this.Controls.Add(this.uxRBtnData);
      this.Controls.Add(this.uxRBtnStructure);
      this.Controls.Add(this.uxBtnConnectSQL);
      this.Controls.Add(this.uxChLstBoxTables);
      this.Controls.Add(this.uxLblMB);
      this.Controls.Add(this.uxLblSplitFiles);
      this.Controls.Add(this.uxNumericUpDownSplitFilesSize);
      this.Controls.Add(this.uxChbxShowSystemDB);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "ScripterForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "SQL to Excel";
      this.Load += new System.EventHandler(this.ScripterForm_Load);
      this.Shown += new System.EventHandler(this.ScripterForm_Shown);
      ((System.ComponentModel.ISupportInitialize)(this.uxNumericUpDownSplitFilesSize)).EndInit();
      this.advPanel.ResumeLayout(false);
      this.advPanel.PerformLayout();
      this.tableLayoutPanel8.ResumeLayout(false);
      this.tableLayoutPanel8.PerformLayout();
      this.flowLayoutPanel2.ResumeLayout(false);
      this.flowLayoutPanel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.advImage)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
