using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using Devart.DbForge.Data;
using Devart.Shell;

namespace Devart.DbForge.DbObjects
{
  /// <summary>
  /// A named list of objects of one owner. It fills itself through its creator the first time its
  /// children are asked for.
  /// </summary>
  public class DbObjectCollection : CollectionBase, IDbObjectCollection
  {
    private readonly object owner;
    private readonly string name;
    private readonly CreateObjectsDelegate creator;

    public DbObjectCollection(object owner, string name, CreateObjectsDelegate creator)
    {
      this.owner = owner;
      this.name = name;
      this.creator = creator;
    }

    public object Owner
    {
      get { return owner; }
    }

    public string Name
    {
      get { return name; }
    }

    public bool Filled { get; set; }

    public IDbObject this[int index]
    {
      get { return (IDbObject)List[index]; }
    }

    public IDbObject this[string name]
    {
      get
      {
        int index = IndexOf(name);
        return index < 0 ? null : (IDbObject)List[index];
      }
    }

    public int Add(IDbObject item)
    {
      return List.Add(item);
    }

    public void Insert(int index, IDbObject item)
    {
      List.Insert(index, item);
    }

    public void Remove(IDbObject item)
    {
      List.Remove(item);
    }

    public void AddRange(IList items)
    {
      foreach (object item in items)
        List.Add(item);
    }

    /// <summary>
    /// The index of the object with this name (ordinal match first, then ignoring case), or -1.
    /// </summary>
    public int IndexOf(string name)
    {
      for (int i = 0; i < List.Count; i++)
        if (string.Equals(((IDbObject)List[i]).Name, name, StringComparison.Ordinal))
          return i;
      for (int i = 0; i < List.Count; i++)
        if (string.Equals(((IDbObject)List[i]).Name, name, StringComparison.OrdinalIgnoreCase))
          return i;
      return -1;
    }

    /// <summary>
    /// Empties the list; with resetFilled it also counts as not filled.
    /// </summary>
    public void Clear(bool resetFilled)
    {
      Clear();
      if (resetFilled)
        Filled = false;
    }

    /// <summary>
    /// Fills the collection through its creator when not filled yet (or with force), then copies
    /// the items to the list when one is given.
    /// </summary>
    public virtual void CreateChildren(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      if ((!Filled || force) && creator != null)
      {
        ArrayList items = new ArrayList();
        creator(items, command, force, schemaType, asyncOperation);
        Clear();
        AddRange(items);
        Filled = true;
      }
      if (list != null)
        foreach (object item in List)
          list.Add(item);
    }

    /// <summary>
    /// Forgets the items so they are read again.
    /// </summary>
    public void ClearChildren()
    {
      Clear(true);
    }

    /// <summary>
    /// Searches the child collections of the items for an object of this name.
    /// </summary>
    public IDbObject FindInSubCollection(string name)
    {
      foreach (object item in List)
      {
        IDbObjectCollection sub = item as IDbObjectCollection;
        if (sub != null)
        {
          int index = sub.IndexOf(name);
          if (index >= 0)
            return (IDbObject)sub[index];
        }
      }
      return null;
    }

    public static string GetDefaultObjectName(IDbObjectCollection collection, string baseName)
    {
      return GetDefaultObjectName(collection, false, baseName);
    }

    /// <summary>
    /// A name not used in the collection: the base name itself when free and allowed, else the
    /// base name with the first free number (column1, column2, ...).
    /// </summary>
    public static string GetDefaultObjectName(IDbObjectCollection collection, bool tryWithoutNumber, string baseName)
    {
      if (tryWithoutNumber && collection.IndexOf(baseName) < 0)
        return baseName;
      for (int i = 1; ; i++)
      {
        string candidate = baseName + i.ToString(CultureInfo.InvariantCulture);
        if (collection.IndexOf(candidate) < 0)
          return candidate;
      }
    }

    /// <summary>
    /// The names of the objects joined by the separator, quoted when asked.
    /// </summary>
    public static string Format(IList items, string separator, bool quote, string prefix, string suffix, ISchemaObjectNameConverter converter)
    {
      List<string> names = new List<string>();
      foreach (IDbObject item in items)
      {
        string itemName = quote && converter != null ? converter.Build(SchemaObjectNameFormat.ShortName, item.Name) : item.Name;
        names.Add(prefix + itemName + suffix);
      }
      return string.Join(separator, names.ToArray());
    }
  }

  /// <summary>
  /// The collection the connection support keeps its databases in.
  /// </summary>
  public class DbObjectExtendedCollection : DbObjectCollection
  {
    public DbObjectExtendedCollection(object owner, string name, CreateObjectsDelegate creator, object tag)
      : base(owner, name, creator)
    {
    }
  }

  public class DbColumnCollection : DbObjectCollection, IDbColumnCollection
  {
    public event EventHandler ColumnsChanged;

    public DbColumnCollection(IContainerObject owner, CreateObjectsDelegate creator)
      : base(owner, "Columns", creator)
    {
    }

    public new DbColumn this[string name]
    {
      get { return (DbColumn)base[name]; }
    }

    IDbColumn IDbColumnCollection.this[string name]
    {
      get { return this[name]; }
    }

    public DbColumn GetItemById(int id)
    {
      foreach (DbColumn column in List)
        if (column.ObjectId == id)
          return column;
      return null;
    }

    IDbColumn IDbColumnCollection.GetItemById(int id)
    {
      return GetItemById(id);
    }

    protected override void OnInsertComplete(int index, object value)
    {
      base.OnInsertComplete(index, value);
      OnColumnsChanged();
    }

    protected override void OnRemoveComplete(int index, object value)
    {
      base.OnRemoveComplete(index, value);
      OnColumnsChanged();
    }

    protected override void OnClearComplete()
    {
      base.OnClearComplete();
      OnColumnsChanged();
    }

    private void OnColumnsChanged()
    {
      if (ColumnsChanged != null)
        ColumnsChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Column names joined by the separator, each quoted as an identifier.
    /// </summary>
    public static string Format(IList<string> names, string separator, ISchemaObjectNameConverter converter)
    {
      List<string> quoted = new List<string>();
      foreach (string name in names)
        quoted.Add(converter != null ? converter.Build(SchemaObjectNameFormat.ShortName, name) : name);
      return string.Join(separator, quoted.ToArray());
    }
  }

  public class DbIndexCollection : DbObjectCollection
  {
    public DbIndexCollection(IContainerObject owner, CreateObjectsDelegate creator)
      : base(owner, "Indexes", creator)
    {
    }
  }
}
