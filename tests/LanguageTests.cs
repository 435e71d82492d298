using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using Devart.DbForge;
using Devart.DbForge.LanguageService;
using Devart.DbForge.LanguageService.HandWrite;
using Devart.DbForge.LanguageService.Lexer;
using Devart.DbForge.LanguageService.PgSql;
using Devart.DbForge.LanguageService.PostgreSql;
using Devart.Shell;
using Xunit;

namespace Tests
{
  public class LanguageTests
  {
    // The language service as 009's own registration puts it into a container.
    private static IIocContainer Container()
    {
      var container = new IocContainer();
      new Devart.DbForge.LanguageService.PostgreSql.IocModuleRegistration().Register(container);
      return container;
    }

    private static List<SqlToken> Tokens(IIocContainer container, string sql)
    {
      return container.Resolve<ITokenSourceProvider>().GetTokens(sql, true).Cast<SqlToken>().ToList();
    }

    private class Options : IOptionGroup
    {
      public Dictionary<string, object> Values = new Dictionary<string, object>();
      public object GetValue(string name) { return Values[name]; }
      public T GetValue<T>(string name) { return (T)Values[name]; }
      public void SetValue(string name, object value) { Values[name] = value; }
      public bool IsOptionSupported(string name) { return Values.ContainsKey(name); }
      public T GetDefaultValue<T>(string name) { return default(T); }
    }

    private class Settings : ICompareSettings
    {
      public Settings(IOptionGroup options) { Options = options; }
      public IOptionGroup Options { get; private set; }
    }

    [Fact]
    public void TokenizesQuotedNamesDollarStringsCommentsAndOperators()
    {
      var tokens = Tokens(Container(),
        "SELECT \"My \"\"Col\", abs(x) FROM t /* a /* nested */ b */ WHERE $fn$ it's $x$ $fn$ <= 1::int -- end\n;");
      Assert.Equal(new[]
      {
        PgSqlTokens.Select, TokenInfo.QuotedIdentifier, PgSqlTokens.Comma, PgSqlTokens.Abs, PgSqlTokens.LeftParenthesis,
        TokenInfo.Identifier, PgSqlTokens.RightParenthesis, PgSqlTokens.From, TokenInfo.Identifier, TokenInfo.Comment,
        PgSqlTokens.Where, TokenInfo.DollarString, TokenInfo.Operator, TokenInfo.Number, TokenInfo.Operator,
        PgSqlTokens.Int, TokenInfo.Comment, TokenInfo.Delimiter
      }, tokens.Select(t => t.Type));
      Assert.Equal("\"My \"\"Col\"", tokens[1].Text);
      Assert.Equal("/* a /* nested */ b */", tokens[9].Text);
      Assert.Equal("$fn$ it's $x$ $fn$", tokens[11].Text);
      Assert.Equal("<=", tokens[12].Text);
    }

    [Fact]
    public void TokensOpenAtLineEndGoOnInTheNextLine()
    {
      var tokens = Tokens(Container(), "select $$a\n'b'\n$$, 'x\r\ny', E'\\'', 0xAB\\\nCD, /*\n*/ 1");
      Assert.Equal("$$a\n'b'\n$$", tokens[1].Text);
      Assert.Equal("'x\r\ny'", tokens[3].Text);
      Assert.Equal("E'\\''", tokens[5].Text);
      Assert.Equal(TokenInfo.String, tokens[5].Type);
      Assert.Equal(TokenInfo.Hexadecimal, tokens[7].Type);
      Assert.Equal("0xAB\\\nCD", tokens[7].Text);
      Assert.Equal(TokenInfo.Comment, tokens[9].Type);
      Assert.Equal(TokenInfo.Number, tokens[10].Type);
    }

    [Fact]
    public void SchemaGivesTokenCategoriesAndBuiltInFunctions()
    {
      var container = Container();
      var schema = (PgSqlSyntaxSchema)container.Resolve<ISyntaxSchema>();
      Assert.Equal(PgSqlTokens.From, schema.FromToken);
      Assert.Equal(TokenCategory.Function, schema.GetCategory(schema.GetToken("ABS")));
      Assert.Equal(TokenCategory.Function | TokenCategory.KeywordFunction, schema.GetCategory(PgSqlTokens.Current_date));
      Assert.Equal(TokenCategory.Keyword, schema.GetCategory(PgSqlTokens.Select));
      var functions = ((PgSqlLanguageService)container.ResolveDbLanguage()).BuiltInScope.Search("*", 1024L, false).Select(d => d.Name).ToList();
      Assert.Contains("now", functions);
      Assert.Contains("current_date", functions);
      Assert.DoesNotContain("select", functions);
      Assert.IsType<PgSqlFunctions>(container.Resolve<Devart.DbForge.LanguageService.StatementExpressions.Functions>());
      Assert.True(container.Resolve<Devart.DbForge.LanguageService.StatementExpressions.Operators>().IsMemberAccess("::"));
    }

