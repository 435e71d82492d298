using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge.Compare;
using Devart.DbForge.Controls;
using Devart.DbForge.UI.Interfaces;
using Devart.Shell;

namespace Devart.DbForge.UI.Interfaces
{
  public enum DestinationProperty
  {
    Connection,
    Database
  }

  public class PropertyChangedEventArgs<T> : EventArgs
  {
    public PropertyChangedEventArgs(T propertyId)
    {
      PropertyId = propertyId;
    }

    public T PropertyId { get; private set; }
  }

  /// <summary>
  /// What a destination (source or target of a comparison) is set to.
  /// </summary>
  public interface IDestinationPresenter
  {
    IDataConnection Connection { get; set; }
  }

  public interface IDatabaseDestinationPresenter : IDestinationPresenter
  {
    string DatabaseName { get; set; }
  }

  public interface IDatabaseComboBoxPresenter
  {
  }
}

namespace Devart.DbForge.UI.Presenters
{
  public class DestinationPresenter : IDestinationPresenter
  {
    public IDataConnection Connection { get; set; }
  }

  public class DatabaseDestinationPresenter : DestinationPresenter, IDatabaseDestinationPresenter
  {
    public string DatabaseName { get; set; }
  }

  /// <summary>
  /// Registered by the provider; nothing in the program resolves it.
  /// </summary>
  public class DatabaseComboBoxPresenter : IDatabaseComboBoxPresenter
  {
  }
}

namespace Devart.DbForge.Controls
{
  public class NodeEventArgs : EventArgs
  {
    public NodeEventArgs(object node)
    {
      Node = node;
    }

    /// <summary>
    /// The connection (or other explorer node) concerned.
    /// </summary>
    public object Node { get; private set; }
  }

  /// <summary>
  /// Asks for a connection string.
  /// </summary>
  public static class ConnectionStringDialog
  {
    public static string Edit(IWin32Window owner, string connectionString)
    {
      using (Form form = new Form { Text = "Connection", Size = new Size(560, 130), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false })
      {
        TextBox text = new TextBox { Text = connectionString, Dock = DockStyle.Top };
        Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange(new Control[] { cancel, ok });
        form.Controls.Add(new Label { Text = "Connection string (Host=...;Port=...;User Id=...;Password=...;Database=...):", Dock = DockStyle.Top });
        form.Controls.Add(text);
        form.Controls.Add(buttons);
        text.BringToFront();
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        return form.ShowDialog(owner) == DialogResult.OK ? text.Text : null;
      }
    }
  }

  /// <summary>
  /// One side of a comparison set to a database: a connection of the connection service and a
  /// database of its server.
  /// </summary>
  public class DatabaseDestinationControl : UserControl
  {
    private readonly IDatabaseDestinationPresenter presenter;
    private readonly Guid providerId;
    private readonly ComboBox connections = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
    private readonly ComboBox databases = new ComboBox { Width = 240 };
    private readonly Button btNew = new Button { Text = "&New...", Width = 70 };

