using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// One step of a synchronization's action plan: what is done, to how many objects, per table.
  /// </summary>
  public class ActionPlanGroup
  {
    public ActionPlanGroup()
    {
      Items = new List<string>();
    }

    public string Text { get; set; }

    public int ImageIndex { get; set; }

    public int Count { get; set; }

    public IList<string> Items { get; private set; }
  }

  /// <summary>
  /// The action plan of a synchronization: the objects switched off before the DML and on after it.
  /// </summary>
  public class DataPlanSynchronizationStrategy
  {
    public DataPlanSynchronizationStrategy(IIocContainer container)
    {
      Container = container;
      Groups = new List<ActionPlanGroup>();
    }

    protected IIocContainer Container { get; private set; }

    protected IDataSerializer DataSerializer { get; private set; }

    public IList<ActionPlanGroup> Groups { get; private set; }

    public virtual void Initialize(IDataSerializer dataSerializer)
    {
      DataSerializer = dataSerializer;
      Groups.Clear();
    }

    /// <summary>
    /// The number of keys of the table a synchronization drops.
    /// </summary>
    public virtual int GetKeysCount(IDbTable table, IList<IDbColumn> processedColumns)
    {
      return table.Indexes.OfType<IDbIndex>().Count(i => DatabaseSynchronizationHelper.CanDisableKey(i, processedColumns));
    }

    protected virtual void ProcessKeysProperties(IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap, bool enable)
    {
    }

    public virtual void EnableObjects(string objectType, IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap)
    {
      AddObjectsGroup(objectType, tableKeyColumnsMap, true);
    }

    public virtual void DisableObjects(string objectType, IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap)
    {
      AddObjectsGroup(objectType, tableKeyColumnsMap, false);
    }

    private void AddObjectsGroup(string objectType, IDictionary<IDbTable, IList<IDbColumn>> map, bool enable)
    {
      List<KeyValuePair<IDbTable, int>> counts = new List<KeyValuePair<IDbTable, int>>();
      foreach (IDbTable table in map.Keys)
      {
        int count;
        switch (objectType)
        {
          case "ForeignKey":
            count = table.Constraints.OfType<IDbForeignKey>().Count();
            break;
          case "Trigger":
            count = table is DbTable ? ((DbTable)table).Triggers.Count : 0;
            break;
          case "Key":
            ProcessKeysProperties(map, enable);
            count = GetKeysCount(table, map[table]);
            break;
          case "CheckConstraint":
            count = table.Constraints.OfType<DbCheckConstraint>().Count();
            break;
          default:
            count = 0;
            break;
        }
        if (count > 0)
          counts.Add(new KeyValuePair<IDbTable, int>(table, count));
      }
      string name = objectType == "Key" ? "keys" : objectType == "ForeignKey" ? "foreign keys" : objectType == "Trigger" ? "DML triggers" : "check constraints";
      AddGroup(enable, "Disable " + name, "Enable " + name, 0, counts.Sum(c => c.Value), counts, "Disable {0} " + name + " on {1}", "Enable {0} " + name + " on {1}");
    }

    /// <summary>
    /// Adds a step when it concerns at least one object; the "for" texts take the count and the
    /// table.
    /// </summary>
    protected void AddGroup(bool enable, string disableText, string enableText, int imageIndex, int totalCount, List<KeyValuePair<IDbTable, int>> objectsCount, string disableForText, string enableForText)
    {
      if (totalCount <= 0)
        return;
      ActionPlanGroup group = new ActionPlanGroup { Text = enable ? enableText : disableText, ImageIndex = imageIndex, Count = totalCount };
      foreach (KeyValuePair<IDbTable, int> item in objectsCount)
        group.Items.Add(string.Format(CultureInfo.CurrentCulture, enable ? enableForText : disableForText, item.Value, item.Key.FullName));
      Groups.Add(group);
    }
  }
}
