/*
 * Exports the selected tables to CSV on a background worker once the dialog is shown, and closes
 * when done or after the first error. Each table gets its own SeparateStream, which creates one
 * file per part, and a CsvDataScripter in plain-text mode.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using SqlScripDBLogic;
using SqlScripDBLogic.Beta;

namespace SqlScripter {
  //writes each selected table to CSV files named after it, in parts of FilePartSize bytes
  public class CsvScriptingProgressDialog : System.Windows.Forms.Form {
    private readonly IScripterView _view;

    public CsvScriptingProgressDialog(IScripterView view) {
      InitializeComponent();
      _view = view;
    }

    protected override void OnShown(EventArgs e) {
      base.OnShown(e);
      // Value is set to each table's index before that table starts, so the bar stays below
      // Maximum during the run.
      progressBar.Maximum = Math.Max(_view.SelectedTables.Count, 1);
      worker.RunWorkerAsync();
    }

    /// <summary>
    /// Runs on a worker thread, so controls are updated only through ReportProgress. An exception
    /// stops the loop and reaches RunWorkerCompleted as e.Error.
    /// </summary>
    private void worker_DoWork(object sender, DoWorkEventArgs e) {
      var helper = new SqlScriptHelper(_view.ConnectionString);
      for (int i = 0; i < _view.SelectedTables.Count; i++) {
        string tableName = _view.SelectedTables[i];
        worker.ReportProgress(i, tableName);

        SQLTable table = helper.GetTable(tableName);
        // Disposing the SeparateStream ends its last part and opens one first if nothing was
        // written, so every table gets at least one file.
        using (var stream = new SeparateStream(part => File.Create(PartFileName(tableName, part)), _view.FilePartSize, _view)) {
          var scripter = new CsvDataScripter(stream, table, _view.ConnectionString);
          scripter.Options.UsePlainText = true;
          scripter.Script();
        }
      }
    }

    private string PartFileName(string tableName, int part) {
      // The first part is named after the table alone and later ones are numbered from 2, giving
      // dbo.Orders.csv and then dbo.Orders_2.csv.
      return Path.Combine(_view.CsvOutputDirectory, tableName + (part > 0 ? "_" + (part + 1) : string.Empty) + ".csv");
    }

    private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
      progressBar.Value = e.ProgressPercentage;
      lblTable.Text = string.Format("Exporting {0}", e.UserState);
    }

    private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      if (e.Error != null)
        MessageBox.Show(e.Error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
      Close();
    }

    #region Windows Form Designer generated code

    private System.Windows.Forms.Label lblTable;
    private System.Windows.Forms.ProgressBar progressBar;
    private System.ComponentModel.BackgroundWorker worker;

    private void InitializeComponent() {
      this.lblTable = new System.Windows.Forms.Label();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.worker = new System.ComponentModel.BackgroundWorker();
      this.SuspendLayout();
      // 
      // lblTable
      // 
      this.lblTable.AutoSize = true;
      this.lblTable.Location = new System.Drawing.Point(12, 12);
      this.lblTable.Name = "lblTable";
      this.lblTable.Text = "Exporting";
      // 
      // progressBar
      // 
      this.progressBar.Location = new System.Drawing.Point(12, 35);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(340, 20);
      this.progressBar.TabIndex = 0;
      // 
      // worker
      // 
      this.worker.WorkerReportsProgress = true;
      this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
      this.worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.worker_ProgressChanged);
      this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
      // 
      // CsvScriptingProgressDialog
      // 
      this.ClientSize = new System.Drawing.Size(364, 70);
      this.ControlBox = false;
      this.Controls.Add(this.lblTable);
      this.Controls.Add(this.progressBar);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "CsvScriptingProgressDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Generating CSV";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