    public DatabaseDestinationControl(Guid providerId, bool allowEditConnections)
    {
      this.providerId = providerId;
      presenter = (ServiceManager.GetContainer(providerId) as IocContainer).TryResolve<IDatabaseDestinationPresenter>() ?? new Devart.DbForge.UI.Presenters.DatabaseDestinationPresenter();
      Height = 90;
      TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2 };
      layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
      layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
      layout.Controls.Add(new Label { Text = "Connection:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
      layout.Controls.Add(connections, 1, 0);
      layout.Controls.Add(btNew, 2, 0);
      layout.Controls.Add(new Label { Text = "Database:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
      layout.Controls.Add(databases, 1, 1);
      Controls.Add(layout);
      btNew.Visible = allowEditConnections;
      btNew.Click += delegate
      {
        string connectionString = ConnectionStringDialog.Edit(FindForm(), "Host=;Port=5432;User Id=;Password=;Database=");
        if (connectionString != null)
          SetProperty(DestinationProperty.Connection, Service.AddConnection(providerId, connectionString));
      };
      connections.DropDown += delegate { FillConnections(); };
      connections.SelectedIndexChanged += delegate { OnConnectionChanged(); };
      databases.DropDown += delegate { FillDatabases(); };
      databases.TextChanged += delegate
      {
        presenter.DatabaseName = databases.Text;
        OnPropertyChanged(DestinationProperty.Database);
      };
      FillConnections();
    }

    private static IDataConnectionService Service
    {
      get { return ServiceManager.GetService<IDataConnectionService>(); }
    }

    public StorageTypes Type
    {
      get { return StorageTypes.Database; }
    }

    /// <summary>
    /// The connection and database chosen.
    /// </summary>
    public IDestinationPresenter DestinationPresenter
    {
      get { return presenter; }
    }

    public IDataConnection Connection
    {
      get { return presenter.Connection; }
    }

    public string DatabaseName
    {
      get { return presenter.DatabaseName; }
    }

    public event EventHandler<PropertyChangedEventArgs<DestinationProperty>> PropertyChanged;

    /// <summary>
    /// Raised with the connection after it changed.
    /// </summary>
    public event EventHandler<NodeEventArgs> ConnectionChanged;

    public bool IsPropertySupported(DestinationProperty property)
    {
      return true;
    }

    public object GetProperty(DestinationProperty property)
    {
      return property == DestinationProperty.Connection ? (object)Connection : DatabaseName;
    }

    public void SetProperty(DestinationProperty property, object value)
    {
      if (property == DestinationProperty.Connection)
      {
        FillConnections();
        connections.SelectedItem = value;
      }
      else
        databases.Text = (string)value;
    }

    private void FillConnections()
    {
      object selected = connections.SelectedItem;
      connections.BeginUpdate();
      connections.Items.Clear();
      foreach (IDataConnection connection in Service.Connections.Where(c => c.Provider == providerId))
        connections.Items.Add(connection);
      connections.SelectedItem = selected;
      connections.EndUpdate();
    }

    private void FillDatabases()
    {
      IDataConnection connection = Connection;
      if (connection == null || databases.Items.Count > 0)
        return;
      try
      {
        connection.ConnectionSupport.Open();
        foreach (string name in connection.ConnectionSupport.GetDatabaseNames(null, false))
          databases.Items.Add(name);
      }
      catch (Exception e)
      {
        ServiceManager.HandleException(this, e);
      }
    }

    private void OnConnectionChanged()
    {
      presenter.Connection = connections.SelectedItem as IDataConnection;
      databases.Items.Clear();
      if (Connection != null && string.IsNullOrEmpty(databases.Text))
        databases.Text = Connection.ConnectionSupport.Database;
      OnPropertyChanged(DestinationProperty.Connection);
      if (ConnectionChanged != null)
        ConnectionChanged(this, new NodeEventArgs(Connection));
    }

    private void OnPropertyChanged(DestinationProperty property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs<DestinationProperty>(property));
    }
  }

  /// <summary>
  /// Registered by the provider; nothing in the program resolves it.
  /// </summary>
  public class ConnectionsGridControl : UserControl
  {
  }

  /// <summary>
  /// A captioned frame around the destination of one side.
  /// </summary>
  public class DestinationChooseControl : GroupBox
  {
    public DestinationChooseControl(string caption, Guid providerId, bool allowEditConnections)
    {
      Text = caption;
      Height = 120;
      CurrentDestination = new DatabaseDestinationControl(providerId, allowEditConnections) { Dock = DockStyle.Fill };
      CurrentDestination.ConnectionChanged += (sender, e) =>
      {
        if (ConnectionPropertyChanged != null)
          ConnectionPropertyChanged(this, e);
      };
      Controls.Add(CurrentDestination);
    }

    public DatabaseDestinationControl CurrentDestination { get; private set; }

    public event EventHandler<NodeEventArgs> ConnectionPropertyChanged;
  }
}

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// The source and the target of a comparison, each a connection and a database, with buttons that
  /// copy one side to the other.
  /// </summary>
  public class SourceTargetControl : UserControl
  {
    protected readonly DestinationChooseControl sourceControl;
    protected readonly DestinationChooseControl targetControl;
    protected readonly Button btCopySourceToTarget = new Button { Text = "Copy source to target", AutoSize = true };
    protected readonly Button btCopyTargetToSource = new Button { Text = "Copy target to source", AutoSize = true };

    public SourceTargetControl(StorageTypes types, Guid providerId, bool allowEditConnections, bool readOnly)
    {
      sourceControl = new DestinationChooseControl("Source", providerId, allowEditConnections && !readOnly) { Dock = DockStyle.Top };
      targetControl = new DestinationChooseControl("Target", providerId, allowEditConnections && !readOnly) { Dock = DockStyle.Top };
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
      buttons.Controls.AddRange(new Control[] { btCopySourceToTarget, btCopyTargetToSource });
      Controls.Add(targetControl);
      Controls.Add(buttons);
      Controls.Add(sourceControl);
      sourceControl.ConnectionPropertyChanged += OnConnectionPropertyChanged;
      targetControl.ConnectionPropertyChanged += OnConnectionPropertyChanged;
      btCopySourceToTarget.Click += delegate { Copy(SourceDestination, TargetDestination); };
      btCopyTargetToSource.Click += delegate { Copy(TargetDestination, SourceDestination); };
    }

    public DatabaseDestinationControl SourceDestination
    {
      get { return sourceControl.CurrentDestination; }
    }

    public DatabaseDestinationControl TargetDestination
    {
      get { return targetControl.CurrentDestination; }
    }

    private static void Copy(DatabaseDestinationControl from, DatabaseDestinationControl to)
    {
      to.SetProperty(DestinationProperty.Connection, from.GetProperty(DestinationProperty.Connection));
      to.SetProperty(DestinationProperty.Database, from.GetProperty(DestinationProperty.Database));
    }

    protected virtual void OnConnectionPropertyChanged(object sender, NodeEventArgs e)
    {
    }
  }
}
