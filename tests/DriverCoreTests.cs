using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TransactionScope = System.Transactions.TransactionScope;
using Devart.Data.PostgreSql;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The driver against the test server: connect, execute and read, transactions.
  /// </summary>
  public class DriverCoreTests
  {
    static PgSqlConnection Open()
    {
      PgSqlConnection connection = new PgSqlConnection(TestServer.ConnectionString());
      connection.Open();
      return connection;
    }

    static object Scalar(PgSqlConnection connection, string sql)
    {
      using (PgSqlCommand command = new PgSqlCommand(sql, connection))
        return command.ExecuteScalar();
    }

    [Fact]
    public void ConnectAndQuery()
    {
      using (PgSqlConnection connection = Open())
      {
        Assert.Equal(ConnectionState.Open, connection.State);
        Assert.StartsWith("PostgreSQL", connection.ServerVersion);
        using (PgSqlDataReader reader = new PgSqlCommand("select 42 as n, 'abc'::text as s, null::int as z", connection).ExecuteReader())
        {
          Assert.True(reader.Read());
          Assert.Equal(42, reader.GetInt32(0));
          Assert.Equal("abc", reader.GetString(reader.GetOrdinal("s")));
          Assert.True(reader.IsDBNull(2));
          Assert.False(reader.Read());
        }
      }
    }

    [Fact]
    public void WrongPasswordGivesPgSqlException()
    {
      PgSqlConnection connection = new PgSqlConnection(TestServer.ConnectionString(password: "wrong-password") + ";Pooling=false;");
      PgSqlException e = Assert.Throws<PgSqlException>(() => connection.Open());
      Assert.Equal("28P01", e.ErrorCode);
      Assert.Equal(ConnectionState.Closed, connection.State);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ParametersRoundTrip(bool unprepared)
    {
      using (PgSqlConnection connection = Open())
      {
        // A tab inside a "--" comment leaves it open: the quote and :x after it are comment text.
        PgSqlCommand command = new PgSqlCommand("select :i::int, -- the\tuser's :x\n :s::text, :d::numeric, :t::timestamp, :b::bytea, :f::float8, :o::bool, :n::text", connection);
        command.UnpreparedExecute = unprepared;
        DateTime stamp = new DateTime(2024, 2, 29, 13, 14, 15, 123);
        command.Parameters.AddWithValue("i", -7);
        command.Parameters.AddWithValue("s", "it's ü");
        command.Parameters.AddWithValue("d", 12345.6789m);
        command.Parameters.AddWithValue("t", stamp);
        command.Parameters.AddWithValue("b", new byte[] { 0, 92, 255 });
        command.Parameters.AddWithValue("f", 2.5);
        command.Parameters.AddWithValue("o", true);
        command.Parameters.AddWithValue("n", DBNull.Value);
        using (PgSqlDataReader reader = command.ExecuteReader())
        {
          Assert.True(reader.Read());
          Assert.Equal(-7, reader.GetInt32(0));
          Assert.Equal("it's ü", reader.GetString(1));
          Assert.Equal(12345.6789m, reader.GetDecimal(2));
          Assert.Equal(stamp, reader.GetDateTime(3));
          Assert.Equal(new byte[] { 0, 92, 255 }, (byte[])reader.GetValue(4));
          Assert.Equal(2.5, reader.GetDouble(5));
          Assert.True(reader.GetBoolean(6));
          Assert.True(reader.IsDBNull(7));
        }
      }
    }

    [Fact]
    public void RolledBackTransactionLeavesNoRow()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "drop table if exists drivercore_tx; create table drivercore_tx(id int)");
        PgSqlTransaction transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead);
        Scalar(connection, "insert into drivercore_tx values (1)");
        transaction.Rollback();
        Assert.Equal(0L, Scalar(connection, "select count(*) from drivercore_tx"));

        // A savepoint undoes only the work after it; the connection's own Commit ends the transaction.
        transaction = connection.BeginTransaction();
        Scalar(connection, "insert into drivercore_tx values (2)");
        transaction.Save("before_three");
        Scalar(connection, "insert into drivercore_tx values (3)");
        transaction.Rollback("before_three");
        connection.Commit();
        Assert.Equal("2", Scalar(connection, "select string_agg(id::text, ',') from drivercore_tx"));
        connection.BeginTransaction().Rollback();
        Scalar(connection, "drop table drivercore_tx");
      }
    }

    [Fact]
    public void CancelledLongQueryStops()
    {
      using (PgSqlConnection connection = Open())
      {
        PgSqlCommand command = new PgSqlCommand("select pg_sleep(30)", connection);
        Thread canceller = new Thread(() => { Thread.Sleep(500); command.Cancel(); });
        Stopwatch watch = Stopwatch.StartNew();
        canceller.Start();
        PgSqlException e = Assert.Throws<PgSqlException>(() => command.ExecuteNonQuery());
        Assert.Equal("57014", e.ErrorCode);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        Assert.Equal(1, Scalar(connection, "select 1"));
      }
    }

    [Fact]
    public void CommandTimeoutCancelsAndKeepsTheConnectionInStep()
    {
      using (PgSqlConnection connection = Open())
      {
        PgSqlCommand command = new PgSqlCommand("select pg_sleep(4)", connection);
        command.CommandTimeout = 1;
        Stopwatch watch = Stopwatch.StartNew();
        Assert.Throws<TimeoutException>(() => command.ExecuteNonQuery());
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3));
        Assert.Equal(3, Scalar(connection, "select 3"));
      }
    }

    [Fact]
    public void ServerErrorKeepsTheConnectionUsable()
    {
      using (PgSqlConnection connection = Open())
      {
        PgSqlException e = Assert.Throws<PgSqlException>(() => Scalar(connection, "select * from drivercore_no_such_table"));
        Assert.Equal("42P01", e.ErrorCode);
        Assert.Equal(ConnectionState.Open, connection.State);
        Assert.Equal(2, Scalar(connection, "select 2"));
      }
    }

    [Fact]
    public void SeveralStatementsInOneCommandGiveSeveralResults()
    {
      using (PgSqlConnection connection = Open())
      using (PgSqlDataReader reader = new PgSqlCommand("select 1; select 'two'", connection).ExecuteReader())
      {
        Assert.True(reader.Read());
        Assert.Equal(1, reader.GetInt32(0));
        Assert.True(reader.NextResult());
        Assert.True(reader.Read());
        Assert.Equal("two", reader.GetString(0));
        Assert.False(reader.NextResult());
      }
    }

    [Fact]
    public void ClosingWithAnOpenTransactionRollsItBack()
    {
      using (PgSqlConnection connection = Open())
        Scalar(connection, "drop table if exists drivercore_close; create table drivercore_close(id int)");
      using (PgSqlConnection connection = Open())
      {
        connection.BeginTransaction();
        Scalar(connection, "insert into drivercore_close values (1)");
      }
      using (PgSqlConnection connection = Open())
      {
        Assert.Equal(0L, Scalar(connection, "select count(*) from drivercore_close"));
        Scalar(connection, "drop table drivercore_close");
      }
    }

    [Fact]
    public void TransactionScopeKeepsTheRowOnlyWhenCompleted()
    {
      using (PgSqlConnection connection = Open())
        Scalar(connection, "drop table if exists drivercore_scope; create table drivercore_scope(id int)");
      using (new TransactionScope())
      using (PgSqlConnection connection = Open())
        Scalar(connection, "insert into drivercore_scope values (1)");
      using (TransactionScope scope = new TransactionScope())
      {
        using (PgSqlConnection connection = Open())
          Scalar(connection, "insert into drivercore_scope values (2)");
        scope.Complete();
      }
      using (PgSqlConnection connection = Open())
      {
        Assert.Equal("2", Scalar(connection, "select string_agg(id::text, ',') from drivercore_scope"));
        Scalar(connection, "drop table drivercore_scope");
      }
    }

    [Fact]
    public void PageReaderAndNoticesAndPool()
    {
      using (PgSqlConnection connection = Open())
      {
        string notice = null;
        connection.InfoMessage += (sender, e) => notice = e.Message;
        Scalar(connection, "do $$ begin raise notice 'drivercore %', 5; end $$");
        Assert.Equal("drivercore 5", notice);
        using (PgSqlDataReader reader = new PgSqlCommand("select generate_series(1, 10)", connection).ExecutePageReader(CommandBehavior.Default, 3, 2))
        {
          Assert.True(reader.Read());
          Assert.Equal(4, reader.GetInt32(0));
          Assert.True(reader.Read());
          Assert.Equal(5, reader.GetInt32(0));
          Assert.False(reader.Read());
        }
        object pid = Scalar(connection, "select pg_backend_pid()");
        connection.Close();
        connection.Open();
        Assert.Equal(pid, Scalar(connection, "select pg_backend_pid()"));
        connection.Close();
        PgSqlConnection.ClearPool(connection);
        connection.Open();
        Assert.NotEqual(pid, Scalar(connection, "select pg_backend_pid()"));
      }
    }

    [Fact]
    public void StoredProcedureTakesItsParametersFromTheServer()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "create or replace function public.drivercore_f(a int, out b int, out c text) language sql as $$ select a * 2, 'x' $$");
        PgSqlCommand command = new PgSqlCommand("public.drivercore_f", connection);
        command.CommandType = CommandType.StoredProcedure;
        command.ParameterCheck = true;
        command.Prepare();
        command.Parameters["a"].Value = 21;
        command.ExecuteNonQuery();
        Assert.Equal(42, command.Parameters["b"].Value);
        Assert.Equal("x", command.Parameters["c"].Value.ToString());
        Scalar(connection, "drop function public.drivercore_f");
      }
    }

    [Fact]
    public void ParameterCheckDescribesAProcedureOncePerRun()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "create or replace procedure public.drivercore_bump(a int, inout n int) language plpgsql as $$ begin n := n + a; end $$");
        PgSqlCommand command = new PgSqlCommand("public.drivercore_bump", connection) { CommandType = CommandType.StoredProcedure, ParameterCheck = true };
        command.Parameters.AddWithValue("a", 1);
        command.Parameters.AddWithValue("n", 40).Direction = ParameterDirection.InputOutput;
        command.ExecuteNonQuery();
        command.ExecuteNonQuery();
        Assert.Equal(new[] { "a", "n" }, command.Parameters.Cast<PgSqlParameter>().Select(p => p.ParameterName));
        Assert.Equal(42, command.Parameters["n"].Value);
        Scalar(connection, "drop procedure public.drivercore_bump");
      }
    }

    [Fact]
    public void AdapterAndCommandBuilderWriteChangesBack()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "drop table if exists drivercore_ad; create table drivercore_ad(id int primary key, name text); insert into drivercore_ad values (1, 'a'), (2, 'b'), (3, 'c')");
        PgSqlDataAdapter adapter = new PgSqlDataAdapter("select id, name from drivercore_ad order by id", connection);
        new PgSqlCommandBuilder(adapter);
        DataTable table = new DataTable();
        Assert.Equal(3, adapter.Fill(table));
        table.Rows[0]["name"] = "A";
        table.Rows[1].Delete();
        table.Rows.Add(4, "d");
        Assert.Equal(3, adapter.Update(table));
        Assert.Equal("1A,3c,4d", Scalar(connection, "select string_agg(id || name, ',' order by id) from drivercore_ad"));

        // PgSqlDataTable fills itself and writes each change when updates are not cached.
        PgSqlDataTable self = new PgSqlDataTable("select id, name from drivercore_ad order by id", connection);
        self.Open();
        Assert.Equal(3, self.Rows.Count);
        self.CachedUpdates = false;
        self.Rows[0]["name"] = "z";
        Assert.Equal("1z,3c,4d", Scalar(connection, "select string_agg(id || name, ',' order by id) from drivercore_ad"));
        Scalar(connection, "drop table drivercore_ad");
      }
    }

    [Fact]
    public void DataTableWithoutCachedUpdatesDeletesAtOnce()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "drop table if exists drivercore_del; create table drivercore_del(id int primary key); insert into drivercore_del values (1), (2)");
        PgSqlDataTable table = new PgSqlDataTable("select id from drivercore_del order by id", connection) { CachedUpdates = false };
        table.Open();
        table.Rows[0].Delete();
        Assert.Equal("2", Scalar(connection, "select string_agg(id::text, ',') from drivercore_del"));
        Scalar(connection, "drop table drivercore_del");
      }
    }

    [Fact]
    public void ScriptRunsEveryStatement()
    {
      using (PgSqlConnection connection = Open())
      {
        PgSqlScript script = new PgSqlScript("create temp table drivercore_s(t text); insert into drivercore_s values ('a;b'); -- c;\n"
          + "do $$ begin insert into drivercore_s values ('x'); end $$; insert into drivercore_s values ('y')", connection);
        Assert.Equal(4, script.Statements.Count);
        script.Execute();
        Assert.Equal("a;b,x,y", Scalar(connection, "select string_agg(t, ',' order by t) from drivercore_s"));
      }
    }

    [Fact]
    public void MonitorReportsConnectAndBeginTransaction()
    {
      PgSqlMonitor monitor = new PgSqlMonitor();
      List<string> seen = new List<string>();
      using (PgSqlConnection connection = new PgSqlConnection(TestServer.ConnectionString() + ";Pooling=false"))
      {
        monitor.TraceEvent += (sender, e) => { if (e.Sender == connection) seen.Add(e.EventType + " " + e.TracePoint); };
        monitor.IsActive = true;
        try
        {
          connection.Open();
          connection.BeginTransaction().Rollback();
        }
        finally
        {
          monitor.IsActive = false;
        }
      }
      Assert.Contains("OpenConnection AfterEvent", seen);
      Assert.Contains("BeginTransaction AfterEvent", seen);
    }

    [Fact]
    public void LargeObjectAlerterAndMonitor()
    {
      PgSqlMonitor monitor = new PgSqlMonitor();
      int executes = 0;
      monitor.TraceEvent += (sender, e) => { if (e.EventType == Devart.Common.MonitorEventFilter.Execute) executes++; };
      monitor.IsActive = true;
      try
      {
        using (PgSqlConnection connection = Open())
        {
          byte[] data = new byte[70000];
          new Random(5).NextBytes(data);
          PgSqlTransaction transaction = connection.BeginTransaction();
          PgSqlLargeObject lo = new PgSqlLargeObject(connection);
          lo.Create();
          lo.Open();
          lo.Write(data, 0, data.Length);
          // A truncate below the position moves it to the new end: the next write follows it.
          lo.SetLength(10);
          lo.Write(data, 10, 3);
          Assert.Equal(13, lo.Length);
          lo.Write(data, 13, data.Length - 13);
          lo.Seek(0, System.IO.SeekOrigin.Begin);
          byte[] back = new byte[data.Length];
          int read = 0, n;
          while (read < back.Length && (n = lo.Read(back, read, back.Length - read)) > 0)
            read += n;
          lo.Close();
          lo.Remove();
          transaction.Commit();
          Assert.Equal(data, back);

          // Readers of one column type on two connections: a cursor read by the first belongs to
          // its connection.
          using (PgSqlConnection second = Open())
          using (PgSqlDataReader first = new PgSqlCommand("select 'c'::refcursor", connection).ExecuteReader())
          using (PgSqlDataReader other = new PgSqlCommand("select 'c'::refcursor", second).ExecuteReader())
          {
            Assert.True(first.Read());
            Assert.Same(connection, ((PgSqlCursor)first.GetProviderSpecificValue(0)).Connection);
          }

          ManualResetEvent signalled = new ManualResetEvent(false);
          string payload = null;
          PgSqlAlerter alerter = new PgSqlAlerter(connection, "drivercore_channel");
          alerter.Alert += (sender, e) => { payload = e.Payload; signalled.Set(); };
          // The second start follows a stop that closed the alerter's connection.
          foreach (string sent in new[] { "ping", "again" })
          {
            signalled.Reset();
            alerter.Start();
            using (PgSqlConnection other = Open())
              Scalar(other, "notify drivercore_channel, '" + sent + "'");
            Assert.True(signalled.WaitOne(5000));
            Assert.Equal(sent, payload);
            alerter.Stop();
          }
        }
        Assert.True(executes > 0);
      }
      finally
      {
        monitor.IsActive = false;
      }
    }

    [Fact]
    public void GetSchemaListsTablesAndColumnsOfASchema()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "drop schema if exists drivercore_meta cascade; create schema drivercore_meta; create table drivercore_meta.t1(id int primary key, name text); create table drivercore_meta.t2(x int)");
        Assert.True(connection.GetSchema().Rows.Count >= 30);
        DataTable tables = connection.GetSchema("Tables", new[] { "drivercore_meta" });
        Assert.Equal(new[] { "t1", "t2" }, new[] { (string)tables.Rows[0]["name"], (string)tables.Rows[1]["name"] });
        Assert.Equal(1, connection.GetSchema("Tables", new[] { "drivercore_meta", "t2" }).Rows.Count);
        DataTable columns = connection.GetSchema("Columns", new[] { "drivercore_meta", "t1" });
        Assert.Equal("id", columns.Rows[0]["name"]);
        Assert.Equal("text", columns.Rows[1]["typename"]);
        Scalar(connection, "drop schema drivercore_meta cascade");
      }
    }

    [Fact]
    public void FactoryObjectsWorkTogether()
    {
      PgSqlProviderFactory factory = PgSqlProviderFactory.Instance;
      using (System.Data.Common.DbConnection connection = factory.CreateConnection())
      {
        System.Data.Common.DbConnectionStringBuilder builder = factory.CreateConnectionStringBuilder();
        builder.ConnectionString = TestServer.ConnectionString();
        connection.ConnectionString = builder.ConnectionString;
        connection.Open();
        System.Data.Common.DbCommand command = factory.CreateCommand();
        command.Connection = connection;
        command.CommandText = "select :v::int + 1";
        System.Data.Common.DbParameter parameter = factory.CreateParameter();
        parameter.ParameterName = "v";
        parameter.Value = 41;
        command.Parameters.Add(parameter);
        Assert.Equal(42, command.ExecuteScalar());
        Assert.NotNull(factory.CreateCommandBuilder());
        Assert.NotNull(factory.CreateDataAdapter());
        Assert.NotNull(factory.CreateDataSourceEnumerator());
      }
    }

    [Fact]
    public void DependencyReportsAnInsert()
    {
      using (PgSqlConnection connection = Open())
      {
        Scalar(connection, "drop table if exists drivercore_dep; create table drivercore_dep(id int);"
          + "create or replace function drivercore_dep_notify() returns trigger language plpgsql as $$ begin perform pg_notify('table_changed_public.drivercore_dep', ''); return null; end $$;"
          + "create trigger drivercore_dep_t after insert on drivercore_dep for each statement execute function drivercore_dep_notify()");
        ManualResetEvent changed = new ManualResetEvent(false);
        PgSqlDependency dependency = new PgSqlDependency(new PgSqlCommand("select id from drivercore_dep", connection), 10);
        dependency.OnChange += (sender, e) => changed.Set();
        dependency.Start(connection);
        using (PgSqlConnection other = Open())
          Scalar(other, "insert into drivercore_dep values (1)");
        Assert.True(changed.WaitOne(5000));
        dependency.Stop();
        Scalar(connection, "drop table drivercore_dep; drop function drivercore_dep_notify()");
      }
    }

    [Fact]
    public void BatchedFetchReadsEveryRow()
    {
      using (PgSqlConnection connection = Open())
      {
        PgSqlCommand command = new PgSqlCommand("select g from generate_series(1, 250) g where g > :x", connection);
        command.Parameters.AddWithValue("x", 0);
        command.FetchAll = false;
        command.FetchSize = 100;
        int count = 0;
        using (PgSqlDataReader reader = command.ExecuteReader())
          while (reader.Read())
            Assert.Equal(++count, reader.GetInt32(0));
        Assert.Equal(250, count);
        Assert.Equal(3, Scalar(connection, "select 3"));
      }
    }
  }
}
