using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.DbForge.Repository.Obsolete
{
  public class Declaration
  {
    public Declaration(string name, long kind)
    {
      Name = name;
      Kind = kind;
    }

    public string Name { get; private set; }

    public long Kind { get; private set; }
  }

  public interface IDeclarationList : IEnumerable<Declaration>
  {
    /// <summary>
    /// The declarations of the given kinds (flags) whose name matches the pattern: "*" for all,
    /// "abc*" for a prefix, else the exact name.
    /// </summary>
    IDeclarationList Search(string pattern, long kinds, bool caseSensitive);
  }

  public class DeclarationList : IDeclarationList
  {
    private readonly List<Declaration> items;

    public DeclarationList(IEnumerable<Declaration> items)
    {
      this.items = new List<Declaration>(items);
    }

    public IDeclarationList Search(string pattern, long kinds, bool caseSensitive)
    {
      StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      bool prefix = pattern != null && pattern.EndsWith("*", StringComparison.Ordinal);
      string text = prefix ? pattern.Substring(0, pattern.Length - 1) : pattern;
      return new DeclarationList(items.FindAll(d => (d.Kind & kinds) != 0
        && (text == null || (prefix ? d.Name.StartsWith(text, comparison) : string.Equals(d.Name, text, comparison)))));
    }

    public IEnumerator<Declaration> GetEnumerator()
    {
      return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
