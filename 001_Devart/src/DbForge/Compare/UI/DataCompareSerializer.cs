using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// Saves a data comparison as a .dcomp document (XML): the source and target connections and
  /// databases, the comparison and synchronization options, and the objects left out or filtered.
  /// Loading gives the comparison set up again, to be compared.
  /// </summary>
  public class DataCompareSerializer
  {
    public DataCompareSerializer(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    public void Save(DataComparison comparison, string fileName)
    {
      XElement root = new XElement("DataComparison",
        Side("Source", comparison.Source),
        Side("Target", comparison.Target),
        Options("ComparisonOptions", comparison.Options.ComparisonOptions),
        Options("SynchronizationOptions", comparison.Options.SynchronizationOptions),
        new XElement("CustomQueries", comparison.CustomQueries.Select(q => new XElement("CustomQuery", new XAttribute("Name", q.Source.Name),
          new XAttribute("Source", ((DbCustomQuery)q.Source).Sql), new XAttribute("Target", ((DbCustomQuery)q.Target).Sql)))),
        new XElement("Objects", comparison.Objects.Select(o => new XElement("Object",
          new XAttribute("Source", o.Source.FullName), new XAttribute("Target", o.Target.FullName),
          new XAttribute("Included", o.Included), o.Filter == null ? null : new XAttribute("Filter", o.Filter),
          o.CompareColumns.Select(c => new XElement("Column", new XAttribute("Source", c.Source.Name), new XAttribute("Target", c.Target.Name),
            new XAttribute("Key", c.IsKey), new XAttribute("Included", c.Included)))))));
      new XDocument(root).Save(fileName);
    }

    private static XElement Side(string name, IDatabaseMetadataProvider provider)
    {
      return new XElement(name, new XAttribute("Database", provider.DatabaseName ?? string.Empty),
        new XAttribute("ConnectionString", provider.ConnectionSupport.ConnectionString));
    }

    private static XElement Options(string name, IOptionGroup options)
    {
      return new XElement(name, OptionGroupInfo.FromType(options.GetType()).Options.Select(o => o.MemberInfo.Name)
        .Select(n => new XElement("Option", new XAttribute("Name", n), new XAttribute("Value", Convert.ToString(options.GetValue(n), CultureInfo.InvariantCulture) ?? string.Empty))));
    }

    /// <summary>
    /// The comparison of the document, not yet compared. connect gives the connection of a side
    /// from its connection string and database.
    /// </summary>
    public DataComparison Load(string fileName, Func<string, string, IDataConnectionSupport> connect)
    {
      XElement root = XDocument.Load(fileName).Root;
      if (root == null || root.Name != "DataComparison")
        throw new FormatException(string.Format(CultureInfo.CurrentCulture, "{0} is not a data comparison document.", fileName));
      IDataComparisonOptions options = Container.Resolve<IDataComparisonOptions>();
      ReadOptions(root.Element("ComparisonOptions"), options.ComparisonOptions);
      ReadOptions(root.Element("SynchronizationOptions"), options.SynchronizationOptions);
      DataComparison comparison = (DataComparison)Container.Resolve<IDataComparison>();
      comparison.Initialize(ReadSide(root.Element("Source"), connect), ReadSide(root.Element("Target"), connect), options);
      foreach (XElement query in root.Elements("CustomQueries").Elements("CustomQuery"))
        comparison.AddCustomQuery((string)query.Attribute("Name"), (string)query.Attribute("Source"), (string)query.Attribute("Target"));
      return comparison;
    }

    private DatabaseMetadataProvider ReadSide(XElement side, Func<string, string, IDataConnectionSupport> connect)
    {
      string database = (string)side.Attribute("Database");
      return Container.Resolve<DatabaseMetadataProvider>(database, connect((string)side.Attribute("ConnectionString"), database));
    }

    private static void ReadOptions(XElement element, IOptionGroup options)
    {
      if (element == null)
        return;
      foreach (XElement option in element.Elements("Option"))
      {
        string name = (string)option.Attribute("Name");
        if (name != null && options.IsOptionSupported(name))
          options.SetValue(name, ParseValue(options.GetValue(name), (string)option.Attribute("Value")));
      }
    }

    private static object ParseValue(object current, string text)
    {
      if (current == null)
        return text;
      Type type = current.GetType();
      return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// After the comparison: the objects the document left out are left out again, the filters and
    /// the column mappings set; an object whose filter or columns changed is left to be compared.
    /// </summary>
    public void ApplyObjects(string fileName, DataComparison comparison)
    {
      XElement objects = XDocument.Load(fileName).Root.Element("Objects");
      if (objects == null)
        return;
      foreach (XElement element in objects.Elements("Object"))
      {
        DataComparisonObject item = comparison.Objects.FirstOrDefault(o => o.Source.FullName == (string)element.Attribute("Source") && o.Target.FullName == (string)element.Attribute("Target"));
        if (item == null)
          continue;
        item.Filter = (string)element.Attribute("Filter");
        List<ColumnComparisonObject> columns = element.Elements("Column").Select(c => item.CreateColumn((string)c.Attribute("Source"),
          (string)c.Attribute("Target"), (bool)c.Attribute("Key"), (bool)c.Attribute("Included"))).Where(c => c != null).ToList();
        Func<ColumnComparisonObject, string> text = c => c.Source.Name + "\0" + c.Target.Name + "\0" + c.IsKey + c.Included;
        if (columns.Count > 0 && !columns.Select(text).SequenceEqual(item.CompareColumns.Select(text)))
          item.MapColumns(columns);
        item.Included = (bool)element.Attribute("Included") && item.Note == null;
        if (!item.Included || item.Filter != null)
          item.Result = null;
      }
    }
  }
}
