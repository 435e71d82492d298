using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace Devart.DbForge.Compare.Cache
{
  /// <summary>
  /// One compared value of a row as the cache keeps it: its data-type code and size.
  /// </summary>
  public class CacheColumnInfo
  {
    public int DataType { get; set; }

    public bool IsFixedSize { get; set; }

    public bool IsNullable { get; set; }

    public int MaxSize { get; set; }

    public int DataSize { get; set; }
  }

  /// <summary>
  /// The cache columns of a compared object.
  /// </summary>
  public class ColumnsInfo
  {
    public ColumnsInfo()
    {
      Columns = new List<CacheColumnInfo>();
    }

    public List<CacheColumnInfo> Columns { get; private set; }
  }

  /// <summary>
  /// Which reader column fills each cache column.
  /// </summary>
  public class RecordSchema
  {
    public RecordSchema(IEnumerable<int> dataRowIndexes)
    {
      DataRowIndexes = dataRowIndexes.ToArray();
    }

    public int[] DataRowIndexes { get; private set; }
  }

  /// <summary>
  /// The values of one row, in cache-column order.
  /// </summary>
  public class Record
  {
    public Record(int count)
    {
      Values = new object[count];
    }

    public object[] Values { get; private set; }
  }

  /// <summary>
  /// Data-type codes of cached values and their sizes.
  /// </summary>
  public interface IDataSerializer
  {
    int TypeToDataType(Type type);

    int GetDataTypeSize(int dataType);
  }

  /// <summary>
  /// The codes: a <see cref="TypeCode"/> for the primitive types; 20 Guid, 21 TimeSpan, 22 any other
  /// provider value, 23 binary, 24 DateTimeOffset, 25 bit string.
  /// </summary>
  public class DataCacheSerializer : IDataSerializer
  {
    public const int GuidType = 20;
    public const int TimeSpanType = 21;
    public const int ProviderType = 22;
    public const int BinaryType = 23;
    public const int DateTimeOffsetType = 24;
    public const int BitStringType = 25;

    public virtual int TypeToDataType(Type type)
    {
      if (type == null)
        return (int)TypeCode.Object;
      if (type == typeof(byte[]))
        return BinaryType;
      if (type == typeof(Guid))
        return GuidType;
      if (type == typeof(TimeSpan))
        return TimeSpanType;
      if (type == typeof(DateTimeOffset))
        return DateTimeOffsetType;
      if (type == typeof(BitArray))
        return BitStringType;
      TypeCode code = Type.GetTypeCode(type);
      return code == TypeCode.Object ? ProviderType : (int)code;
    }

    public virtual int GetDataTypeSize(int dataType)
    {
      switch (dataType)
      {
        case (int)TypeCode.Boolean:
        case (int)TypeCode.Byte:
        case (int)TypeCode.SByte:
          return 1;
        case (int)TypeCode.Int16:
        case (int)TypeCode.UInt16:
        case (int)TypeCode.Char:
          return 2;
        case (int)TypeCode.Int32:
        case (int)TypeCode.UInt32:
        case (int)TypeCode.Single:
          return 4;
        case (int)TypeCode.Int64:
        case (int)TypeCode.UInt64:
        case (int)TypeCode.Double:
        case (int)TypeCode.DateTime:
        case TimeSpanType:
          return 8;
        case (int)TypeCode.Decimal:
        case GuidType:
        case DateTimeOffsetType:
          return 16;
        default:
          return 16;
      }
    }
  }

  public interface ICacheBuilder
  {
    IDataSerializer Serializer { get; }

    /// <summary>
    /// The cache columns of the compared values and the reader column of each, from the schema
    /// tables of the source and target readers (one row per selected column, in the same order).
    /// </summary>
    ColumnsInfo Build(DataTable sourceSchema, DataTable targetSchema, out RecordSchema schema);
  }

  public class CacheBuilder : ICacheBuilder
  {
    private IDataSerializer serializer;

    public CacheBuilder()
    {
    }

    public virtual IDataSerializer Serializer
    {
      get { return serializer ?? (serializer = new DataCacheSerializer()); }
    }

    public virtual bool IsProviderType(DataRow row)
    {
      return false;
    }

    public ColumnsInfo Build(DataTable sourceSchema, DataTable targetSchema, out RecordSchema schema)
    {
      ColumnsInfo info = new ColumnsInfo();
      List<int> indexes = new List<int>();
      for (int i = 0; i < targetSchema.Rows.Count; i++)
      {
        foreach (CacheColumnInfo column in CreateColumnsInfo(sourceSchema.Rows[i], targetSchema.Rows[i]))
        {
          info.Columns.Add(column);
          indexes.Add(i);
        }
      }
      schema = new RecordSchema(indexes);
      return info;
    }

    protected virtual IList<CacheColumnInfo> CreateColumnsInfo(DataRow sourceRow, DataRow targetRow)
    {
      CacheColumnInfo info = new CacheColumnInfo
      {
        DataType = Serializer.TypeToDataType(targetRow[SchemaTableColumn.DataType] as Type),
        IsNullable = IsTrue(targetRow, SchemaTableColumn.AllowDBNull) || IsTrue(sourceRow, SchemaTableColumn.AllowDBNull)
      };
      int size = Serializer.GetDataTypeSize(info.DataType);
      info.IsFixedSize = info.DataType != DataCacheSerializer.BinaryType && info.DataType != (int)TypeCode.String;
      info.MaxSize = info.IsFixedSize ? size : -1;
      info.DataSize = size;
      return new List<CacheColumnInfo>(1) { info };
    }

    private static bool IsTrue(DataRow row, string column)
    {
      return row.Table.Columns.Contains(column) && row[column] is bool && (bool)row[column];
    }
  }

  /// <summary>
  /// Reads the rows of a compared object into records: large binary values in chunks, the others
  /// as the reader gives them.
  /// </summary>
  public class RecordsReader
  {
    private const int LobChunkSize = 8192;

    protected ColumnsInfo columnsInfo;
    protected RecordSchema schema;

    public void Initialize(ColumnsInfo columnsInfo, RecordSchema schema)
    {
      this.columnsInfo = columnsInfo;
      this.schema = schema;
    }

    /// <summary>
    /// The next row, or null at the end.
    /// </summary>
    public Record Read(DbDataReader reader)
    {
      if (!reader.Read())
        return null;
      Record record = new Record(columnsInfo.Columns.Count);
      for (int i = 0; i < columnsInfo.Columns.Count; i++)
      {
        int readerColumnIndex = schema.DataRowIndexes[i];
        if (IsLobType(columnsInfo.Columns[i]) && !reader.IsDBNull(readerColumnIndex))
          record.Values[i] = ReadLob(reader, readerColumnIndex);
        else
          record.Values[i] = ReadValue(reader, record, i, readerColumnIndex, i, i);
      }
      return record;
    }

    protected virtual bool IsLobType(CacheColumnInfo column)
    {
      return column.DataType == DataCacheSerializer.BinaryType;
    }

    protected virtual object ReadValue(DbDataReader reader, Record record, int compareColumnIndex, int readerColumnIndex, int cacheColumnIndex, int infoColumnOrdinal)
    {
      return reader.IsDBNull(readerColumnIndex) ? DBNull.Value : reader.GetValue(readerColumnIndex);
    }

    protected virtual int ReadLobBytes(DbDataReader reader, int readerColumnIndex, long offset, byte[] buffer, int length)
    {
      return (int)reader.GetBytes(readerColumnIndex, offset, buffer, 0, length);
    }

    private byte[] ReadLob(DbDataReader reader, int readerColumnIndex)
    {
      using (MemoryStream stream = new MemoryStream())
      {
        byte[] buffer = new byte[LobChunkSize];
        long offset = 0;
        int read;
        while ((read = ReadLobBytes(reader, readerColumnIndex, offset, buffer, buffer.Length)) > 0)
        {
          stream.Write(buffer, 0, read);
          offset += read;
        }
        return stream.ToArray();
      }
    }
  }
}
