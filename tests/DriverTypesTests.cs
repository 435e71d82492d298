using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Devart.Data.PostgreSql;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The driver's PostgreSQL value types: parsing the text forms the server sends and writing
  /// them back in a form the server accepts.
  /// </summary>
  public class DriverTypesTests
  {
    [Theory]
    [InlineData("2020-01-31 12:34:56.123456")]
    [InlineData("2020-01-31 00:00:00")]
    [InlineData("0044-03-15 12:00:00 BC")]
    [InlineData("2020-01-31 12:34:56.5+05:30")]
    [InlineData("1999-12-31 23:59:59-08")]
    [InlineData("infinity")]
    [InlineData("-infinity")]
    public void TimeStampTextRoundTrips(string text)
    {
      Assert.Equal(text, PgSqlTimeStamp.Parse(text).ToString());
    }

    [Fact]
    public void TimeStampArithmeticKeepsMicrosecondsAndCrossesEras()
    {
      PgSqlTimeStamp epoch = new PgSqlTimeStamp(2000, 1, 1);
      Assert.Equal("1999-12-31 23:59:59.999999", epoch.AddMicroseconds(-1).ToString());
      Assert.Equal("2000-03-01 00:00:00", epoch.AddDays(60).ToString());
      Assert.Equal("0001-12-31 00:00:00 BC", new PgSqlTimeStamp(1, 1, 1).AddDays(-1).ToString());
      Assert.Equal(-1, new PgSqlTimeStamp(1, 1, 1).AddDays(-1).Year);
      // 2^57 + 1 microseconds is beyond the precision of a double.
      Assert.Equal("6566-10-29 20:41:15.855873", epoch.AddMicroseconds((1L << 57) + 1).ToString());
      Assert.Equal("148133-01-18 00:00:00", epoch.AddDays(53374000).ToString());
      Assert.Equal(new DateTime(2020, 1, 31, 12, 0, 0).AddTicks(1230), PgSqlTimeStamp.Parse("2020-01-31 12:00:00.000123").Value);
      Assert.True(PgSqlTimeStamp.NegativeInfinity.CompareTo(PgSqlTimeStamp.MinValue) < 0);
      Assert.Throws<FormatException>(() => PgSqlTimeStamp.Parse("2020-01-31x"));
      Assert.Equal(-(5 * 3600 + 30 * 60), PgSqlTimeStamp.GetTimeZoneOffset("-05:30"));
      Assert.Equal("0005-02-29", PgSqlTimeStamp.Parse("0005-02-29 BC").ToString("yyyy-MM-dd"));
      Assert.Equal("12345-06-07", PgSqlTimeStamp.Parse("12345-06-07").ToString("yyyy-MM-dd"));
    }

    [Fact]
    public void TimeParsesAndFormats()
    {
      Assert.Equal("24:00:00", PgSqlTime.Parse("24:00:00").ToString());
      PgSqlTime t = PgSqlTime.Parse("12:00:00.000001-03:30");
      Assert.Equal("12:00:00.000001-03:30", t.ToString());
      Assert.Equal("12:00:00.000-03:30", t.ToString("HH24:MI:SS.MSTZ"));
      Assert.Equal(new TimeSpan(0, 1, 2, 3, 500), (TimeSpan)PgSqlTime.Parse("01:02:03.5"));
      Assert.Throws<FormatException>(() => PgSqlTime.Parse("25:00:00"));
    }

    [Fact]
    public void IntervalKeepsMicrosecondsAndCountsYearsAndMonths()
    {
      Assert.Equal("1 Days 02:00:00.000123", new PgSqlInterval(0, 1, 7200.000123).ToString());
      Assert.Equal("-00:00:00.5", new PgSqlInterval(0, 0, -0.5).ToString());
      Assert.Equal("100:00:00", new PgSqlInterval(0, 0, 360000).ToString());
      Assert.Equal(TimeSpan.FromDays(365 + 60), (TimeSpan)new PgSqlInterval(14, 0, 0));
      Assert.Equal(36500, new PgSqlInterval(TimeSpan.FromDays(36500)).TotalDays);
    }

    [Fact]
    public void ArrayParsesAndWritesTwoDimensions()
    {
      PgSqlArray array = PgSqlArray.Parse("{{1,2,3},{4,5,6}}", PgSqlType.Int);
      Assert.Equal(2, array.Rank);
      Assert.Equal(4, array.GetValue(2, 1));
      Assert.Equal("{{1,2,3},{4,5,6}}", array.ToString());
      Assert.Equal(3, array.GetUpperBound(2));
      Assert.Throws<ArgumentOutOfRangeException>(() => array.GetValue(3, 1));
      Assert.Empty(PgSqlArray.Parse("{}", PgSqlType.Int));
      Assert.Contains(PgSqlArray.Null, new HashSet<PgSqlArray> { PgSqlArray.Null });
    }

    [Fact]
    public void ArrayKeepsLowerBoundsOtherThanOne()
    {
      PgSqlArray array = PgSqlArray.Parse("[0:1][-1:0]={{1,2},{3,4}}", PgSqlType.Int);
      Assert.Equal(-1, array.GetLowerBound(2));
      Assert.Equal(0, array.GetUpperBound(2));
      Assert.Equal("[0:1][-1:0]={{1,2},{3,4}}", array.ToString());
    }

    [Fact]
    public void ArrayUnescapesQuotedText()
    {
      PgSqlArray array = PgSqlArray.Parse("{\"a\\\"b\",\"c\\\\d\",plain,NULL,\"NULL\"}", PgSqlType.Text);
      Assert.Equal("a\"b", array.GetValue(1));
      Assert.Equal("c\\d", array.GetValue(2));
      Assert.Equal("plain", array.GetValue(3));
      Assert.Null(array.GetValue(4));
      Assert.Equal("NULL", array.GetValue(5));
      Assert.EndsWith(",NULL,\"NULL\"}", array.ToString());
    }

    [Theory]
    [InlineData("192.168.0.1")]
    [InlineData("10.0.0.0/8")]
    [InlineData("2001:db8::/32")]
    public void InetTextRoundTrips(string text)
    {
      Assert.Equal(text, PgSqlInet.Parse(text).ToString());
    }

    [Fact]
    public void MacAddrReadsEitherSeparatorAndWritesColons()
    {
      Assert.Equal("08:00:2b:01:02:03", PgSqlMacAddr.Parse("08-00-2B-01-02-03").ToString());
      Assert.Equal("08:00:2b:01:02:03:04:05", PgSqlMacAddr.Parse("08:00:2b:01:02:03:04:05").ToString());
      Assert.Throws<FormatException>(() => PgSqlMacAddr.Parse("08:00:2b"));
    }

    [Fact]
    public void GeometricTextRoundTrips()
    {
      Assert.Equal("(1.5,-2)", PgSqlPoint.Parse("(1.5,-2)").ToString());
      Assert.Equal("{1,-1,0}", PgSqlLine.Parse("{1,-1,0}").ToString());
      Assert.Equal("[(0,0),(1,1e+20)]", PgSqlLSeg.Parse("[(0,0),(1,1e+20)]").ToString().Replace("E+", "e+"));
      Assert.Equal("(2,2),(0,0)", PgSqlBox.Parse("(0,2),(2,0)").ToString());
      Assert.Equal("<(1,2),3>", PgSqlCircle.Parse("<(1,2),3>").ToString());
      PgSqlPath open = PgSqlPath.Parse("[(0,0),(1,1),(2,0)]");
      Assert.False(open.IsClosedPath);
      Assert.Equal("[(0,0),(1,1),(2,0)]", open.ToString());
      Assert.Equal("((0,0),(1,1))", PgSqlPath.Parse("((0,0),(1,1))").ToString());
      Assert.Equal(3, PgSqlPolygon.Parse("((0,0),(1,0),(1,1))").Points.Length);
      Assert.Throws<FormatException>(() => PgSqlPoint.Parse("(1,2,3)"));
    }

    [Theory]
    [InlineData("[1,5)")]
    [InlineData("(,5)")]
    [InlineData("[3,)")]
    [InlineData("empty")]
    [InlineData("[-2147483648,2147483647)")]
    public void IntRangeTextRoundTrips(string text)
    {
      Assert.Equal(text, PgSqlIntRange.Parse(text).ToString());
    }

    [Fact]
    public void RangesOfOtherFamiliesRoundTrip()
    {
      Assert.Equal("[1.50,2.25]", PgSqlNumericRange.Parse("[1.50,2.25]").ToString());
      Assert.Equal("[-9223372036854775807,0)", PgSqlBigIntRange.Parse("[-9223372036854775807,0)").ToString());
      string ts = "[\"2020-01-01 00:00:00\",\"2020-01-02 12:00:00.5\")";
      Assert.Equal(ts, PgSqlTimeStampRange.Parse(ts).ToString());
      string tstz = "[\"2020-01-01 00:00:00+02\",)";
      Assert.Equal(tstz, PgSqlTimeStampTZRange.Parse(tstz).ToString());
      Assert.Equal("[2020-01-01,2020-02-01)", PgSqlDateRange.Parse("[2020-01-01,2020-02-01)").ToString());
      Assert.True(PgSqlDateRange.Parse("(,)").LowerBoundIsInfinity);
    }

    [Fact]
    public void RangeTakesTheBinaryReadersUnboundedMarker()
    {
      // The binary reader passes the type's extreme value, without the inclusive flag, for an
      // unbounded side.
      Assert.Equal("(,10)", new PgSqlIntRange(int.MinValue, false, 10, false).ToString());
      Assert.Equal("[-2147483648,10)", new PgSqlIntRange(int.MinValue, true, 10, false).ToString());
      Assert.Equal(PgSqlIntRange.Parse("[1,10)"), new PgSqlIntRange(1, true, 10, false));
      Assert.Throws<FormatException>(() => PgSqlIntRange.Parse("[1,5"));
    }
  }

  /// <summary>
  /// Round trips through the test server: a row of typed values is read back as the driver's
  /// types and written again through parameters; the server must then hold the same values.
  /// </summary>
  public class DriverTypesServerTests
  {
    static readonly string ConnectionString = TestServer.ConnectionString();

    // Column types and literals per family; {0} is the test's schema.
    static readonly Dictionary<string, string[]> Families = new Dictionary<string, string[]>
    {
      { "datetime", new[] { "timestamp", "'2020-01-31 12:34:56.123456'", "timestamptz", "'2020-01-31 12:34:56.5+00'",
        "date", "'0044-03-15 BC'", "time", "'24:00:00'", "timetz", "'12:34:56.000001+05:30'", "timestamp", "'infinity'",
        "date", "'-infinity'", "interval", "'1 year 2 mons -3 days 04:05:06.789012'" } },
      { "array", new[] { "int[]", "'{{1,2},{3,4}}'", "text[]", "'{\"a\\\"b\",\"c d\",x,NULL,\"NULL\"}'" } },
      { "network", new[] { "inet", "'2001:db8::1/64'", "cidr", "'10.0.0.0/8'", "macaddr", "'08:00:2b:01:02:03'", "macaddr8", "'08:00:2b:01:02:03:04:05'" } },
      { "geometric", new[] { "point", "'(0.1,-2.5)'", "line", "'{1,-1,0.5}'", "lseg", "'[(0,0),(1,1)]'", "box", "'(1,1),(-1,-1.5)'",
        "path", "'[(0,0),(1,1),(2,0)]'", "polygon", "'((0,0),(1,0),(1,1))'", "circle", "'<(1,2),3.25>'" } },
      { "range", new[] { "int4range", "'[1,5)'", "int8range", "'(,0)'", "numrange", "'[1.50,2.25]'", "daterange", "'[2020-01-01,)'",
        "tsrange", "'[2020-01-01 00:00:00,2020-01-02 00:00:00.5)'", "tstzrange", "'empty'" } },
      { "row", new[] { "{0}.pair", "ROW(7, 'two words', NULL)" } },
      { "other", new[] { "text", "'plain'", "varbit", "B'1011'", "bytea", "'\\x00ff'", "numeric", "12345.678900",
        "uuid", "'a0eebc99-9c0b-4ef8-bb6d-6bb9bd380a11'", "json", "'{\"a\": [1, 2]}'" } },
    };

    [Theory]
    [InlineData("datetime")]
    [InlineData("array")]
    [InlineData("network")]
    [InlineData("geometric")]
    [InlineData("range")]
    [InlineData("row")]
    [InlineData("other")]
    public void FamilyRoundTrips(string family)
    {
      RoundTrip(Families[family]);
    }

    [Fact]
    public void RowOfEveryFamilyRoundTrips()
    {
      RoundTrip(Families.Values.SelectMany(c => c).ToArray());
    }

    [Fact]
    public void TypedGettersReturnTheDriversTypes()
    {
      using (PgSqlConnection connection = new PgSqlConnection(ConnectionString))
      {
        connection.Open();
        using (PgSqlCommand command = new PgSqlCommand("SELECT '2020-01-31 12:34:56.123456'::timestamp, '13:00:00.5+02'::timetz, " +
          "'1 day 00:00:00.000001'::interval, '(1,2)'::point, '[1,5)'::int4range, '10.0.0.0/8'::inet, '{1,2}'::int[]", connection))
        using (PgSqlDataReader reader = command.ExecuteReader())
        {
          Assert.True(reader.Read());
          Assert.Equal(new DateTime(2020, 1, 31, 12, 34, 56).AddTicks(1234560), reader.GetValue(0));
          Assert.Equal("2020-01-31 12:34:56.123456", reader.GetPgSqlTimeStamp(0).ToString());
          Assert.Equal(TimeSpan.FromHours(2), reader.GetPgSqlTime(1).TimeZone);
          Assert.Equal(0.000001, reader.GetPgSqlInterval(2).TotalSeconds, 9);
          Assert.Equal(2, reader.GetPgSqlPoint(3).Y);
          Assert.Equal(5, reader.GetPgSqlIntRange(4).UpperBound);
          Assert.Equal(8, reader.GetPgSqlInet(5).Netmask);
          Assert.Equal(2, reader.GetPgSqlArray(6).GetValue(2));
        }
      }
    }

    [Fact]
    public void CompositeAndRecordColumnsRead()
    {
      string type = "drivertypes_c" + Guid.NewGuid().ToString("N").Substring(0, 8);
      using (PgSqlConnection connection = new PgSqlConnection(ConnectionString))
      {
        connection.Open();
        Execute(connection, "CREATE TYPE " + type + " AS (n int, s text)");
        try
        {
          using (PgSqlCommand command = new PgSqlCommand("SELECT '(7,x)'::" + type + ", ROW(1, 'a')", connection))
          using (PgSqlDataReader reader = command.ExecuteReader())
          {
            Assert.True(reader.Read());
            Assert.Equal(7, reader.GetPgSqlRow(0)["n"]);
            Assert.Equal("(1,a)", reader.GetValue(1));
          }
        }
        finally
        {
          Execute(connection, "DROP TYPE " + type);
        }
      }
    }

    // A numeric NaN has no decimal value and is read as its text; an inlined non-finite double is quoted.
    [Fact]
    public void NumericNaNIsReadAsTextAndInfiniteDoublesAreInlined()
    {
      using (PgSqlConnection connection = new PgSqlConnection(ConnectionString))
      {
        connection.Open();
        using (PgSqlCommand command = new PgSqlCommand("SELECT 'NaN'::numeric, :d::float8", connection))
        {
          command.UnpreparedExecute = true;
          command.Parameters.Add("d", PgSqlType.Double).Value = double.NegativeInfinity;
          using (PgSqlDataReader reader = command.ExecuteReader())
          {
            Assert.True(reader.Read());
            Assert.Equal("NaN", reader.GetValue(0));
            Assert.Equal("NaN", reader.GetString(0));
            Assert.Equal(double.NegativeInfinity, reader.GetValue(1));
          }
        }
      }
    }

    [Fact]
    public void BlobWrittenInPiecesSendsOnlyItsData()
    {
      using (PgSqlConnection connection = new PgSqlConnection(ConnectionString))
      using (PgSqlCommand command = new PgSqlCommand("select length(cast(:b as bytea))", connection))
      {
        connection.Open();
        PgSqlBlob blob = new PgSqlBlob();
        blob.Write(new byte[600], 0, 600);
        blob.Write(new byte[400], 0, 400);
        command.Parameters.Add("b", PgSqlType.ByteA).Value = blob;
        Assert.Equal(1000, command.ExecuteScalar());
      }
    }

    [Fact]
    public void SequentialBytesOfByteaAreItsValue()
    {
      using (PgSqlConnection connection = new PgSqlConnection(ConnectionString))
      using (PgSqlCommand command = new PgSqlCommand("select '\\x00ff10'::bytea", connection))
      {
        connection.Open();
        using (PgSqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
        {
          Assert.True(reader.Read());
          byte[] buffer = new byte[10];
          Assert.Equal(3L, reader.GetBytes(0, 0, buffer, 0, buffer.Length));
          Assert.Equal(new byte[] { 0, 0xff, 0x10 }, buffer.Take(3).ToArray());
        }
      }
    }

    static void RoundTrip(string[] columns)
    {
      string schema = "drivertypes_" + Guid.NewGuid().ToString("N").Substring(0, 8);
      int count = columns.Length / 2;
      using (PgSqlConnection connection = new PgSqlConnection(ConnectionString))
      {
        connection.Open();
        try
        {
          Execute(connection, "CREATE SCHEMA " + schema + "; CREATE TYPE " + schema + ".pair AS (i int, t text, ts timestamp)");
          string[] names = Enumerable.Range(0, count).Select(i => "c" + i).ToArray();
          Execute(connection, "CREATE TABLE " + schema + ".t (id int, " + string.Join(", ", names.Select((n, i) => n + " " + columns[2 * i].Replace("{0}", schema))) + ")");
          Execute(connection, "INSERT INTO " + schema + ".t VALUES (1, " + string.Join(", ", names.Select((n, i) => columns[2 * i + 1].Replace("{0}", schema))) + ")");

          object[] values = new object[count];
          using (PgSqlCommand select = new PgSqlCommand("SELECT " + string.Join(", ", names) + " FROM " + schema + ".t", connection))
          using (PgSqlDataReader reader = select.ExecuteReader())
          {
            Assert.True(reader.Read());
            for (int i = 0; i < count; i++)
              values[i] = reader.GetProviderSpecificValue(i);
          }

          using (PgSqlCommand insert = new PgSqlCommand("INSERT INTO " + schema + ".t VALUES (2, " + string.Join(", ", names.Select(n => ":" + n)) + ")", connection))
          {
            for (int i = 0; i < count; i++)
              insert.Parameters.AddWithValue(names[i], values[i]);
            insert.ExecuteNonQuery();
          }

          using (PgSqlCommand compare = new PgSqlCommand("SELECT " + string.Join(", ", names.Select(n => "a." + n + "::text, b." + n + "::text")) +
            " FROM " + schema + ".t a, " + schema + ".t b WHERE a.id = 1 AND b.id = 2", connection))
          using (PgSqlDataReader reader = compare.ExecuteReader())
          {
            Assert.True(reader.Read());
            for (int i = 0; i < count; i++)
              Assert.Equal(columns[2 * i] + " " + reader.GetValue(2 * i), columns[2 * i] + " " + reader.GetValue(2 * i + 1));
          }
        }
        finally
        {
          Execute(connection, "DROP SCHEMA " + schema + " CASCADE");
        }
      }
    }

    static void Execute(PgSqlConnection connection, string sql)
    {
      using (PgSqlCommand command = new PgSqlCommand(sql, connection))
        command.ExecuteNonQuery();
    }
  }
}
