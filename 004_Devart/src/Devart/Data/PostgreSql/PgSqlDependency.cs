using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  ///<summary>
  ///This class is used to raise an event when command results
  ///have different to those that were at the moment of call the Start
  ///method and until the Stop method is not called.
  ///</summary>
  public class PgSqlDependency : IDisposable
  {
    private bool hasChanges = false;

    private PgSqlConnection connection = null;

    private PgSqlAlerter alerter;

    private OnChangeEventHandler onChangeDelegate;

    private PgSqlDependencyErrorEventHandler errorDelegate;

    private int checkTimeout = 30000;

    private IList commands = new ArrayList();

    private Hashtable tableNames = new Hashtable();

    private Hashtable tables = new Hashtable();

    //Not used any more
    [Obsolete("The argument checkTimeout is not used any more.")]
    public PgSqlDependency(PgSqlCommand command, int checkTimeout)
    {
      if (command == null)
        throw new ArgumentNullException("command");
      commands.Add(command);

      if (checkTimeout <= 0)
        throw new ArgumentException("The checkTimeout parameter should be greater than zero.");
      this.checkTimeout = checkTimeout;
    }

    ///<summary>
    ///Creates a new instance of PgSqlDependency.
    ///</summary>
    public PgSqlDependency()
    {
    }

    ///<summary>
    ///Add a new command for execution.
    ///</summary>
    ///<param name="command">A command to be added.</param>
    public void AddCommandDependency(PgSqlCommand command)
    {
      if (command == null)
        throw new ArgumentNullException("command");

      commands.Add(command);
    }

    ///<summary>
    ///Starts the process of getting the list of database tables, which refer the commands,
    ///creates a connection, establishes it with the database server and begins tracking changes.
    ///</summary>
    ///<param name="connectionString">The string that contains database connection parameters.</param>
    ///<exception cref="System.ArgumentNullException">The connectionString parameter is set to NULL.</exception>
    public void Start(string connectionString)
    {
      if (connectionString == null)
        throw new ArgumentNullException("connectionString");

      // This connection only serves as the source that Start(PgSqlConnection) clones; listening
      // runs on the clone.
      PgSqlConnection conn = new PgSqlConnection(connectionString);
      conn.Open();

      try
      {
        Start(conn);
      }
      finally
      {
        conn.Close();
      }
    }

    ///<summary>
    ///Starts the process of getting the list of database tables, which refer the commands,
    ///clones the connection, establishes it with the database server and begins tracking changes.
    ///</summary>
    ///<param name="connection">Connection, that is used to connect with the database server.</param>
    ///<exception cref="System.ArgumentNullException">The connection parameter is set to NULL.</exception>
    ///<exception cref="System.InvalidOperationException"><list type="bullet">
    ///<item>Commands doesn't specified</item>
    ///<item>One of the used command objects has no connection</item>
    ///<item>Connection is not opened</item>
    ///</list>
    ///</exception>
    public void Start(PgSqlConnection connection)
    {
      if (connection == null)
        throw new ArgumentNullException("connection");
      if (commands.Count == 0)
        throw new InvalidOperationException("Commands not specified.");

      // Listening uses its own clone, leaving the caller's connection for other work. The password
      // is set on the clone explicitly before it is opened.
      this.connection = (PgSqlConnection)connection.Clone();
      this.connection.Password = connection.Password;
      this.connection.Open();

      // Every command needs its own open connection, because Listen executes each one to read its
      // schema.
      foreach (PgSqlCommand command in commands)
      {
        if (command.Connection == null)
          throw new ArgumentNullException("One of the used command objects has no connection");
        if (command.Connection.State != ConnectionState.Open)
          throw new InvalidOperationException("All connections must be opened.");
      }

      Listen();
    }

    ///<summary>
    ///Closes connection and disables tracking changes.
    ///</summary>
    public void Stop()
    {
      StopAlerter();
      if (connection != null)
        connection.Close();
    }

    #region IDisposable Members
    ///<summary>
    ///Closes connection and disables tracking changes.
    ///</summary>
    public void Dispose()
    {
      Stop();
    }
    #endregion

    void Listen()
    {
      // Without an open connection Listen returns quietly and no alerter is created, so no events
      // arrive.
      if (connection.State != ConnectionState.Open) //need opened connection
        return;

      //Inspect commands and memorize data about tables on which they depend.
      if (tableNames.Count == 0)
        foreach (PgSqlCommand command in commands)
        {
          // Schema inspection runs only while tableNames is empty, so a later Listen reuses the
          // tables found the first time. Commands without an open connection are skipped and
          // contribute no tables.
          if (command == null || command.Connection == null || command.Connection.State != ConnectionState.Open)
            continue;

          // SchemaOnly returns column metadata without rows. Each result set's schema table
          // becomes a key mapped to its command, so a batch adds one key per result set.
          using (PgSqlDataReader dr = command.ExecuteReader(CommandBehavior.SchemaOnly))
          {
            // A command whose first result has no columns adds nothing.
            if (dr.FieldCount > 0)
            do
            {
              tableNames.Add(dr.GetSchemaTable(), command);
            } while (dr.NextResult());
          }
        }

      //Формируем список имен торчащих наружу таблиц, которые входят в запросы.
      StringBuilder sb = new StringBuilder();
      foreach (DataTable dataTable in tableNames.Keys)
        foreach (DataRow pgSqlField in dataTable.Rows)
        {
          string schemaName = pgSqlField[SchemaTableColumn.BaseSchemaName].ToString();
          string tableName = pgSqlField[SchemaTableColumn.BaseTableName].ToString();
          // Columns with no base table, such as computed expressions, have an empty schema or
          // table name and are not tracked.
          if (schemaName.Length == 0 || tableName.Length == 0)
            continue;

          // Keys take the form schema.table, e.g. public.orders, and each becomes the alert name
          // table_changed_public.orders. OnAlert strips the same prefix to get the key back.
          string key = schemaName + "." + tableName;
          // A table read by several commands is registered once and maps to the first command met,
          // so change events for it always carry that command.
          if (!tables.ContainsKey(key))
          {
            tables.Add(key, (PgSqlCommand)tableNames[dataTable]); //Cashing referring of <i>table</i> to <i>command</i>
            sb.Append("table_changed_" + key + ",");
          }
        }

      // Alert names are joined by commas; the trailing comma left by the loop is trimmed.
      alerter = new PgSqlAlerter(connection,
        sb.ToString().TrimEnd(new char[] { ',' }));
      alerter.Alert += new PgSqlAlerterAlertEventHandler(OnAlert);
      alerter.Error += new PgSqlAlerterErrorEventHandler(OnError);
      alerter.Start();

      return;
    }


    private void OnError(object sender, PgSqlAlerterErrorEventArgs eventArgs)
    {

      if (errorDelegate != null)
      {
        // The alerter's exception is wrapped so handlers receive the dependency as sender.
        PgSqlDependencyErrorEventArgs args = new PgSqlDependencyErrorEventArgs(eventArgs.Exception);

        errorDelegate(this, args);
        eventArgs.Terminated = args.Terminated;
      }
    }

    private void OnAlert(object sender, PgSqlAlerterAlertEventArgs e)
    {
      string name = e.AlertName;

      // Only alerts whose name contains the prefix and maps to a tracked table are reported; all
      // others are ignored.
      if (name != null && name.IndexOf("table_changed_") != -1)
      {
        // "table_changed_" is 14 characters, so the key starts right after it. For
        // "table_changed_public.orders" the start is 0 + 14 and the length is 27 - 0 - 14 = 13,
        // giving "public.orders".
        string tableName = name.Substring(name.IndexOf("table_changed_") + 14, name.Length - name.IndexOf("table_changed_") - 14);
        if (tables.ContainsKey(tableName))
        {
          // hasChanges is set before handlers are queued and is never reset here, so HasChanges
          // stays true after the first matching alert.
          hasChanges = true;

          if (onChangeDelegate != null)
          {
            // Handlers run through BeginInvoke on a thread pool thread, not on the thread that
            // raised the alert.
            onChangeDelegate.BeginInvoke(this, new PgSqlTableChangeEventArgs(tableName, (PgSqlCommand)tables[tableName], e.Payload), null, null);
          }
        }
      }
    }

    void StopAlerter()
    {
      if (alerter != null)
      {
        alerter.Stop();
        // Clearing the reference makes repeated Stop or Dispose calls do nothing.
        alerter = null;
      }
    }

    ///<summary>
    ///This property is actual when one of the commands passed to PgSqlDependency constructor or
    ///by means of the AddCommandDependency method is executed. 
    ///</summary>
    public bool HasChanges
    {
      get
      {
        return hasChanges;
      }
    }

    #region Obosolete
    //Не используется
    [Obsolete("Not used any more")]
    public int CheckTimeout
    {
      get
      {
        return checkTimeout;
      }
      set
      {
        if (value <= 0)
          throw new ArgumentException("The CheckTimeout property should be greater than zero.");
        checkTimeout = value;
      }
    }
    #endregion Obsolete

    ///<summary>
    ///This event is raised when one or several changes in database tables, that are needed
    ///for commands, took place.
    ///Before the Stop method is called, you may receive the OnChange even only once.
    ///To obtain other events you can use the Clone method and again call the Start method for
    ///obtained clone in order to enable tracking the changes.
    ///</summary>
    public event OnChangeEventHandler OnChange
    {
      add
      {
        OnChangeEventHandler subscr = onChangeDelegate;
        OnChangeEventHandler prev;
        // Lock-free subscribe: if another thread replaced the delegate between the read and
        // CompareExchange, the loop retries with the newer value so no handler is lost.
        do
        {
          prev = subscr;
          OnChangeEventHandler newSubscr = (OnChangeEventHandler)Delegate.Combine(prev, value);
          subscr = System.Threading.Interlocked.CompareExchange(ref onChangeDelegate, newSubscr, prev);
        } while (subscr != prev);
      }
      remove
      {
        OnChangeEventHandler subscr = onChangeDelegate;
        OnChangeEventHandler prev;
        // Same retry loop for removal; removing a handler that was never added leaves the list
        // unchanged.
        do
        {
          prev = subscr;
          OnChangeEventHandler newSubscr = (OnChangeEventHandler)Delegate.Remove(prev, value);
          subscr = System.Threading.Interlocked.CompareExchange(ref onChangeDelegate, newSubscr, prev);
        } while (subscr != prev);
      }
    }

    [ResourceKey("PgSqlDependency_Error")]
    public event PgSqlDependencyErrorEventHandler Error
    {
      add
      {
        PgSqlDependencyErrorEventHandler subscr = errorDelegate;
        PgSqlDependencyErrorEventHandler prev;
        // Same compare-and-swap retry as OnChange, for error handlers.
        do
        {
          prev = subscr;
          PgSqlDependencyErrorEventHandler newSubscr = (PgSqlDependencyErrorEventHandler)Delegate.Combine(prev, value);
          subscr = System.Threading.Interlocked.CompareExchange(ref errorDelegate, newSubscr, prev);
        } while (subscr != prev);
      }
      remove
      {
        PgSqlDependencyErrorEventHandler subscr = errorDelegate;
        PgSqlDependencyErrorEventHandler prev;
        do
        {
          prev = subscr;
          PgSqlDependencyErrorEventHandler newSubscr = (PgSqlDependencyErrorEventHandler)Delegate.Remove(prev, value);
          subscr = System.Threading.Interlocked.CompareExchange(ref errorDelegate, newSubscr, prev);
        } while (subscr != prev);
      }
    }
  }
  
  /// <summary>
  /// A class that contains event parameters of the table changing event.
  /// </summary>
  public class PgSqlTableChangeEventArgs : EventArgs
  {
    string tableName;
    PgSqlCommand command;
    string info;

    internal PgSqlTableChangeEventArgs(string tableName, PgSqlCommand command, string info)
    {
      this.tableName = tableName;
      this.command = command;
      this.info = info;
    }

    #region Properties

    /// <summary>
    /// A table name for a table which had change.
    /// </summary>
    public string TableName
    {
      get 
      { 
        return tableName; 
      }
    }

    /// <summary>
    /// Additional information for this event.
    /// </summary>
    public string Info
    {
      get 
      { 
        return info; 
      }
    }

    /// <summary>
    /// The command for a table which had change.
    /// </summary>
    public PgSqlCommand Command
    {
      get 
      { 
        return command; 
      }
    }

    #endregion
  }

  /// <summary>
  /// A class that contains event parameters of error that occur.
  /// </summary>
  public class PgSqlDependencyErrorEventArgs : EventArgs
  {
    internal PgSqlDependencyErrorEventArgs(Exception exception)
    {
      this.exception = exception;
      this.terminated = false;
    }

    #region Properties

    /// <summary>
    /// An exception that was thrown.
    /// </summary>
    public Exception Exception
    {
      get 
      { 
        return this.exception; 
      }
    }

    /// <summary>
    /// If Terminated is true, listening will be terminated.
    /// </summary>
    public bool Terminated
    {
      get 
      { 
        return this.terminated; 
      }
      set
      {
        this.terminated = value;
      }
    }
    #endregion

    #region Fields
    
    readonly Exception exception;
    bool terminated;

    #endregion
  }
}
