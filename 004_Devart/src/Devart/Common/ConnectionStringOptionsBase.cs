using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace Devart.Common
{
  /// <summary>
  /// A parsed connection string: every key is mapped through the provider's keyword table to its
  /// canonical name (an unknown key is refused), and the derived options read typed values by
  /// canonical name.
  /// </summary>
  internal abstract class ConnectionStringOptionsBase
  {
    private readonly string connectionString;
    private readonly Hashtable values;

    protected ConnectionStringOptionsBase(string connectionString, Hashtable keywords, bool useOdbcRules)
    {
      this.connectionString = connectionString ?? string.Empty;
      values = Utils.CreateHashtable(true);
      System.Data.Common.DbConnectionStringBuilder parser = new System.Data.Common.DbConnectionStringBuilder(useOdbcRules);
      parser.ConnectionString = this.connectionString;
      foreach (string key in parser.Keys)
      {
        object canonical = keywords[key];
        if (canonical == null)
          throw new ArgumentException(MessageResources.GetString("KeywordNotSupported", key));
        values[(string)canonical] = Convert.ToString(parser[key], CultureInfo.InvariantCulture);
      }
    }

    protected ConnectionStringOptionsBase(ConnectionStringOptionsBase options)
    {
      connectionString = options.connectionString;
      values = (Hashtable)options.values.Clone();
    }

    protected string ReadOption(string name, string defaultValue)
    {
      string value = values[name] as string;
      return value ?? defaultValue;
    }

    protected int ReadOption(string name, int defaultValue)
    {
      string value = values[name] as string;
      if (value == null)
        return defaultValue;
      int result;
      if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        throw new ArgumentException(MessageResources.GetString("InvalidConnectionOptionValue", name));
      return result;
    }

    protected bool ReadOption(string name, bool defaultValue)
    {
      string value = values[name] as string;
      if (value == null)
        return defaultValue;
      switch (value.Trim().ToLowerInvariant())
      {
        case "true": case "yes": case "1": case "on":
          return true;
        case "false": case "no": case "0": case "off":
          return false;
      }
      throw new ArgumentException(MessageResources.GetString("InvalidConnectionOptionValue", name));
    }

    /// <summary>
    /// The connection string without the given option (by canonical name), e.g. without the password.
    /// </summary>
    protected string ToStringWithout(string name)
    {
      StringBuilder sb = new StringBuilder();
      foreach (DictionaryEntry entry in values)
      {
        if (string.Equals((string)entry.Key, name, StringComparison.OrdinalIgnoreCase))
          continue;
        System.Data.Common.DbConnectionStringBuilder.AppendKeyValuePair(sb, (string)entry.Key, (string)entry.Value);
      }
      return sb.ToString();
    }

    public virtual string ToDisplayString(bool safe)
    {
      return ToString();
    }

    public virtual bool Enlist
    {
      get { return false; }
    }

    public virtual bool TransactionScopeLocal
    {
      get { return false; }
    }

    public virtual bool ValidateConnection
    {
      get { return false; }
    }

    public string GetInitializationCommand()
    {
      return ReadOption("initialization command", string.Empty);
    }

    public string GetRunOnceCommand()
    {
      return ReadOption("run once command", string.Empty);
    }

    public override string ToString()
    {
      return connectionString;
    }

    public override bool Equals(object obj)
    {
      ConnectionStringOptionsBase other = obj as ConnectionStringOptionsBase;
      return other != null && other.GetType() == GetType() && GetInitializationCommand() == other.GetInitializationCommand();
    }

    /// <summary>
    /// Built from the lower-cased host, user and database, so options that the derived Equals
    /// finds equal always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      string key = (ReadOption("host", "") + "|" + ReadOption("user id", "") + "|" + ReadOption("database", "")).ToLowerInvariant();
      return key.GetHashCode();
    }
  }
}
