/*
 * A form that collects a server name and credentials, prefilled from a given SqlServerInfo when
 * one is passed. OK builds a new SqlServerInfo and tests it with SQL.TestConnection. Only on
 * success does it store the info in SqlInfo and close with DialogResult.OK; otherwise it shows the
 * returned message and stays open.
 */
using System;
using System.Windows.Forms;
using SqlScripter.BusinessLogic;

namespace SqlScripter {
  public class SqlConnectDialog : System.Windows.Forms.Form {

    public SqlConnectDialog(SqlServerInfo sqlInfo) {
      InitializeComponent();
      if (sqlInfo != null) {
        txtServer.Text = sqlInfo.Server;
        cbAuthentication.SelectedIndex = sqlInfo.IntegratedSecurity ? 0 : 1;
        txtUser.Text = sqlInfo.UserName;
        txtPassword.Text = sqlInfo.Password;
      }
      // Called by hand because the designer selects index 0 before attaching this handler, and
      // reselecting the same index raises no event, so the user and password boxes would otherwise
      // stay enabled under Windows authentication.
      cbAuthentication_SelectedIndexChanged(cbAuthentication, EventArgs.Empty);
    }

    /// <summary>
    /// Stays null unless a connection test succeeded; Cancel closes the form and leaves it null.
    /// </summary>
    public SqlServerInfo SqlInfo { get; private set; }

    private void cbAuthentication_SelectedIndexChanged(object sender, EventArgs e) {
      txtUser.Enabled = txtPassword.Enabled = cbAuthentication.SelectedIndex == 1;
    }

    private void bOK_Click(object sender, EventArgs e) {
      var sqlInfo = new SqlServerInfo {
        Server = txtServer.Text.Trim(),
        IntegratedSecurity = cbAuthentication.SelectedIndex == 0,
        UserName = txtUser.Text,
        Password = txtPassword.Text
      };

      string message = string.Empty;
      Cursor = Cursors.WaitCursor;
      bool connected = SQL.TestConnection(sqlInfo, ref message, false);
      Cursor = Cursors.Default;
      if (!connected) {
        MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      SqlInfo = sqlInfo;
      DialogResult = DialogResult.OK;
    }

    #region Windows Form Designer generated code

    private System.Windows.Forms.Label lblServer;
    private System.Windows.Forms.TextBox txtServer;
    private System.Windows.Forms.Label lblAuthentication;
    private System.Windows.Forms.ComboBox cbAuthentication;
    private System.Windows.Forms.Label lblUser;
    private System.Windows.Forms.TextBox txtUser;
    private System.Windows.Forms.Label lblPassword;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Button bOK;
    private System.Windows.Forms.Button bCancel;

    private void InitializeComponent() {
      this.lblServer = new System.Windows.Forms.Label();
      this.txtServer = new System.Windows.Forms.TextBox();
      this.lblAuthentication = new System.Windows.Forms.Label();
      this.cbAuthentication = new System.Windows.Forms.ComboBox();
      this.lblUser = new System.Windows.Forms.Label();
      this.txtUser = new System.Windows.Forms.TextBox();
      this.lblPassword = new System.Windows.Forms.Label();
      this.txtPassword = new System.Windows.Forms.TextBox();
      this.bOK = new System.Windows.Forms.Button();
      this.bCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblServer
      // 
      this.lblServer.AutoSize = true;
      this.lblServer.Location = new System.Drawing.Point(12, 15);
      this.lblServer.Name = "lblServer";
      this.lblServer.Text = "Server";
      // 
      // txtServer
      // 
      this.txtServer.Location = new System.Drawing.Point(110, 12);
      this.txtServer.Name = "txtServer";
      this.txtServer.Size = new System.Drawing.Size(200, 20);
      this.txtServer.TabIndex = 0;
      // 
      // lblAuthentication
      // 
      this.lblAuthentication.AutoSize = true;
      this.lblAuthentication.Location = new System.Drawing.Point(12, 42);
      this.lblAuthentication.Name = "lblAuthentication";
      this.lblAuthentication.Text = "Authentication";
      // 
      // cbAuthentication
      // 
      this.cbAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbAuthentication.Items.AddRange(new object[] { "Windows Authentication", "SQL Server Authentication" });
      this.cbAuthentication.Location = new System.Drawing.Point(110, 39);
      this.cbAuthentication.Name = "cbAuthentication";
      this.cbAuthentication.SelectedIndex = 0;
      this.cbAuthentication.Size = new System.Drawing.Size(200, 21);
      this.cbAuthentication.TabIndex = 1;
      this.cbAuthentication.SelectedIndexChanged += new System.EventHandler(this.cbAuthentication_SelectedIndexChanged);
      // 
      // lblUser
      // 
      this.lblUser.AutoSize = true;
      this.lblUser.Location = new System.Drawing.Point(12, 69);
      this.lblUser.Name = "lblUser";
      this.lblUser.Text = "User name";
      // 
      // txtUser
      // 
      this.txtUser.Location = new System.Drawing.Point(110, 66);
      this.txtUser.Name = "txtUser";
      this.txtUser.Size = new System.Drawing.Size(200, 20);
      this.txtUser.TabIndex = 2;
      // 
      // lblPassword
      // 
      this.lblPassword.AutoSize = true;
      this.lblPassword.Location = new System.Drawing.Point(12, 96);
      this.lblPassword.Name = "lblPassword";
      this.lblPassword.Text = "Password";
      // 
      // txtPassword
      // 
      this.txtPassword.Location = new System.Drawing.Point(110, 93);
      this.txtPassword.Name = "txtPassword";
      this.txtPassword.PasswordChar = '*';
      this.txtPassword.Size = new System.Drawing.Size(200, 20);
      this.txtPassword.TabIndex = 3;
      // 
      // bOK
      // 
      this.bOK.Location = new System.Drawing.Point(154, 128);
      this.bOK.Name = "bOK";
      this.bOK.Size = new System.Drawing.Size(75, 23);
      this.bOK.TabIndex = 4;
      this.bOK.Text = "OK";
      this.bOK.UseVisualStyleBackColor = true;
      this.bOK.Click += new System.EventHandler(this.bOK_Click);
      // 
      // bCancel
      // 
      this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.bCancel.Location = new System.Drawing.Point(235, 128);
      this.bCancel.Name = "bCancel";
      this.bCancel.Size = new System.Drawing.Size(75, 23);
      this.bCancel.TabIndex = 5;
      this.bCancel.Text = "Cancel";
      this.bCancel.UseVisualStyleBackColor = true;
      // 
      // SqlConnectDialog
      // 
      this.AcceptButton = this.bOK;
      this.CancelButton = this.bCancel;
      this.ClientSize = new System.Drawing.Size(324, 163);
      this.Controls.Add(this.lblServer);
      this.Controls.Add(this.txtServer);
      this.Controls.Add(this.lblAuthentication);
      this.Controls.Add(this.cbAuthentication);
      this.Controls.Add(this.lblUser);
      this.Controls.Add(this.txtUser);
      this.Controls.Add(this.lblPassword);
      this.Controls.Add(this.txtPassword);
      this.Controls.Add(this.bOK);
      this.Controls.Add(this.bCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SqlConnectDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Connect to SQL Server";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
