using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Collections;
using Devart.Data.PostgreSql;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.Cache;
using Devart.Shell;

namespace PostgreSqlComparisonCache
{
  /// <summary>
  /// Caches PostgreSQL provider-specific column values, listed in providerTypes, through the
  /// resolved serializer instead of the base layout.
  /// </summary>
  internal sealed class PostgreSqlCacheBuilder : CacheBuilder
  {
    private List<Type> providerTypes;
    private IDataSerializer serializer;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PostgreSqlCacheBuilder(IIocContainer container)
    {
      this.providerTypes = new List<Type>() {
        typeof (PgSqlTime),
        typeof (PgSqlTimeStamp),
        typeof (PgSqlInterval),
        typeof (BitArray),
        typeof (DateTimeOffset),
        typeof (PgSqlArray),
        typeof (PgSqlInet),
        typeof (PgSqlMacAddr),
        typeof (PgSqlIntRange),
        typeof (PgSqlBigIntRange),
        typeof (PgSqlNumericRange),
        typeof (PgSqlTimeStampRange),
        typeof (PgSqlTimeStampTZRange),
        typeof (PgSqlDateRange)
      };
      this.serializer = container.Resolve<IDataSerializer>(new object[0]);
    }
    public override IDataSerializer Serializer
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return this.serializer; }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public sealed override bool IsProviderType(DataRow row)
    {
      // The schema row may hold no Type here; a missing or non-Type value counts as not
      // provider-specific.
      Type providerType = row["ProviderSpecificDataType"] as Type;
      return providerType != null && this.providerTypes.Contains(providerType);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IList<CacheColumnInfo> CreateColumnsInfo(DataRow sourceRow, DataRow targetRow)
    {
      // Only the target row decides whether custom caching applies; the source row contributes
      // only to nullability and size.
      if (!IsProviderType(targetRow))
        return base.CreateColumnsInfo(sourceRow, targetRow);
      CacheColumnInfo info = new CacheColumnInfo() {
        DataType = Serializer.TypeToDataType((Type)targetRow["ProviderSpecificDataType"]),
        IsFixedSize = true,
        IsNullable = ((bool)targetRow[SchemaTableColumn.AllowDBNull] || (bool)sourceRow[SchemaTableColumn.AllowDBNull])
      };
      int size = Serializer.GetDataTypeSize(info.DataType);
      if (info.DataType == 22)
      {
        // ColumnSize is read as int and widened to long so the Math.Max and later +4 work on both
        // sides; the larger of source and target sets one shared slot size.
        long targetSize = (int)targetRow[SchemaTableColumn.ColumnSize];
        long sourceSize = (int)sourceRow[SchemaTableColumn.ColumnSize];
        size = (int)Math.Max(targetSize, sourceSize);
        // Sizes from 0 up to 7999 are stored inline with 4 extra bytes added; e.g. a column size
        // of 100 gives a fixed slot of 104. Negative or larger sizes fall back to a 16-byte
        // variable slot.
        info.IsFixedSize = size >= 0 && size < 8000;
        if (info.IsFixedSize)
          size += 4;
        else
          size = 16;
      }
      info.MaxSize = info.DataSize = size;
      // These checks run after MaxSize and DataSize are assigned, so they override the computed
      // size for these data types with a 16-byte variable-size entry and no maximum.
      if (info.DataType == 23)
      {
        info.IsFixedSize = false;
        info.MaxSize = -1;
        info.DataSize = 16;
      }
      if (info.DataType == 24 || info.DataType == 25)
      {
        info.IsFixedSize = false;
        info.MaxSize = -1;
        info.DataSize = 16;
      }
      // A provider-specific column always maps to exactly one cache column.
      return new List<CacheColumnInfo>(1) { info };
    }
  }
}
