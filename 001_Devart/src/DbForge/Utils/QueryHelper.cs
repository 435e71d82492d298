using System;
using System.Data;
using Devart.DbForge.Data;

namespace Devart.DbForge.Utils
{
  /// <summary>
  /// Runs metadata queries on a connection support.
  /// </summary>
  public static class QueryHelper
  {
    /// <summary>
    /// Runs the text on the command (which already has its connection) and returns the reader.
    /// </summary>
    public static IDataReader ExecuteReader(IDbCommandExtension command, string sql, IServerInformation serverInformation)
    {
      command.CommandText = sql;
      return command.ExecuteReader();
    }

    /// <summary>
    /// Runs the text on a connection locked for the call and hands the reader to the action.
    /// </summary>
    public static void ExecuteReader(IDataConnectionSupport connectionSupport, string sql, Action<IDataReader> action)
    {
      IDbConnectionExtension connection = connectionSupport.LockIDbConnection();
      try
      {
        IDbCommandExtension command = connectionSupport.CreateCommand(sql);
        command.Connection = connection;
        using (IDataReader reader = command.ExecuteReader())
          action(reader);
      }
      finally
      {
        connectionSupport.UnlockIDbConnection(connection);
      }
    }
  }
}
