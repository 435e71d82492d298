using System;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Repository;
using Devart.DbForge.DbObjectModels.PostgreSql;
using ReferenceResolvers;

namespace ColumnResolvers
{
  /// <summary>
  /// Resolves column references to data types, building a data type object when extra type data is
  /// present.
  /// </summary>
  internal class ColumnResolver : ReferenceResolverBase
  {
    public ColumnResolver(IIocContainer container, IObjectRepository repository)
      : base(container, repository)
    {
      // The cast throws unless the container supplies the PostgreSQL data type helper.
      _dataTypeHelper = (PgSqlDataTypeHelper)container.Resolve<IDataTypeHelper>();
    }
    PgSqlDataTypeHelper _dataTypeHelper;

    public override DbObjectType ModelType
    {
      get
      {
        return DbObjectType.Column;
      }
    }

    protected override bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
    {
      if (reference.Object != null)
        return true;

      // Unknown types go through this branch too, so an untyped reference can still resolve to a
      // data type.
      if (reference.Type.Contains(DbObjectType.SystemDataType) || reference.Type.Contains(DbObjectType.UserDataType) || (reference.Type == DbObjectType.Unknown))
      {
        if (base.ResolveReference(modelInfo, reference))
        {
          // Data is cleared once used, so the data type object is built only once per reference.
          if (reference.Data != null)
          {
            reference.Object = _dataTypeHelper.CreateDataType(reference);
            reference.Data = null;
          }

          return true;
        }

        // standard types currently doesn't supported in PgObjectModel, some of them incorrect identifiers too (for example in dump it shown as interval(3))
        if (reference.Type == DbObjectType.SystemDataType && reference.Name.StartsWith("interval", StringComparison.OrdinalIgnoreCase))
        {
          // Shortens a name such as "interval day to second" to "interval" and tries again; the
          // retry's result is returned.
          reference.Name = "interval";
          return this.ResolveReference(modelInfo, reference);
        }

        return false;
      }

      return base.ResolveReference(modelInfo, reference);
    }
  }
}
