using System;
using System.Data;
using System.Data.Common;

namespace Devart.Common
{
  /// <summary>
  /// Base of the provider's data adapter.
  /// </summary>
  public abstract class DbDataAdapter : System.Data.Common.DbDataAdapter, Devart.DbForge.Data.IDbDataAdapterExtension
  {
    /// <summary>
    /// Hook to adjust the columns of the tables a Fill created.
    /// </summary>
    protected virtual void CustomizeDataTableColumns(DataTable[] tables)
    {
    }
  }
}
