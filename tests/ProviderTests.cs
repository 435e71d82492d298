using System;
using System.Data;
using System.Linq;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Interfaces;
using Devart.DbForge.DbObjects.PostgreSql;
using Devart.DbForge.PostgreSql;
using Devart.Shell;
using Xunit;

namespace Tests
{
  [Collection("Shell")]
  public class ProviderTests
  {
    private static IDataConnectionSupport OpenSupport()
    {
      IDataConnectionSupport support = ServiceManager.Container.Resolve<IDataConnectionSupport>();
      support.ConnectionString = TestServer.ConnectionString();
      support.Open();
      return support;
    }

    [Fact]
    public void ShellGivesConnectionSupportThatListsDatabasesAndRunsQueries()
    {
      TestServer.StartShell();
      IDataConnectionSupport support = OpenSupport();
      try
      {
        Assert.IsType<PgSqlDataConnectionSupport>(support);
        Assert.StartsWith("15.", support.ServerInformation.ServerVersion);
        string[] names = support.GetDatabaseNames(null, true);
        Assert.Contains("postgres", names);
        Assert.DoesNotContain("template1", names);
        Assert.Equal("postgres", support.FindDatabase("postgres", null).Name);

        var executor = (SqlExecutor)ServiceManager.Container.Resolve<ISqlExecutor>();
        executor.ConnectionSupport = support;
        // The semicolons in the string, the dollar-quoted string and the comment split nothing.
        executor.Sql = "SELECT ';' AS a; -- ; \nSELECT $x$;$x$ AS b, 2 AS c";
        executor.Start(true);
        Assert.Empty(executor.Errors);
        Assert.Equal(2, executor.Results.Count);
        Assert.Equal(";", executor.Results[0].Rows[0]["a"]);
        Assert.Equal(";", executor.Results[1].Rows[0]["b"]);
      }
      finally
      {
        support.Close();
      }
    }

    [Fact]
    public void ExecutorGoesOnAfterAnErrorUnlessStopOnError()
    {
      TestServer.StartShell();
      IDataConnectionSupport support = OpenSupport();
      try
      {
        foreach (bool stop in new[] { false, true })
        {
          var executor = (SqlExecutor)ServiceManager.Container.Resolve<ISqlExecutor>();
          executor.ConnectionSupport = support;
          ((IPropertyProvider)executor).SetProperty("PropertyStopOnError", stop);
          executor.Sql = "SELECT * FROM provider_no_such_table; SELECT 1";
          executor.Start(true);
          Assert.Single(executor.Errors);
          Assert.Equal(stop ? 0 : 1, executor.Results.Count);
        }
      }
      finally
      {
        support.Close();
      }
    }

    [Fact]
    public void ExecutorRunsTwoStatementsWithAParameter()
    {
      TestServer.StartShell();
      IDataConnectionSupport support = OpenSupport();
      try
      {
        var executor = (SqlExecutor)ServiceManager.Container.Resolve<ISqlExecutor>();
        executor.ConnectionSupport = support;
        executor.Parameters.Add(new Devart.Data.PostgreSql.PgSqlParameter("a", 41));
        executor.Sql = "SELECT CAST(:a AS int) AS x; SELECT CAST(:a AS int) + 1 AS y";
        executor.Start(true);
        Assert.Empty(executor.Errors);
        Assert.Single(executor.Parameters);
        Assert.Equal(41, Convert.ToInt32(executor.Results[0].Rows[0]["x"]));
        Assert.Equal(42, Convert.ToInt32(executor.Results[1].Rows[0]["y"]));
      }
      finally
      {
        support.Close();
      }
    }

    [Fact]
    public void ExecutorCancelStopsALongQuery()
    {
      TestServer.StartShell();
      IDataConnectionSupport support = OpenSupport();
      try
      {
        var executor = (SqlExecutor)ServiceManager.Container.Resolve<ISqlExecutor>();
        executor.ConnectionSupport = support;
        executor.Sql = "SELECT pg_sleep(30)";
        var watch = System.Diagnostics.Stopwatch.StartNew();
        executor.Start(false);
        System.Threading.Thread.Sleep(500);
        executor.Cancel();
        while (!executor.IsDone && watch.Elapsed.TotalSeconds < 20)
          System.Threading.Thread.Sleep(50);
        Assert.True(executor.IsDone);
        Assert.True(watch.Elapsed.TotalSeconds < 10);
        Assert.Empty(executor.Results);
      }
      finally
      {
        support.Close();
      }
    }

    [Fact]
    public void ServerVersionRangeTakes15AndNot16()
    {
      var support = new PgSqlDataConnectionSupport();
      var info = (IPropertyProvider)support.ServerInformation;
      info.SetProperty("ServerVersion", "PostgreSQL 15.4 on x86_64-pc-linux-gnu");
      Assert.True(support.ServerInformation.IsPropertySupported("SupportPgSqlServer"));
      Assert.Equal("15.4", support.ServerInformation.GetProperty("ServerVersion"));
      // A clone keeps the version (and so the verdict).
      var clone = (IServerInformation)((ICloneable)support.ServerInformation).Clone();
      Assert.Equal("15.4", clone.ServerVersion);
      Assert.True(clone.IsPropertySupported("SupportPgSqlServer"));
      info.SetProperty("ServerVersion", "PostgreSQL 16.0 on x86_64-pc-linux-gnu");
      Assert.False(support.ServerInformation.IsPropertySupported("SupportPgSqlServer"));
      info.SetProperty("ServerVersion", "PostgreSQL 8.2.1");
      Assert.False(support.ServerInformation.IsPropertySupported("SupportPgSqlServer"));
    }

