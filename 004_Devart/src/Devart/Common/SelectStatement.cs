using System;
using System.Collections;
using System.Text;

namespace Devart.Common
{
  /// <summary>
  /// A token as the SELECT parser sees it: its id (keywords, delimiters), text and source span
  /// [StartPosition, EndPosition).
  /// </summary>
  public abstract class SelectToken
  {
    protected SelectToken(int id, string value, int start, int end, bool isEnd)
    {
      Id = id;
      Value = value;
      StartPosition = start;
      EndPosition = end;
      IsEnd = isEnd;
    }

    public int Id { get; private set; }
    public object Value { get; private set; }
    public int StartPosition { get; private set; }
    public int EndPosition { get; private set; }
    internal bool IsEnd { get; private set; }
    internal abstract bool IsKeyword { get; }
    internal abstract bool IsName { get; }
    internal abstract bool IsOperand { get; }
    internal abstract bool IsDelimiter(int id);

    public override string ToString()
    {
      return ((string)Value ?? string.Empty).Trim();
    }
  }

  /// <summary>
  /// The token stream the SELECT parser reads.
  /// </summary>
  internal interface ISelectLexer
  {
    SelectToken Current { get; }
    SelectToken Next();
    SelectToken Peek();
    string Text { get; }
  }

  /// <summary>
  /// A table of the FROM clause: [database.][schema.]name [AS] alias.
  /// </summary>
  public class SelectTable : SelectStatementNode
  {
    private string database = string.Empty, schema = string.Empty, name = string.Empty, alias = string.Empty;

    public SelectTable(string schema, string name, string alias)
    {
      Schema = schema;
      Name = name;
      Alias = alias;
    }

