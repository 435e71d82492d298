using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Generates the INSERT, UPDATE and DELETE commands of a PgSqlDataAdapter from its select
  /// command's result (key columns from the reader's key info). Parameters are ":p1", ":p2" ...;
  /// with Quoted the table and column names are written in double quotes.
  /// </summary>
  public class PgSqlCommandBuilder : DbCommandBuilder, Devart.DbForge.Data.IDbCommandBuilder
  {
    /// <summary>
    /// The layout the commands are built from, when a derived builder keeps one.
    /// </summary>
    protected DataTable schemaTable;
    private PgSqlRowUpdatingEventHandler rowUpdatingHandler;

    public PgSqlCommandBuilder()
    {
      QuotePrefix = string.Empty;
      QuoteSuffix = string.Empty;
      ConflictOption = ConflictOption.OverwriteChanges;
    }

    public PgSqlCommandBuilder(PgSqlDataAdapter adapter)
      : this()
    {
      DataAdapter = adapter;
    }

    [DefaultValue(false)]
    public bool Quoted
    {
      get { return QuotePrefix == "\""; }
      set
      {
        QuotePrefix = value ? "\"" : string.Empty;
        QuoteSuffix = value ? "\"" : string.Empty;
      }
    }

    public new PgSqlDataAdapter DataAdapter
    {
      get { return (PgSqlDataAdapter)base.DataAdapter; }
      set { base.DataAdapter = value; }
    }

    public new PgSqlCommand GetInsertCommand()
    {
      return (PgSqlCommand)base.GetInsertCommand();
    }

    public new PgSqlCommand GetUpdateCommand()
    {
      return (PgSqlCommand)base.GetUpdateCommand();
    }

    public new PgSqlCommand GetDeleteCommand()
    {
      return (PgSqlCommand)base.GetDeleteCommand();
    }

    public override string QuoteIdentifier(string unquotedIdentifier)
    {
      if (!Quoted)
        return unquotedIdentifier;
      return "\"" + unquotedIdentifier.Replace("\"", "\"\"") + "\"";
    }

    public override string UnquoteIdentifier(string quotedIdentifier)
    {
      return PgSqlUtils.UnQuoteName(quotedIdentifier);
    }

    protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
    {
      PgSqlParameter pgSqlParameter = (PgSqlParameter)parameter;
      object providerType = row[SchemaTableColumn.ProviderType];
      if (providerType != null && providerType != DBNull.Value)
        pgSqlParameter.PgSqlType = (PgSqlType)Convert.ToInt32(providerType);
    }

    protected override string GetParameterName(int parameterOrdinal)
    {
      return "p" + parameterOrdinal.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected override string GetParameterName(string parameterName)
    {
      return parameterName;
    }

    protected override string GetParameterPlaceholder(int parameterOrdinal)
    {
      return ":" + GetParameterName(parameterOrdinal);
    }

    /// <summary>
    /// The select command's result layout with its key information.
    /// </summary>
    protected override DataTable GetSchemaTable(DbCommand sourceCommand)
    {
      using (DbDataReader reader = sourceCommand.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
        return GetUpdateSchemaTable(reader.GetSchemaTable());
    }

    /// <summary>
    /// Columns computed by expressions are marked read-only, so no command writes them.
    /// </summary>
    protected DataTable GetUpdateSchemaTable(DataTable table)
    {
      if (table == null)
        return null;
      foreach (DataRow row in table.Rows)
      {
        object isExpression = row[SchemaTableColumn.IsExpression];
        if (isExpression is bool && (bool)isExpression)
          row[SchemaTableOptionalColumn.IsReadOnly] = true;
      }
      return table;
    }

    protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
    {
      PgSqlDataAdapter pgSqlAdapter = (PgSqlDataAdapter)adapter;
      if (adapter == base.DataAdapter)
      {
        if (rowUpdatingHandler != null)
          pgSqlAdapter.RowUpdating -= rowUpdatingHandler;
        rowUpdatingHandler = null;
      }
      else
      {
        rowUpdatingHandler = (sender, e) => RowUpdatingHandler(e);
        pgSqlAdapter.RowUpdating += rowUpdatingHandler;
      }
    }
  }
}
