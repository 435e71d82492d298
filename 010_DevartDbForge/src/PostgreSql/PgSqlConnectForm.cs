using System;
using System.Windows.Forms;
using Devart.Data.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.PostgreSql
{
  /// <summary>
  /// The prompt shown when a connection needs the password: server and user are shown, the
  /// password (and the database) are asked for.
  /// </summary>
  internal class PgSqlConnectForm : Form
  {
    private readonly TextBox tbServerName = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
    private readonly TextBox tbUser = new TextBox { Dock = DockStyle.Fill };
    private readonly TextBox tbPassword = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Fill };
    private readonly TextBox tbDatabase = new TextBox { Dock = DockStyle.Fill };
    private PgSqlConnectionStringBuilder builder = new PgSqlConnectionStringBuilder();

    public PgSqlConnectForm()
    {
      Text = PgSqlRes.PgSqlConnectForm_this_Text;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MinimizeBox = MaximizeBox = false;
      Width = 420;
      Height = 240;

      TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
      table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      table.Controls.Add(new Label { Text = PgSqlSR.ConnectForm_InfoLine1 + " " + PgSqlSR.ConnectForm_InfoLine2, AutoSize = true }, 0, 0);
      table.SetColumnSpan(table.GetControlFromPosition(0, 0), 2);
      AddRow(table, PgSqlRes.PgSqlConnectForm_lbServerName_Text, tbServerName);
      AddRow(table, PgSqlRes.PgSqlConnectForm_lbUser_Text, tbUser);
      AddRow(table, PgSqlRes.PgSqlConnectForm_lbPassword_Text, tbPassword);
      AddRow(table, PgSqlRes.PgSqlConnectForm_lbDatabase_Text, tbDatabase);

      Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
      Button cancel = new Button { Text = GlossaryRes.CancelButton, DialogResult = DialogResult.Cancel };
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
      buttons.Controls.Add(cancel);
      buttons.Controls.Add(ok);
      AcceptButton = ok;
      CancelButton = cancel;

      Controls.Add(table);
      Controls.Add(buttons);
    }

    private static void AddRow(TableLayoutPanel table, string caption, Control editor)
    {
      int row = table.RowCount++;
      table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
      table.Controls.Add(editor, 1, row);
    }

    /// <summary>
    /// The connection string shown; read back with the user, password and database entered.
    /// </summary>
    public string ConnectionString
    {
      get
      {
        builder.UserId = tbUser.Text;
        builder.Password = tbPassword.Text;
        builder.Database = tbDatabase.Text;
        return builder.ConnectionString;
      }
      set
      {
        builder = new PgSqlConnectionStringBuilder(value);
        tbServerName.Text = builder.Host;
        tbUser.Text = builder.UserId;
        tbPassword.Text = builder.Password;
        tbDatabase.Text = builder.Database;
      }
    }
  }
}