    // Missing parts read as empty strings.
    public string Database { get { return database; } set { database = value ?? string.Empty; } }
    public string Schema { get { return schema; } set { schema = value ?? string.Empty; } }
    public string Name { get { return name; } set { name = value ?? string.Empty; } }
    public string Alias { get { return alias; } set { alias = value ?? string.Empty; } }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      if (!string.IsNullOrEmpty(Database))
        sb.Append(Database).Append('.');
      if (!string.IsNullOrEmpty(Schema))
        sb.Append(Schema).Append('.');
      sb.Append(Name);
      if (!string.IsNullOrEmpty(Alias))
        sb.Append(' ').Append(Alias);
      return sb.ToString();
    }
  }

  /// <summary>
  /// A column of the select list (or of GROUP BY / ORDER BY): a plain [[schema.]table.]name, or
  /// an expression, with an optional alias.
  /// </summary>
  public class SelectColumn : SelectStatementNode
  {
    public SelectColumn(string name, string table, string schema, string database, string alias, string expression, int startIndex, int endIndex)
    {
      Name = name;
      Table = table;
      Schema = schema;
      Database = database;
      Alias = alias;
      Expression = expression;
      if (endIndex > startIndex)
      {
        StartIndex = startIndex;
        EndIndex = endIndex;
      }
    }

    private string name = string.Empty, table = string.Empty, schema = string.Empty, database = string.Empty, alias = string.Empty;

    // Missing parts read as empty strings; Expression is null for a plain column.
    public string Name { get { return name; } set { name = value ?? string.Empty; } }
    public string Table { get { return table; } set { table = value ?? string.Empty; } }
    public string Schema { get { return schema; } set { schema = value ?? string.Empty; } }
    public string Database { get { return database; } set { database = value ?? string.Empty; } }
    public string Alias { get { return alias; } set { alias = value ?? string.Empty; } }
    public string Expression { get; set; }

    internal override string ToString(string asKeyword)
    {
      string body;
      if (!string.IsNullOrEmpty(Expression))
        body = Expression;
      else
      {
        StringBuilder sb = new StringBuilder();
        if (!string.IsNullOrEmpty(Database))
          sb.Append(Database).Append('.');
        if (!string.IsNullOrEmpty(Schema))
          sb.Append(Schema).Append('.');
        if (!string.IsNullOrEmpty(Table))
          sb.Append(Table).Append('.');
        sb.Append(Name);
        body = sb.ToString();
      }
      if (!string.IsNullOrEmpty(Alias) && asKeyword != null)
        return body + asKeyword + Alias;
      return body;
    }

    public override string ToString()
    {
      return ToString(" ");
    }
  }

  /// <summary>
  /// The node of a clause list, bound to the list's span in the text.
  /// </summary>
  public sealed class SelectCollectionNode
  {
    internal SelectCollectionNode(IList items, string prefix)
    {
      Items = items;
      Prefix = prefix;
      Node = new SelectStatementNode();
    }

    internal IList Items { get; private set; }
    internal string Prefix { get; private set; }
    internal bool Changed { get; set; }
    public SelectStatementNode Node { get; private set; }
  }

  public class SelectTableCollection : CollectionBase
  {
    private readonly SelectCollectionNode node;

    public SelectTableCollection(SelectStatement statement, string prefix)
    {
      node = new SelectCollectionNode(InnerList, prefix);
    }

    public SelectTable this[int index]
    {
      get { return (SelectTable)InnerList[index]; }
    }

    public int Add(SelectTable table)
    {
      node.Changed = true;
      return InnerList.Add(table);
    }

    internal SelectCollectionNode CollectionNode
    {
      get { return node; }
    }
  }

  public class SelectColumnCollection : CollectionBase
  {
    private readonly SelectCollectionNode node;
    private readonly bool allowAlias;

    public SelectColumnCollection(SelectStatement statement, string prefix, bool allowAlias)
    {
      node = new SelectCollectionNode(InnerList, prefix);
      this.allowAlias = allowAlias;
    }

    public SelectColumn this[int index]
    {
      get { return (SelectColumn)InnerList[index]; }
    }

    public int Add(SelectColumn column)
    {
      node.Changed = true;
      return InnerList.Add(column);
    }

    internal SelectCollectionNode CollectionNode
    {
      get { return node; }
    }
  }

  /// <summary>
  /// A parsed SELECT statement: the select list, the FROM tables, WHERE, GROUP BY, HAVING and
  /// ORDER BY. The provider supplies the lexer and its own trailing clauses. Changed parts are
  /// written back into the text by Apply (ToString gives the current text).
  /// </summary>
  public abstract class SelectStatement
  {
    internal const int FromId = 2001;
    internal const int WhereId = 2002;
    internal const int GroupId = 2003;
    internal const int ById = 2004;
    internal const int OrderId = 2005;
    internal const int AsId = 2007;
    internal const int DistinctId = 2008;
    internal const int AllId = 2009;
    internal const int JoinId = 2010;
    internal const int OnId = 2011;
    internal const int UsingId = 2012;
    internal const int InnerId = 2013;
    internal const int LeftId = 2014;
    internal const int RightId = 2015;
    internal const int FullId = 2016;
    internal const int OuterId = 2017;
    internal const int CrossId = 2018;
    internal const int NaturalId = 2019;
    internal const int HavingId = 2022;
    internal const int SelectId = 2028;
    private const int CommaId = 1001;
    private const int DotId = 1002;
    private const int CloseId = 1008;
    private const int OpenId = 1009;
    private const int SemicolonId = 1010;

    protected internal string text;
    protected bool raiseException;
    private readonly string quoteOpen;
    private readonly string quoteClose;
    private SelectColumnCollection columns;
    private SelectTableCollection tables;
    private SelectColumnCollection groupBy;
    private SelectColumnCollection orderBy;
    protected SelectStatementNode whereCondition = new SelectStatementNode();
    protected SelectStatementNode whereClause = new SelectStatementNode();
    protected string whereStr = string.Empty;
    protected SelectStatementNode havingCondition = new SelectStatementNode();
    protected SelectStatementNode havingClause = new SelectStatementNode();
    protected string havingStr = string.Empty;
    private string where = string.Empty;
    private string having = string.Empty;

    protected SelectStatement(string quoteOpen, string quoteClose)
    {
      this.quoteOpen = quoteOpen;
      this.quoteClose = quoteClose;
      Clear();
    }

    public SelectColumnCollection Columns { get { return columns; } }
    public SelectTableCollection Tables { get { return tables; } }
    public SelectColumnCollection GroupBy { get { return groupBy; } }
    public SelectColumnCollection OrderBy { get { return orderBy; } }
    public bool Distinct { get; set; }
    public bool All { get; set; }

    public string Where
    {
      get { return where; }
      set { where = value ?? string.Empty; }
    }

    public string Having
    {
      get { return having; }
      set { having = value ?? string.Empty; }
    }

    /// <summary>
    /// Adds a condition to WHERE: it becomes the condition, or is joined with AND to the one there.
    /// </summary>
    public void AddWhereCondition(string condition)
    {
      if (string.IsNullOrEmpty(condition))
        return;
      Where = where.Length == 0 ? condition : "(" + where + ") AND (" + condition + ")";
    }

    public virtual void Clear()
    {
      columns = new SelectColumnCollection(this, "select ", true);
      tables = new SelectTableCollection(this, "from ");
      groupBy = new SelectColumnCollection(this, "group by ", false);
      orderBy = new SelectColumnCollection(this, "order by ", false);
      whereCondition = new SelectStatementNode();
      whereClause = new SelectStatementNode();
      havingCondition = new SelectStatementNode();
      havingClause = new SelectStatementNode();
      where = having = whereStr = havingStr = string.Empty;
      Distinct = All = false;
    }

    protected abstract object CreateLexer();
    protected abstract bool ParseClause(object lexer);
    protected abstract bool ParseCondition(object lexer, bool parseWhere);
    protected abstract bool Apply();
    protected abstract string AsKeyword { get; }

    /// <summary>
    /// Whether a keyword with this id may stand as a column alias.
    /// </summary>
    protected virtual bool CheckId(int id)
    {
      return true;
    }

    protected virtual bool IsSelectKeywordId(int id)
    {
      return id == SelectId;
    }

    protected bool InvalidOperationFailure(string message)
    {
      if (raiseException)
        throw new InvalidOperationException(message);
      return false;
    }

    /// <summary>
    /// Parses text into the clauses the behavior names.
    /// </summary>
    protected bool Parse(ParserBehavior behavior)
    {
      string source = text;
      Clear();
      text = source;
      object lexerObject = CreateLexer();
      ISelectLexer lexer = (ISelectLexer)lexerObject;
      SelectToken token = lexer.Next();
      if (!token.IsKeyword || !IsSelectKeywordId(token.Id))
        return InvalidOperationFailure("SELECT expected.");
      token = lexer.Next();
      if (token.IsKeyword && token.Id == DistinctId)
      {
        Distinct = true;
        token = lexer.Next();
        if (token.IsKeyword && token.Id == OnId)
        {
          lexer.Next();
          SkipParenthesis(lexer);
          token = lexer.Current;
        }
      }
      else if (token.IsKeyword && token.Id == AllId)
      {
        All = true;
        token = lexer.Next();
      }
      ParseColumnList(lexer, columns, true);
      if (lexer.Current.IsKeyword && lexer.Current.Id == FromId)
      {
        if (!ParseFrom(lexerObject, (behavior & ParserBehavior.Tables) != 0))
          return false;
      }
      whereClause.StartIndex = PositionBefore(lexer);
      if (lexer.Current.IsKeyword && lexer.Current.Id == WhereId)
        ReadCondition(lexerObject, lexer, true);
      if (lexer.Current.IsKeyword && lexer.Current.Id == GroupId && lexer.Peek().IsKeyword && lexer.Peek().Id == ById)
      {
        lexer.Next();
        lexer.Next();
        ParseColumnList(lexer, groupBy, false);
      }
      havingClause.StartIndex = PositionBefore(lexer);
      if (lexer.Current.IsKeyword && lexer.Current.Id == HavingId)
        ReadCondition(lexerObject, lexer, false);
      if (lexer.Current.IsKeyword && lexer.Current.Id == OrderId && lexer.Peek().IsKeyword && lexer.Peek().Id == ById)
      {
        lexer.Next();
        lexer.Next();
        ParseColumnList(lexer, orderBy, false);
      }
      while (!lexer.Current.IsEnd)
      {
        if (!ParseClause(lexerObject))
          return false;
      }
      columns.CollectionNode.Changed = tables.CollectionNode.Changed = groupBy.CollectionNode.Changed = orderBy.CollectionNode.Changed = false;
      return true;
    }

    private static int PositionBefore(ISelectLexer lexer)
    {
      return lexer.Current.StartPosition;
    }

    private void ReadCondition(object lexerObject, ISelectLexer lexer, bool isWhere)
    {
      SelectStatementNode clause = isWhere ? whereClause : havingClause;
      SelectStatementNode condition = isWhere ? whereCondition : havingCondition;
      clause.StartIndex = lexer.Current.StartPosition;
      int start = lexer.Peek().StartPosition;
      ParseCondition(lexerObject, isWhere);
      int end = lexer.Current.IsEnd ? text.Length : lexer.Current.StartPosition;
      string value = text.Substring(start, Math.Max(0, end - start)).Trim().TrimEnd(';').Trim();
      condition.StartIndex = start;
      condition.EndIndex = start + value.Length - 1;
      clause.EndIndex = condition.EndIndex;
      if (isWhere)
        where = whereStr = value;
      else
        having = havingStr = value;
    }

    private static void SkipParenthesis(ISelectLexer lexer)
    {
      int depth = 0;
      SelectToken token = lexer.Current;
      do
      {
        if (token.IsDelimiter(OpenId))
          depth++;
        else if (token.IsDelimiter(CloseId))
          depth--;
        token = lexer.Next();
      }
      while (depth > 0 && !token.IsEnd);
    }

    private bool EndsList(SelectToken token)
    {
      if (token.IsEnd || token.IsDelimiter(SemicolonId) || token.IsDelimiter(CloseId))
        return true;
      if (!token.IsKeyword)
        return false;
      switch (token.Id)
      {
        case FromId: case WhereId: case GroupId: case OrderId: case HavingId:
          return true;
      }
      return token.Id < 3000 || !CheckId(token.Id);
    }

    /// <summary>
    /// Reads comma-separated items until a clause keyword; each is a plain (qualified) name, "*"
    /// or an expression, with an optional alias.
    /// </summary>
    private void ParseColumnList(ISelectLexer lexer, SelectColumnCollection list, bool allowAlias)
    {
      SelectCollectionNode node = list.CollectionNode;
      node.Node.StartIndex = lexer.Current.StartPosition;
      while (!EndsList(lexer.Current))
      {
        int start = lexer.Current.StartPosition;
        int end = start;
        ArrayList parts = new ArrayList();
        bool plain = true;
        bool expectName = true;
        bool afterOperand = false;
        string alias = null;
        while (true)
        {
          SelectToken token = lexer.Current;
          if (token.IsEnd || token.IsDelimiter(CommaId) || EndsList(token) && !(token.IsKeyword && token.Id == AsId))
            break;
          if (token.IsKeyword && token.Id == AsId && allowAlias)
          {
            alias = lexer.Next().ToString();
            lexer.Next();
            break;
          }
          if (token.IsDelimiter(OpenId))
          {
            plain = false;
            SkipParenthesis(lexer);
            end = PreviousEnd(lexer);
            afterOperand = true;
            continue;
          }
          if (plain && expectName && (token.IsName || token.ToString() == "*"))
          {
            parts.Add(token.ToString());
            expectName = false;
            afterOperand = true;
          }
          else if (plain && !expectName && token.IsDelimiter(DotId))
          {
            expectName = true;
            afterOperand = false;
          }
          else if (allowAlias && afterOperand && token.IsName && (!token.IsKeyword || CheckId(token.Id)))
          {
            // A name right after a complete operand is the column's alias.
            alias = token.ToString();
            lexer.Next();
            break;
          }
          else
          {
            plain = false;
            afterOperand = token.IsOperand;
          }
          end = token.EndPosition;
          lexer.Next();
        }
        string expression = text.Substring(start, Math.Max(0, end - start)).Trim();
        SelectColumn column;
        if (plain && parts.Count > 0 && parts.Count <= 4 && !expectName)
        {
          int n = parts.Count;
          column = new SelectColumn((string)parts[n - 1], n > 1 ? (string)parts[n - 2] : null, n > 2 ? (string)parts[n - 3] : null, n > 3 ? (string)parts[0] : null, alias, null, start, end - 1);
        }
        else
          column = new SelectColumn(expression, null, null, null, alias, expression, start, end - 1);
        list.Add(column);
        node.Node.EndIndex = end - 1;
        if (lexer.Current.IsDelimiter(CommaId))
          lexer.Next();
      }
    }

    private int PreviousEnd(ISelectLexer lexer)
    {
      int pos = lexer.Current.StartPosition;
      while (pos > 0 && char.IsWhiteSpace(text[pos - 1]))
        pos--;
      return pos;
    }

    /// <summary>
    /// Reads the FROM list: tables with aliases, joined by commas or JOINs (their ON / USING
    /// conditions are skipped). A parenthesized source is skipped, keeping its alias.
    /// </summary>
    protected virtual bool ParseFrom(object lexerObject, bool parseTables)
    {
      ISelectLexer lexer = (ISelectLexer)lexerObject;
      SelectToken token = lexer.Next();
      SelectCollectionNode node = tables.CollectionNode;
      node.Node.StartIndex = token.StartPosition;
      while (!token.IsEnd && !token.IsDelimiter(SemicolonId) && !token.IsDelimiter(CloseId))
      {
        if (token.IsKeyword && (token.Id == WhereId || token.Id == GroupId || token.Id == OrderId || token.Id == HavingId || token.Id >= 3000 && !CheckId(token.Id) || token.Id == 2006 || token.Id == 3005 || token.Id == 3018 || token.Id == 3019 || token.Id == 3003))
          break;
        int start = token.StartPosition;
        if (token.IsDelimiter(OpenId))
        {
          SkipParenthesis(lexer);
          token = lexer.Current;
          string sourceAlias = ReadAlias(lexer, ref token);
          node.Node.EndIndex = PreviousEnd(lexer) - 1;
          if (sourceAlias != null && parseTables)
            tables.Add(new SelectTable(null, null, sourceAlias) { StartIndex = start, EndIndex = node.Node.EndIndex });
        }
        else if (token.IsName)
        {
          ArrayList parts = new ArrayList();
          parts.Add(token.ToString());
          token = lexer.Next();
          while (token.IsDelimiter(DotId))
          {
            token = lexer.Next();
            parts.Add(token.ToString());
            token = lexer.Next();
          }
          int end = PreviousEnd(lexer) - 1;
          string alias = ReadAlias(lexer, ref token);
          int n = parts.Count;
          SelectTable table = new SelectTable(n > 1 ? (string)parts[n - 2] : null, (string)parts[n - 1], alias);
          if (n > 2)
            table.Database = (string)parts[n - 3];
          table.StartIndex = start;
          table.EndIndex = alias != null ? PreviousEnd(lexer) - 1 : end;
          node.Node.EndIndex = table.EndIndex;
          if (parseTables)
            tables.Add(table);
        }
        else
          token = lexer.Next();
        // Join conditions and join words lead to the next table.
        while (!token.IsEnd)
        {
          if (token.IsDelimiter(CommaId))
          {
            token = lexer.Next();
            break;
          }
          if (token.IsKeyword && (token.Id == OnId || token.Id == UsingId))
          {
            token = lexer.Next();
            int depth = 0;
            while (!token.IsEnd && !(depth == 0 && (token.IsDelimiter(CommaId) || token.IsDelimiter(SemicolonId) || token.IsKeyword && IsJoinWord(token.Id) || token.IsKeyword && (token.Id == WhereId || token.Id == GroupId || token.Id == OrderId || token.Id == HavingId || token.Id >= 3000 || token.Id == 2006))))
            {
              if (token.IsDelimiter(OpenId)) depth++;
              else if (token.IsDelimiter(CloseId)) depth--;
              if (depth < 0) break;
              token = lexer.Next();
            }
            continue;
          }
          if (token.IsKeyword && IsJoinWord(token.Id))
          {
            token = lexer.Next();
            if (token.IsKeyword && token.Id == JoinId)
              continue;
            if (!(token.IsKeyword && IsJoinWord(token.Id)))
              break;
            continue;
          }
          break;
        }
      }
      tables.CollectionNode.Changed = false;
      return true;
    }

    private static bool IsJoinWord(int id)
    {
      switch (id)
      {
        case JoinId: case InnerId: case LeftId: case RightId: case FullId: case OuterId: case CrossId: case NaturalId:
          return true;
      }
      return false;
    }

    private string ReadAlias(ISelectLexer lexer, ref SelectToken token)
    {
      if (token.IsKeyword && token.Id == AsId)
      {
        token = lexer.Next();
        string alias = token.ToString();
        token = lexer.Next();
        return alias;
      }
      if (token.IsName && (!token.IsKeyword || CheckId(token.Id)))
      {
        string alias = token.ToString();
        token = lexer.Next();
        return alias;
      }
      return null;
    }

    /// <summary>
    /// Writes a changed clause list back over its span (or after its prefix when it had none).
    /// </summary>
    protected void UpdateClauseWithoutFlags(SelectCollectionNode collection, StringBuilder select, ref int charDifference, ref int columnsCount, string asKeyword)
    {
      if (!collection.Changed || !collection.Node.Binded)
        return;
      StringBuilder list = new StringBuilder();
      foreach (SelectStatementNode item in collection.Items)
      {
        if (list.Length > 0)
          list.Append(", ");
        list.Append(item.ToString(asKeyword));
        columnsCount++;
      }
      int start = collection.Node.StartIndex + charDifference;
      int length = collection.Node.EndIndex >= collection.Node.StartIndex ? collection.Node.EndIndex - collection.Node.StartIndex + 1 : 0;
      select.Remove(start, length);
      select.Insert(start, list.ToString());
      charDifference += list.Length - length;
      collection.Changed = false;
    }

    /// <summary>
    /// Writes a changed WHERE or HAVING condition back: over the old condition, or as a new
    /// clause at the clause's place.
    /// </summary>
    protected void UpdateCondition(SelectStatementNode condition, SelectStatementNode clause, string original, StringBuilder select, ref int charDifference, ref int columnsCount, string keyword)
    {
      string current = keyword == "WHERE" ? where : having;
      if (current == original)
        return;
      if (condition.Binded && condition.EndIndex >= condition.StartIndex)
      {
        int start = condition.StartIndex + charDifference;
        int length = condition.EndIndex - condition.StartIndex + 1;
        select.Remove(start, length);
        select.Insert(start, current);
        charDifference += current.Length - length;
      }
      else if (current.Length > 0)
      {
        string insert = " " + keyword + " " + current + " ";
        int position = clause.Binded ? clause.StartIndex + charDifference : select.Length;
        if (position > select.Length)
          position = select.Length;
        select.Insert(position, insert);
        charDifference += insert.Length;
      }
    }

    public override string ToString()
    {
      Apply();
      return text;
    }
  }
}
