using System;
using System.Globalization;
using System.Windows.Forms;
using Devart.Data.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.PostgreSql
{
  /// <summary>
  /// Edits a PostgreSQL connection string: server, port, user, password and database on the
  /// General page, and the secure channel (none, SSH tunnel or SSL) on the Security page.
  /// </summary>
  internal class PgSqlDataConnectionEditor : UserControl
  {
    private readonly TextBox tbHost = Box();
    private readonly TextBox tbPort = Box();
    private readonly TextBox tbUser = Box();
    private readonly TextBox tbPassword = Box(true);
    private readonly TextBox tbDatabase = Box();
    private readonly RadioButton rbNone = Radio(PgSqlRes.SecurityConnectionSettingsControl_chkDoNotUse_Properties_Caption);
    private readonly RadioButton rbSsh = Radio(PgSqlRes.SecurityConnectionSettingsControl_chkSSH_Properties_Caption);
    private readonly RadioButton rbSsl = Radio(PgSqlRes.SecurityConnectionSettingsControl_chkSSL_Properties_Caption);
    private readonly TextBox tbSshHost = Box();
    private readonly TextBox tbSshPort = Box();
    private readonly TextBox tbSshUser = Box();
    private readonly TextBox tbSshPassword = Box(true);
    private readonly TextBox tbSshPrivateKey = Box();
    private readonly TextBox tbSshPassphrase = Box(true);
    private readonly TextBox tbSslCACert = Box();
    private readonly TextBox tbSslCert = Box();
    private readonly TextBox tbSslKey = Box();
    private readonly TextBox tbSslCipherList = Box();
    private readonly ComboBox cbTlsVersion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
    private readonly SecuritySettingsViewModel security = new SecuritySettingsViewModel();
    private PgSqlConnectionStringBuilder builder = new PgSqlConnectionStringBuilder();

    public PgSqlDataConnectionEditor()
    {
      cbTlsVersion.Items.AddRange(SslSettingsViewModel.SupportedTLS);

      TableLayoutPanel general = Page();
      AddRow(general, PgSqlRes.PgSqlDataConnectionEditor_lbHost_Text, tbHost);
      AddRow(general, PgSqlRes.PgSqlDataConnectionEditor_lbPort_Text, tbPort);
      AddRow(general, PgSqlRes.PgSqlDataConnectionEditor_lbUser_Text, tbUser);
      AddRow(general, PgSqlRes.PgSqlDataConnectionEditor_lbPassword_Text, tbPassword);
      AddRow(general, PgSqlRes.PgSqlDataConnectionEditor_lbDatabase_Text, tbDatabase);

      TableLayoutPanel securityPage = Page();
      FlowLayoutPanel protocols = new FlowLayoutPanel { AutoSize = true };
      protocols.Controls.AddRange(new Control[] { rbNone, rbSsh, rbSsl });
      securityPage.Controls.Add(protocols, 0, securityPage.RowCount++);
      securityPage.SetColumnSpan(protocols, 2);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbRemoteHost_Text, tbSshHost);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbPort_Text, tbSshPort);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbUser_Text, tbSshUser);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbPassword_Text, tbSshPassword);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbSshPrivateKey_Text, tbSshPrivateKey);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbPassphrase_Text, tbSshPassphrase);
      AddRow(securityPage, PgSqlRes.PgSqlDataConnectionEditor_lcCAlocation_Text, tbSslCACert);
      AddRow(securityPage, PgSqlRes.PgSqlDataConnectionEditor_lcCertificateLocation_Text, tbSslCert);
      AddRow(securityPage, PgSqlRes.PgSqlDataConnectionEditor_lcPrivateKeyLocation_Text, tbSslKey);
      AddRow(securityPage, PgSqlRes.PgSqlDataConnectionEditor_lcCiphersToUse_Text, tbSslCipherList);
      AddRow(securityPage, PgSqlRes.SecurityConnectionSettingsControl_lbTlsVersion_Text, cbTlsVersion);
      rbNone.CheckedChanged += delegate { UpdateSecurityFields(); };
      rbSsh.CheckedChanged += delegate { UpdateSecurityFields(); };
      rbSsl.CheckedChanged += delegate { UpdateSecurityFields(); };

      TabControl tabs = new TabControl { Dock = DockStyle.Fill };
      tabs.TabPages.Add(Tab(PgSqlRes.PgSqlDataConnectionEditor_tpGeneral_Text, general));
      tabs.TabPages.Add(Tab(PgSqlRes.PgSqlDataConnectionEditor_tpSecurity_Text, securityPage));
      Controls.Add(tabs);
      rbNone.Checked = true;
    }

    /// <summary>
    /// The edited connection string; setting it loads the fields (other options it holds are
    /// kept).
    /// </summary>
    public string ConnectionString
    {
      get
      {
        builder.Host = tbHost.Text;
        int port;
        if (int.TryParse(tbPort.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
          builder.Port = port;
        builder.UserId = tbUser.Text;
        builder.Password = tbPassword.Text;
        builder.Database = tbDatabase.Text;
        security.Protocol = rbSsh.Checked ? SecurityProtocol.SSH : rbSsl.Checked ? SecurityProtocol.SSL : SecurityProtocol.None;
        security.SSH.Host = tbSshHost.Text;
        if (int.TryParse(tbSshPort.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
          security.SSH.Port = port;
        security.SSH.User = tbSshUser.Text;
        security.SSH.Password = tbSshPassword.Text;
        security.SSH.PrivateKey = tbSshPrivateKey.Text;
        security.SSH.Passphrase = tbSshPassphrase.Text;
        security.SSL.SslCACert = tbSslCACert.Text;
        security.SSL.SslCert = tbSslCert.Text;
        security.SSL.SslKey = tbSslKey.Text;
        security.SSL.SslCipherList = tbSslCipherList.Text;
        security.SSL.TlsVersion = (string)cbTlsVersion.SelectedItem;
        security.CopyTo(builder);
        return builder.ConnectionString;
      }
      set
      {
        builder = new PgSqlConnectionStringBuilder(value);
        tbHost.Text = builder.Host;
        tbPort.Text = builder.Port.ToString(CultureInfo.InvariantCulture);
        tbUser.Text = builder.UserId;
        tbPassword.Text = builder.Password;
        tbDatabase.Text = builder.Database;
        security.CopyFrom(builder);
        rbNone.Checked = security.Protocol == SecurityProtocol.None;
        rbSsh.Checked = security.Protocol == SecurityProtocol.SSH;
        rbSsl.Checked = security.Protocol == SecurityProtocol.SSL;
        tbSshHost.Text = security.SSH.Host;
        tbSshPort.Text = security.SSH.Port.ToString(CultureInfo.InvariantCulture);
        tbSshUser.Text = security.SSH.User;
        tbSshPassword.Text = security.SSH.Password;
        tbSshPrivateKey.Text = security.SSH.PrivateKey;
        tbSshPassphrase.Text = security.SSH.Passphrase;
        tbSslCACert.Text = security.SSL.SslCACert;
        tbSslCert.Text = security.SSL.SslCert;
        tbSslKey.Text = security.SSL.SslKey;
        tbSslCipherList.Text = security.SSL.SslCipherList;
        cbTlsVersion.SelectedItem = security.SSL.TlsVersion;
      }
    }

    private void UpdateSecurityFields()
    {
      foreach (Control box in new Control[] { tbSshHost, tbSshPort, tbSshUser, tbSshPassword, tbSshPrivateKey, tbSshPassphrase })
        box.Enabled = rbSsh.Checked;
      foreach (Control box in new Control[] { tbSslCACert, tbSslCert, tbSslKey, tbSslCipherList, cbTlsVersion })
        box.Enabled = rbSsl.Checked;
    }

    private static TextBox Box(bool password = false)
    {
      return new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = password };
    }

    private static RadioButton Radio(string caption)
    {
      return new RadioButton { Text = caption, AutoSize = true };
    }

    private static TableLayoutPanel Page()
    {
      TableLayoutPanel page = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };
      page.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      page.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      return page;
    }

    private static TabPage Tab(string caption, Control content)
    {
      TabPage page = new TabPage(caption);
      page.Controls.Add(content);
      return page;
    }

    private static void AddRow(TableLayoutPanel table, string caption, Control editor)
    {
      int row = table.RowCount++;
      table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
      table.Controls.Add(editor, 1, row);
    }
  }
}
