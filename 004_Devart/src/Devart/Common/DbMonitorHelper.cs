using System;
using System.ComponentModel;
using System.Data;
using Devart.DbForge.Data;

namespace Devart.Common
{
  /// <summary>
  /// One traced driver event.
  /// </summary>
  public class MonitorEventArgs : EventArgs
  {
    public MonitorEventArgs(MonitorEventFilter eventType, MonitorTracePoint tracePoint, object sender, string description)
    {
      EventType = eventType;
      TracePoint = tracePoint;
      Sender = sender;
      Description = description;
    }

    public MonitorEventFilter EventType { get; private set; }
    public MonitorTracePoint TracePoint { get; private set; }
    public object Sender { get; private set; }
    public string Description { get; private set; }
  }

  public delegate void MonitorEventHandler(object sender, MonitorEventArgs e);

  /// <summary>
  /// A driver monitor as the pool manager knows it.
  /// </summary>
  public abstract class DbMonitor : Component
  {
    public abstract bool IsActive { get; set; }
  }

  /// <summary>
  /// Base of a driver monitor: while it is active, the driver's static trace calls reach it and
  /// it raises TraceEvent for the events its EventFilter lets through.
  /// </summary>
  public abstract class DbMonitorHelper : DbMonitor
  {
    private MonitorEventFilter eventFilter = MonitorEventFilter.All;

    [DefaultValue(MonitorEventFilter.All)]
    public MonitorEventFilter EventFilter
    {
      get { return eventFilter; }
      set { eventFilter = value; }
    }

    public event MonitorEventHandler TraceEvent;

    protected virtual bool DbMonitorAppAvailable
    {
      get { return false; }
    }

    protected virtual string ProductName
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Called when the monitor is switched on or off.
    /// </summary>
    protected virtual void SetMonitorActive(bool value)
    {
    }

    protected virtual void GetParameterInfo(IDbDataParameter parameter, out string name, out string dbType, out string direction, out string value)
    {
      name = parameter.ParameterName;
      dbType = parameter.DbType.ToString();
      direction = parameter.Direction.ToString();
      value = parameter.Value == null ? "null" : Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && IsActive)
        IsActive = false;
      base.Dispose(disposing);
    }

    private void Raise(MonitorEventFilter type, MonitorTracePoint point, object sender, string description)
    {
      if ((eventFilter & type) == 0)
        return;
      MonitorEventHandler handler = TraceEvent;
      if (handler != null)
        handler(this, new MonitorEventArgs(type, point, sender, description));
    }

    private string DescribeParameters(IDbCommand command)
    {
      if (command == null || command.Parameters.Count == 0)
        return string.Empty;
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      foreach (IDbDataParameter parameter in command.Parameters)
      {
        string name, dbType, direction, value;
        GetParameterInfo(parameter, out name, out dbType, out direction, out value);
        sb.AppendFormat("{0}{1} {2} {3} = {4}", sb.Length > 0 ? "; " : " [", name, dbType, direction, value);
      }
      return sb.Append(']').ToString();
    }

    protected internal static void OnConnect(DbMonitorHelper monitor, MonitorTracePoint point, object connection, string connectionString)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.OpenConnection, point, connection, connectionString);
    }

    protected static void OnDisconnect(DbMonitorHelper monitor, MonitorTracePoint point, object obj)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.Disconnect, point, obj, "Disconnect");
    }

    protected static void OnExecute(DbMonitorHelper monitor, MonitorTracePoint point, IDbCommand command, string text, int time)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.Execute, point, command, text + monitor.DescribeParameters(command));
    }

    protected static void OnPrepare(DbMonitorHelper monitor, MonitorTracePoint point, IDbCommand command, string text)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.Prepare, point, command, text);
    }

    protected internal static void OnError(DbMonitorHelper monitor, Exception e, object obj)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.Error, MonitorTracePoint.AfterEvent, obj, e.Message);
    }

    protected static void OnBeginTransaction(DbMonitorHelper monitor, MonitorTracePoint point, IDbConnection connection)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.BeginTransaction, point, connection, "BeginTransaction");
    }

    protected static void OnCommit(DbMonitorHelper monitor, MonitorTracePoint point, IDbConnection connection)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.Commit, point, connection, "Commit");
    }

    protected static void OnRollback(DbMonitorHelper monitor, MonitorTracePoint point, IDbConnection connection)
    {
      if (monitor != null)
        monitor.Raise(MonitorEventFilter.Rollback, point, connection, "Rollback");
    }
  }
}