    [Fact]
    public void NameConverterQuotesAndUnquotes()
    {
      ISchemaObjectNameConverter converter = Container().Resolve<ISchemaObjectNameConverter>();
      Assert.Equal("orders", converter.Validate("orders", ValidateOptions.TakeIdentQuotes));
      Assert.Equal("\"Orders\"", converter.Validate("Orders", ValidateOptions.TakeIdentQuotes));
      Assert.Equal("\"select\"", converter.Validate("select", ValidateOptions.ThreePartQualifiedName));
      Assert.Equal("\"a\"\"b\"", converter.Validate("a\"b", ValidateOptions.ThreePartQualifiedName));
      Assert.Equal("\"My T\"", converter.Validate("\"My T\"", ValidateOptions.TakeIdentQuotes));
      Assert.Equal("a\"b", converter.ClearQuotes("\"a\"\"b\""));
      Assert.Equal(new[] { "my.db", "public", "T\"x" }, converter.Split("\"my.db\".public.\"T\"\"x\""));
      Assert.Equal("\"my.db\".public.t", converter.Validate("\"my.db\".public.t", true));
      Assert.Equal("public.\"Child\"", converter.Build(SchemaObjectNameFormat.ShortName, "public", "Child"));
      var parts = new NameValueCollection { { "Database", "db" }, { "Schema", "s" }, { "Table", "t" }, { "Index", "Ix" } };
      Assert.Equal("s.\"Ix\"", converter.GenerateFullName(parts, true));
    }

    [Fact]
    public void NameConverterComparesAsTheServerFoldsNames()
    {
      var converter = (PgSqlNameConverter)Container().Resolve<ISchemaObjectNameConverter>();
      var quoted = ValidateOptions.AlwaysDoubleQuoted | ValidateOptions.AcceptQuotedString | ValidateOptions.AsMaximum;
      Assert.Equal(0, converter.Compare("\"abc\"", "abc", quoted));
      Assert.NotEqual(0, converter.Compare("\"Abc\"", "abc", quoted));
      Assert.Equal(0, converter.Compare(new string('x', 70), "\"" + new string('x', 63) + "\"", quoted));
      var plain = ValidateOptions.DoNotQuote | ValidateOptions.UnQuoted | ValidateOptions.TrimSymbols;
      Assert.Equal(0, converter.Compare(" name ", "name", plain));
      Assert.NotEqual(0, converter.Compare("Name", "name", plain));

      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      try
      {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
        Assert.Equal("title", converter.ToDefaultCase("TITLE"));
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    [Fact]
    public void SourcesCompareIgnoringCaseCommentsAndWhiteSpace()
    {
      ISourceHelper helper = Container().Resolve<ISourceHelper>();
      Assert.True(helper.Compare("SELECT a, \"b\" FROM t -- note", "select  a,b\n/* other */ from T", null));
      Assert.False(helper.Compare("select a from t", "select a from u", null));
      // A quoted name holding a string's text compares the same both ways round.
      Assert.Equal(helper.Compare("select \"'x'\"", "select 'x'", null), helper.Compare("select 'x'", "select \"'x'\"", null));

      var options = new Options();
      options.Values["IgnoreComments"] = false;
      options.Values["IgnoreCase"] = false;
      options.Values["IgnoreWhiteSpace"] = true;
      Assert.False(helper.Compare("select a /* x */", "select a", new Settings(options)));
      Assert.False(helper.Compare("select a", "SELECT a", new Settings(options)));
      Assert.True(helper.Compare("select a /* x */", "select   a /* x */", new Settings(options)));
    }

    // Behind the licence check: the shell is started directly; its registrations give the
    // PostgreSQL language service, which tokenizes and compares SQL.
    [Fact]
    public void ShellResolvesTheLanguageService()
    {
      TestServer.StartShell(new TestProduct(type => "Language Test"));
      IDbLanguageService language = ServiceManager.GetContainer(Devart.DbForge.Constants.PgSqlProviderId).ResolveDbLanguage();
      Assert.Equal(Devart.DbForge.Constants.LanguageServiceIdPgSql, language.Id);
      Assert.Equal("PostgreSQL", language.Name);
      Assert.IsAssignableFrom<Source>(language.CreateSource());
      Assert.IsType<PgSqlGenerator>(language.CreateObject("SqlGenerator"));
      Assert.Equal("\"Mixed\"", language.NameConverter.Validate("Mixed", ValidateOptions.ThreePartQualifiedName));
      Assert.Equal(4, Tokens(ServiceManager.Container, "select x from \"T\"").Count);
      Assert.True(ServiceManager.Container.Resolve<ISourceHelper>().Compare("select 1 -- one", "SELECT 1", null));
      Assert.IsType<Devart.DbForge.LanguageService.PostgreSql.FormatProfiler.PgSqlFormatProfileOptionGroup>(ServiceManager.Options.GetOptionGroup("FormatProfiles"));
    }
  }
}
