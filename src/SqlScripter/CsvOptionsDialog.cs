/*
 * Lets the user edit a CsvOption in place. The constructor copies its separator and header flag
 * onto the controls. Only OK writes them back, so Cancel leaves the object unchanged.
 */
using System;
using System.Windows.Forms;
using SqlScripDBLogic.Beta;

namespace SqlScripter {
  public class CsvOptionsDialog : System.Windows.Forms.Form {
    private readonly CsvOption _csvOption;

    public CsvOptionsDialog(CsvOption csvOption) {
      InitializeComponent();
      _csvOption = csvOption;
      // The comma button stands for CsvSeparator.Quote.
      rbComma.Checked = csvOption.Separator == CsvSeparator.Quote;
      rbSemicolon.Checked = csvOption.Separator == CsvSeparator.Semicolon;
      rbTab.Checked = csvOption.Separator == CsvSeparator.Tab;
      chbColumnNames.Checked = csvOption.GenerateColumns;
    }

    private void bOK_Click(object sender, EventArgs e) {
      // Semicolon is checked first, then Tab; anything else, including no selection, stores Quote.
      _csvOption.Separator = rbSemicolon.Checked ? CsvSeparator.Semicolon : rbTab.Checked ? CsvSeparator.Tab : CsvSeparator.Quote;
      _csvOption.GenerateColumns = chbColumnNames.Checked;
      // Setting DialogResult closes the modal dialog and returns OK to the caller.
      DialogResult = DialogResult.OK;
    }

    #region Windows Form Designer generated code

    private System.Windows.Forms.GroupBox gbSeparator;
    private System.Windows.Forms.RadioButton rbComma;
    private System.Windows.Forms.RadioButton rbSemicolon;
    private System.Windows.Forms.RadioButton rbTab;
    private System.Windows.Forms.CheckBox chbColumnNames;
    private System.Windows.Forms.Button bOK;
    private System.Windows.Forms.Button bCancel;

    private void InitializeComponent() {
      this.gbSeparator = new System.Windows.Forms.GroupBox();
      this.rbComma = new System.Windows.Forms.RadioButton();
      this.rbSemicolon = new System.Windows.Forms.RadioButton();
      this.rbTab = new System.Windows.Forms.RadioButton();
      this.chbColumnNames = new System.Windows.Forms.CheckBox();
      this.bOK = new System.Windows.Forms.Button();
      this.bCancel = new System.Windows.Forms.Button();
      this.gbSeparator.SuspendLayout();
      this.SuspendLayout();
      // 
      // gbSeparator
      // 
      this.gbSeparator.Controls.Add(this.rbComma);
      this.gbSeparator.Controls.Add(this.rbSemicolon);
      this.gbSeparator.Controls.Add(this.rbTab);
      this.gbSeparator.Location = new System.Drawing.Point(12, 12);
      this.gbSeparator.Name = "gbSeparator";
      this.gbSeparator.Size = new System.Drawing.Size(220, 95);
      this.gbSeparator.TabIndex = 0;
      this.gbSeparator.TabStop = false;
      this.gbSeparator.Text = "Separator";
      // 
      // rbComma
      // 
      this.rbComma.AutoSize = true;
      this.rbComma.Location = new System.Drawing.Point(12, 20);
      this.rbComma.Name = "rbComma";
      this.rbComma.TabIndex = 0;
      this.rbComma.Text = "Comma ( , )";
      // 
      // rbSemicolon
      // 
      this.rbSemicolon.AutoSize = true;
      this.rbSemicolon.Location = new System.Drawing.Point(12, 43);
      this.rbSemicolon.Name = "rbSemicolon";
      this.rbSemicolon.TabIndex = 1;
      this.rbSemicolon.Text = "Semicolon ( ; )";
      // 
      // rbTab
      // 
      this.rbTab.AutoSize = true;
      this.rbTab.Location = new System.Drawing.Point(12, 66);
      this.rbTab.Name = "rbTab";
      this.rbTab.TabIndex = 2;
      this.rbTab.Text = "Tab";
      // 
      // chbColumnNames
      // 
      this.chbColumnNames.AutoSize = true;
      this.chbColumnNames.Location = new System.Drawing.Point(12, 117);
      this.chbColumnNames.Name = "chbColumnNames";
      this.chbColumnNames.TabIndex = 1;
      this.chbColumnNames.Text = "Column names in the first line";
      // 
      // bOK
      // 
      this.bOK.Location = new System.Drawing.Point(76, 148);
      this.bOK.Name = "bOK";
      this.bOK.Size = new System.Drawing.Size(75, 23);
      this.bOK.TabIndex = 2;
      this.bOK.Text = "OK";
      this.bOK.UseVisualStyleBackColor = true;
      this.bOK.Click += new System.EventHandler(this.bOK_Click);
      // 
      // bCancel
      // 
      this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.bCancel.Location = new System.Drawing.Point(157, 148);
      this.bCancel.Name = "bCancel";
      this.bCancel.Size = new System.Drawing.Size(75, 23);
      this.bCancel.TabIndex = 3;
      this.bCancel.Text = "Cancel";
      this.bCancel.UseVisualStyleBackColor = true;
      // 
      // CsvOptionsDialog
      // 
      this.AcceptButton = this.bOK;
      this.CancelButton = this.bCancel;
      this.ClientSize = new System.Drawing.Size(244, 183);
      this.Controls.Add(this.gbSeparator);
      this.Controls.Add(this.chbColumnNames);
      this.Controls.Add(this.bOK);
      this.Controls.Add(this.bCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "CsvOptionsDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "CSV Options";
      this.gbSeparator.ResumeLayout(false);
      this.gbSeparator.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
