using System.Collections.Generic;
using Devart.DbForge.DbObjectModels.Controllers;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  public interface IDataComparisonHelper
  {
    /// <summary>
    /// The SELECT that reads the compared values of one side, ordered by the comparison key.
    /// identifierColumns has one entry per selected column: false for the value of a compared
    /// column, true for a helper value added after it (a length, ...).
    /// </summary>
    string GenerateSelect(DataComparisonObject comparisonObject, bool isSource, IOptionGroup options, out bool[] identifierColumns);

    /// <summary>
    /// The SELECT that reads the plain values of the mapped columns of one side, ordered by the
    /// comparison key (what a synchronization writes).
    /// </summary>
    string GenerateDataSelect(DataComparisonObject comparisonObject, bool isSource, IOptionGroup options);
  }

  /// <summary>
  /// Builds the comparison SELECTs with the provider's DML generator: the mapped columns, key
  /// columns first and ordered on, each written as the target's type.
  /// </summary>
  public class DataComparisonHelper : IDataComparisonHelper
  {
    private IDmlGenerator dmlGenerator;
    private IDmlGeneratorHelper dmlGeneratorHelper;

    public DataComparisonHelper(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    protected IDmlGenerator DmlGenerator
    {
      get { return dmlGenerator ?? (dmlGenerator = Container.Resolve<IDmlGenerator>()); }
    }

    protected IDmlGeneratorHelper DmlGeneratorHelper
    {
      get { return dmlGeneratorHelper ?? (dmlGeneratorHelper = Container.Resolve<IDmlGeneratorHelper>()); }
    }

    public virtual string GenerateSelect(DataComparisonObject comparisonObject, bool isSource, IOptionGroup options, out bool[] identifierColumns)
    {
      List<DmlColumnInfo> columns = CreateDmlColumns(isSource, comparisonObject, options, out identifierColumns);
      return Select(comparisonObject, isSource, columns);
    }

    public string GenerateDataSelect(DataComparisonObject comparisonObject, bool isSource, IOptionGroup options)
    {
      List<DmlColumnInfo> columns = new List<DmlColumnInfo>();
      foreach (ColumnComparisonObject column in comparisonObject.CompareColumns)
        if (column.Included)
          columns.Add(CreateColumn(isSource, column, options));
      return Select(comparisonObject, isSource, columns);
    }

    private string Select(DataComparisonObject comparisonObject, bool isSource, List<DmlColumnInfo> columns)
    {
      IDbTable table = isSource ? comparisonObject.Source : comparisonObject.Target;
      string sql = DmlGenerator.GenerateSelect(DmlGeneratorHelper.CreateDmlParameters(table), columns);
      if (string.IsNullOrEmpty(comparisonObject.Filter))
        return sql;
      string where = " WHERE (" + comparisonObject.Filter + ")";
      int order = sql.LastIndexOf(" ORDER BY ", System.StringComparison.Ordinal);
      return order < 0 ? sql + where : sql.Insert(order, where);
    }

    public virtual List<DmlColumnInfo> CreateDmlColumns(bool isSource, DataComparisonObject comparisonObject, IOptionGroup options, out bool[] identifierColumns)
    {
      List<DmlColumnInfo> list = new List<DmlColumnInfo>();
      List<bool> identifiers = new List<bool>();
      foreach (ColumnComparisonObject column in comparisonObject.CompareColumns)
      {
        if (!column.Included)
          continue;
        DmlColumnInfo info = CreateColumn(isSource, column, options);
        list.Add(info);
        identifiers.Add(false);
        int start = list.Count;
        int added = InsertAdditionalColumnInfo(list, isSource, column, info);
        for (int i = start; i < start + added; i++)
          if (list[i].IsSelectable)
            identifiers.Add(true);
      }
      identifierColumns = identifiers.ToArray();
      return list;
    }

    private DmlColumnInfo CreateColumn(bool isSource, ColumnComparisonObject column, IOptionGroup options)
    {
      IDbColumn own = isSource ? column.Source : column.Target;
      DmlColumnInfo info = DmlGeneratorHelper.CreateDmlColumnInfo(isSource, own.Model.ModelName.ValidName, own.DataType, column.Target.DataType, null, column.IsKey, column.IsKey, true, options);
      return info;
    }

    /// <summary>
    /// Adds helper columns after a compared column; returns how many were added.
    /// </summary>
    protected virtual int InsertAdditionalColumnInfo(IList<DmlColumnInfo> list, bool isSource, ColumnComparisonObject comparisonObject, DmlColumnInfo col)
    {
      return 0;
    }
  }
}
