using System;
using System.Collections.Generic;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// The layout of a named composite type, read from the server's catalog. Types once described
  /// are kept by their OID so that the value readers can find them.
  /// </summary>
  public class PgSqlRowType
  {
    private static readonly Dictionary<int, PgSqlRowType> cache = new Dictionary<int, PgSqlRowType>();

    private const string DescribeSql =
      "SELECT n.nspname, t.typname, a.attname, a.atttypid, " +
      "CASE WHEN at.typtype = 'c' THEN 1 WHEN at.typcategory = 'A' THEN 2 WHEN at.typtype = 'd' THEN at.typbasetype ELSE at.oid END, " +
      "at.typelem " +
      "FROM pg_type t JOIN pg_namespace n ON n.oid = t.typnamespace " +
      "LEFT JOIN pg_attribute a ON a.attrelid = t.typrelid AND a.attnum > 0 AND NOT a.attisdropped " +
      "LEFT JOIN pg_type at ON at.oid = a.atttypid " +
      "WHERE t.oid = :oid AND t.typtype = 'c' ORDER BY a.attnum";

    private readonly string name;
    private readonly PgSqlAttributeCollection attributes = new PgSqlAttributeCollection();

    private PgSqlRowType(string name)
    {
      this.name = name;
    }

    public string Name { get { return name; } }

    public PgSqlAttributeCollection Attributes { get { return attributes; } }

    /// <summary>
    /// Describes the composite type with this OID through the connection and keeps it; returns
    /// null when the OID is no composite type.
    /// </summary>
    public static PgSqlRowType Create(int oid, PgSqlConnection connection)
    {
      PgSqlRowType rowType = null;
      List<object[]> rows = new List<object[]>();
      using (PgSqlCommand command = new PgSqlCommand(DescribeSql, connection))
      {
        command.Parameters.AddWithValue("oid", oid);
        using (PgSqlDataReader reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            object[] values = new object[6];
            reader.GetValues(values);
            rows.Add(values);
          }
        }
      }
      foreach (object[] row in rows)
      {
        if (rowType == null)
        {
          string schema = (string)row[0];
          rowType = new PgSqlRowType(schema == "public" || schema == "pg_catalog" ? (string)row[1] : schema + "." + row[1]);
        }
        if (row[2] == null || row[2] is DBNull)
          continue;
        int typeOid = Convert.ToInt32(row[3]);
        PgSqlType type = ToPgSqlType(Convert.ToInt32(row[4]));
        PgSqlRowType nested = type == PgSqlType.Row ? Create(typeOid, connection) : null;
        rowType.attributes.Add(new PgSqlAttribute((string)row[2], type, typeOid, ToPgSqlType(Convert.ToInt32(row[5])), nested));
      }
      if (rowType != null)
        lock (cache)
          cache[oid] = rowType;
      return rowType;
    }

    /// <summary>Describes the composite type of that name (as SQL writes it, e.g. "myschema.address").</summary>
    public static PgSqlRowType GetRowType(string name, PgSqlConnection connection)
    {
      object oid;
      using (PgSqlCommand command = new PgSqlCommand("SELECT CAST(CAST(:name AS text) AS regtype)::oid", connection))
      {
        command.Parameters.AddWithValue("name", name);
        oid = command.ExecuteScalar();
      }
      return Create(Convert.ToInt32(oid), connection);
    }

    /// <summary>The described named composite type of that OID, or null (anonymous records have no layout).</summary>
    public static PgSqlRowType GetNotAnonymous(int oid)
    {
      lock (cache)
      {
        PgSqlRowType rowType;
        return cache.TryGetValue(oid, out rowType) ? rowType : null;
      }
    }

    private static PgSqlType ToPgSqlType(int oid)
    {
      if (oid == 0)
        return PgSqlType.Text;
      return Enum.IsDefined(typeof(PgSqlType), oid) ? (PgSqlType)oid : PgSqlType.Text;
    }

    public override string ToString()
    {
      return name;
    }
  }
}