    // A schema looked up by name gives that schema only.
    [Fact]
    public void SchemaQueryByNameGivesOnlyThatSchema()
    {
      TestServer.StartShell();
      IDataConnectionSupport support = OpenSupport();
      try
      {
        string sql = PgSqlDatabase.GetSchemasSql(SchemaType.Source, new object[] { "public" }, support.ServerInformation, "postgres");
        var names = new System.Collections.Generic.List<string>();
        Devart.DbForge.Utils.QueryHelper.ExecuteReader(support, sql, reader => { while (reader.Read()) names.Add(reader.GetString(0)); });
        Assert.Equal(new[] { "public" }, names);
      }
      finally
      {
        support.Close();
      }
    }

    [Fact]
    public void TypesMapKeepsTimeAndExactness()
    {
      TestServer.StartShell();
      var map = new PgSqlTypesMap(null);
      var type = new PgSqlColumnType();
      map.SetType(type, typeof(DateTime), 0, 0, 0);
      Assert.Equal("timestamp without time zone", type.Name);
      map.SetType(type, typeof(decimal), 0, 0, 0);
      Assert.Equal("numeric", type.Name);
      map.SetType(type, System.Data.OleDb.OleDbType.Guid, 0, 0, 0);
      Assert.Equal("uuid", type.Name);
      map.SetType(type, System.Data.Odbc.OdbcType.Double, 0, 0, 0);
      Assert.Equal("double precision", type.Name);
    }
    private static ObjectModelName Name(params string[] parts)
    {
      var name = new ObjectModelName(ServiceManager.Container.Resolve<ISchemaObjectNameConverter>());
      string[] keys = { "Database", "Schema", "Table", "Member" };
      for (int i = 0; i < parts.Length; i++)
        name.Parts.Add(keys[i], parts[i]);
      return name;
    }

    private static PgSqlColumnModel ColumnModel(string table, string column, string type, bool nullable)
    {
      var model = new PgSqlColumnModel(Name("db", "public", table, column), null) { Nullable = nullable };
      var dataType = new PgSqlDataTypeModel(Name("db", "pg_catalog", type), DbObjectType.SystemDataType, null) { IsSystemType = true };
      model.DataType = new DbObjectReference { Name = type, Type = DbObjectType.SystemDataType, Object = dataType };
      return model;
    }

    private static PgSqlColumn Column(PgSqlTable table, PgSqlColumnModel model)
    {
      var column = new PgSqlColumn(ServiceManager.Container, model.Name, table);
      column.InitializeFromModel(model);
      return column;
    }

    [Fact]
    public void NarrowingPairWarnsOfOverflowAndWideningDoesNot()
    {
      TestServer.StartShell();
      var compatibility = ServiceManager.Container.Resolve<TypesCompatibility>();
      var table = new PgSqlTable(ServiceManager.Container, "t", "db", "public", null, null);
      PgSqlColumn big = Column(table, ColumnModel("t", "big", "bigint", false));
      PgSqlColumn small = Column(table, ColumnModel("t", "small", "integer", false));

      ConversionFlags narrowing = compatibility.IsTypesCompatible(big, small);
      Assert.Equal(ConversionFlags.B, narrowing);
      ColumnWarningTypes warning = compatibility.GetWarningType(big, small, narrowing);
      Assert.Equal(ColumnWarningTypes.DifferOverflowMaskName, warning);

      ConversionFlags widening = compatibility.IsTypesCompatible(small, big);
      Assert.Equal(ColumnWarningTypes.Default, compatibility.GetWarningType(small, big, widening));
      // A nullable source going to a NOT NULL target adds the nullability warning.
      PgSqlColumn nullable = Column(table, ColumnModel("t", "n", "integer", true));
      Assert.Equal(ColumnWarningTypes.DifferParameters, compatibility.GetWarningType(nullable, big, compatibility.IsTypesCompatible(nullable, big)));
    }

    [Fact]
    public void TableModelBecomesTableWithColumnsAndKeys()
    {
      TestServer.StartShell();
      var table = new PgSqlTableModel(Name("db", "public", "orders"), null);
      PgSqlColumnModel id = ColumnModel("orders", "id", "integer", false);
      PgSqlColumnModel code = ColumnModel("orders", "code", "character varying", true);
      table.Members.Add(id);
      table.Members.Add(code);
      var pk = new PgSqlUniqueKeyModel(Name("db", "public", "orders", "orders_pkey"), null) { IsPrimary = true };
      pk.AddReference(new DbObjectReference { Name = "id", Type = DbObjectType.Column, Object = id, Description = "TargetColumns" });
      var unique = new PgSqlUniqueKeyModel(Name("db", "public", "orders", "orders_code_key"), null);
      unique.AddReference(new DbObjectReference { Name = "code", Type = DbObjectType.Column, Object = code, Description = "TargetColumns" });
      table.Members.Add(pk);
      table.Members.Add(unique);

      var transformer = ServiceManager.Container.Resolve<IDbObjectTransformer>();
      var result = (PgSqlTable)transformer.ToDbObjectFromModel(ServiceManager.Container, table, null);

      Assert.Equal("orders", result.Name);
      Assert.Equal(new[] { "id", "code" }, result.Columns.Cast<DbColumn>().Select(c => c.Name));
      Assert.Equal("integer", result.Columns["id"].DataType.Name);
      Assert.Equal("orders_pkey", result.PrimaryKey.Name);
      Assert.Same(result.Columns["id"], result.PrimaryKey.Columns[0]);
      var key = (PgSqlUniqueKey)result.Constraints[result.Constraints.IndexOf("orders_code_key")];
      Assert.False(key.IsPrimary);
      Assert.Same(result.Columns["code"], key.Columns[0]);
      // A column that alone makes a unique key is marked unique.
      Assert.True(result.Columns["code"].IsUnique);
    }
  }
}
