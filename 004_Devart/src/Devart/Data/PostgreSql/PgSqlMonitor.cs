/*
 * Routes trace events from the PostgreSQL provider (disconnects, command preparation and
 * execution, errors and transaction begin, commit and rollback) to whichever monitor instance is
 * active. Only one monitor is active at a time: switching IsActive on makes that instance the
 * shared singleton, and switching it off clears the singleton. The static Trace methods pass the
 * current singleton to the inherited handlers, so it is null when no monitor is active.
 */
namespace Devart.Data.PostgreSql {
  using System;
  using System.Data;
  using System.Security.Permissions;
  using System.ComponentModel;
  using System.Resources;

  using Devart.Common;

  [ResourceKey("DbMonitor_Description")]
  public class PgSqlMonitor : DbMonitorHelper, Devart.DbForge.Data.IDbMonitor {
    /// <summary>
    /// A weak reference, so this static field does not by itself keep an activated monitor alive.
    /// </summary>
    static WeakReference instance;

    internal static PgSqlMonitor SingletonInstance {
      get { return (PgSqlMonitor)Devart.Common.Utils.GetWeakTarget(instance); }
      set { Devart.Common.Utils.SetWeakTarget(ref instance, value); }
    }

    [MergableProperty(false)]
    public override bool IsActive {
      // Casting to object forces a reference comparison.
      get { return (object)SingletonInstance == (object)this; }
      set {
        // Acts only on a real change, so setting the current state again does nothing; activating
        // another instance replaces the singleton, and the previous one then reads false.
        if (((object)SingletonInstance == (object)this) != value) {
          SetMonitorActive(value);
          SingletonInstance = value ? this : null;
        }
      }
    }

    protected override bool DbMonitorAppAvailable {
      get { return true; }
    }

    protected override string ProductName {
      get { return "dotConnect for PostgreSQL"; }
    }

    protected override void GetParameterInfo(IDbDataParameter parameter, out string name, out string dbType, out string direction, out string value) {
      base.GetParameterInfo(parameter, out name, out dbType, out direction, out value);
      // Replaces the inherited type name with the PostgreSQL-specific type; a parameter that is
      // not a PgSqlParameter throws InvalidCastException here.
      dbType = ((PgSqlParameter)parameter).PgSqlType.ToString();
    }

    internal static void TraceDisconnect(DbForge.Data.MonitorTracePoint point, object obj) {
      OnDisconnect(SingletonInstance, point, obj);
    }

    internal static void TraceExecute(DbForge.Data.MonitorTracePoint point, IDbCommand command, string text, int time) {
      OnExecute(SingletonInstance, point, command, text, time);
    }

    internal static void TracePrepare(DbForge.Data.MonitorTracePoint point, IDbCommand command, string text) {
      OnPrepare(SingletonInstance, point, command, text);
    }

    internal static void TraceError(Exception e, object obj) {
      OnError(SingletonInstance, e, obj);
    }

    internal static void TraceBeginTransaction(DbForge.Data.MonitorTracePoint point, PgSqlConnection connection) {
      OnBeginTransaction(SingletonInstance, point, connection);
    }

    internal static void TraceCommit(DbForge.Data.MonitorTracePoint point, PgSqlConnection connection) {
      OnCommit(SingletonInstance, point, connection);
    }

    internal static void TraceRollback(DbForge.Data.MonitorTracePoint point, PgSqlConnection connection) {
      OnRollback(SingletonInstance, point, connection);
    }
  }
}
