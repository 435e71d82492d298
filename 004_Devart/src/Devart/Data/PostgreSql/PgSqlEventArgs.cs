using System;
using System.Data;
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Notices and warnings the server sent (PgSqlConnection.InfoMessage).
  /// </summary>
  public sealed class PgSqlInfoMessageEventArgs : EventArgs
  {
    internal PgSqlInfoMessageEventArgs(PgSqlErrorCollection errors)
    {
      Errors = errors;
    }

    public PgSqlErrorCollection Errors { get; private set; }

    public string Message
    {
      get { return Errors != null && Errors.Count > 0 ? Errors[0].Message : string.Empty; }
    }
  }

  /// <summary>
  /// An error the server reported (PgSqlConnection.Error).
  /// </summary>
  public sealed class PgSqlErrorEventArgs : EventArgs
  {
    internal PgSqlErrorEventArgs(PgSqlError error)
    {
      Error = error;
    }

    public PgSqlError Error { get; private set; }
  }

  /// <summary>
  /// A NOTIFY received on the connection: the sending backend, the channel and the payload.
  /// </summary>
  public sealed class PgSqlNotificationEventArgs : EventArgs
  {
    internal PgSqlNotificationEventArgs(int processId, string condition, string additionalMessage)
    {
      ProcessId = processId;
      Condition = condition;
      AdditionalMessage = additionalMessage;
    }

    public int ProcessId { get; private set; }
    public string Condition { get; private set; }
    public string AdditionalMessage { get; private set; }
  }

  /// <summary>
  /// A keyboard-interactive prompt of an SSH server; the handler fills in Responses.
  /// </summary>
  public sealed class PgSqlAuthenticationPromptEventArgs : EventArgs
  {
    internal PgSqlAuthenticationPromptEventArgs(string user, string prompt, string[] promptDescriptions, string[] promptHints)
    {
      User = user;
      Prompt = prompt;
      PromptDescriptions = promptDescriptions;
      PromptHints = promptHints;
    }

    public string User { get; private set; }
    public string Prompt { get; private set; }
    public string[] PromptDescriptions { get; private set; }
    public string[] PromptHints { get; private set; }
    public string[] Responses { get; set; }
  }

  /// <summary>
  /// A row about to be sent to the server by PgSqlDataAdapter.Update.
  /// </summary>
  public sealed class PgSqlRowUpdatingEventArgs : RowUpdatingEventArgs
  {
    public PgSqlRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
      : base(row, command, statementType, tableMapping)
    {
    }

    public new PgSqlCommand Command
    {
      get { return (PgSqlCommand)base.Command; }
      set { base.Command = value; }
    }
  }

  /// <summary>
  /// A row PgSqlDataAdapter.Update has sent to the server.
  /// </summary>
  public sealed class PgSqlRowUpdatedEventArgs : RowUpdatedEventArgs
  {
    public PgSqlRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
      : base(row, command, statementType, tableMapping)
    {
    }

    public new PgSqlCommand Command
    {
      get { return (PgSqlCommand)base.Command; }
    }
  }

  /// <summary>
  /// A row the loader could not store.
  /// </summary>
  public sealed class PgSqlLoaderErrorEventArgs : EventArgs
  {
    internal PgSqlLoaderErrorEventArgs(Exception exception)
    {
      Exception = exception;
    }

    public Exception Exception { get; private set; }
    public bool Ignore { get; set; }
  }
}
