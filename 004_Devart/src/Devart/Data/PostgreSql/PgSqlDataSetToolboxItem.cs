/*
 * Provides a design-time toolbox item for PgSqlDataSet. The constructors set up the base
 * DataSetToolboxItem, and the overrides give the base the provider's prefix, display name and
 * registry key, plus a way to create the data set.
 */
namespace Devart.Data.PostgreSql
{
	#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using Devart.Common;

#endregion

[ToolboxItem(typeof(PgSqlDataSetToolboxItem))]
[ToolboxItemFilter("Devart.Data.PostgreSql.PgSqlDataSet", ToolboxItemFilterType.Allow)]
[Serializable]
internal class PgSqlDataSetToolboxItem : DataSetToolboxItem
{
  #region Constructors

  public PgSqlDataSetToolboxItem()
    : base(typeof(PgSqlDataSet))
  {
  }

  /// <summary>
  /// Serialization constructor: the item's state comes from Deserialize, not from a base
  /// constructor argument.
  /// </summary>
  private PgSqlDataSetToolboxItem(SerializationInfo info, StreamingContext context)
  {
    this.Deserialize(info, context);
  }

  /// <summary>
  /// Passes System.Data.DataSet to the base rather than PgSqlDataSet, then sets the display name
  /// and bitmap directly.
  /// </summary>
  public PgSqlDataSetToolboxItem(Type toolType, Bitmap bitmap)
  : base(typeof(System.Data.DataSet))
  {
    this.DisplayName = "PgSqlDataSet";
    this.Bitmap = bitmap;
  }

  #endregion

  #region Overrides

  protected override string ProviderPrefix
  {
    get { return "PgSql"; }
  }

  protected override string ProviderName
  {
    get { return "dotConnect for PostgreSQL"; }
  }

  protected override string ProviderRegKey
  {
    get { return "Software\\Devart\\dotConnect\\PostgreSQL"; }
  }

  /// <summary>
  /// Each call returns a new PgSqlDataSet.
  /// </summary>
  protected override System.Data.DataSet CreateDataSet()
  {
    return new PgSqlDataSet();
  }

  #endregion
}
}
