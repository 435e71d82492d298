using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Interfaces;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// How a value of one column type converts to another. A: safe only when the target is large
  /// enough; B: may lose data or fail; DA/DM: data-dependent; Incompatible: no conversion.
  /// </summary>
  [Flags]
  public enum ConversionFlags
  {
    None = 0,
    A = 0x1,
    B = 0x2,
    DA = 0x4,
    DM = 0x8,
    Incompatible = 0x10,
    Nullability = 0x20
  }

  /// <summary>
  /// The problems a column conversion may run into. Every flag fits in the low 15 bits, because
  /// the providers pack them beside the conversion flags in one int.
  /// </summary>
  [Flags]
  public enum ColumnWarningTypes
  {
    Default = 0,
    IncompatibleDataType = 0x0001,
    DataLossDecimal = 0x0002,
    DifferCollations = 0x0004,
    DifferOverflowMaskMM = 0x0008,
    DifferOverflowRoundingDecimal = 0x0010,
    DifferOverflowRoundingDateTimesMask = 0x0020,
    DifferOverflowRoundingDecInt = 0x0040,
    DifferOverflowRoundingFloatInt = 0x0080,
    DifferRoundingMask = 0x0100,
    DifferSizes = 0x0200,
    DifferParameters = 0x0400,
    DifferEnums = 0x0800,
    DifferRoundingDateTimeMask = 0x1000,
    DifferOverflowMaskPath = 0x2000,
    DifferOverflowMaskName = 0x4000
  }

  /// <summary>
  /// A provider's rules for mapping columns of different types onto each other.
  /// </summary>
  public abstract class TypesCompatibility
  {
    public abstract ConversionFlags IsTypesCompatible(IDbColumn fromColumn, IDbColumn toColumn);

    public abstract ColumnWarningTypes GetWarningType(IDbColumn fromColumn, IDbColumn toColumn, ConversionFlags flags);

    public abstract string GetWarningName(ColumnWarningTypes warningType);

    public abstract string GetWarningDescription(ColumnWarningTypes warningType, IDbColumn fromColumn, IDbColumn toColumn);

    public abstract bool IsColumnValidForKey(IDbColumn column);
  }

  /// <summary>
  /// Turns object models (read from the server or a snapshot) into provider DbObjects.
  /// </summary>
  public abstract class DbObjectTransformer : IDbObjectTransformer
  {
    public abstract IDbObject ToDbObjectFromModel(IIocContainer container, IDbObjectModel model, IServerInformation serverInformation);

    public abstract IDbObject ToDbObjectFromModel(IIocContainer container, IDbObject dbObject, IDbObjectModel model);

    /// <summary>
    /// A stable object id made from a model's UID: the driver's 32-bit FNV-1a hash, as an int.
    /// </summary>
    protected static int Fnv1aHash(string text)
    {
      return unchecked((int)FnvHasher.Fnv32(text));
    }
  }

  /// <summary>
  /// The .NET type a data reader gives a column's values as.
  /// </summary>
  public enum ReaderReturnType
  {
    Default,
    ProviderSpecific,
    String
  }

  /// <summary>
  /// Maps .NET, OLE DB and ODBC types to the provider's column types, and column types to editor
  /// formats.
  /// </summary>
  public interface IProviderTypesMap
  {
    string GetColumnTypeName(DataRow schemaTableDescription, Type alternativeDataType = null);

    string MapType(Type type, DataRow schemaTableDescription);

    string MapType(IDbColumnType type);

    bool IsTypeUpdatable(IDbColumnType type);

    bool IsTypeUpdatable(Type type, DataRow schemaTableDescription);

    void SetType(IDbColumnType destination, Type type, int length, int precision, int scale);

    void SetType(IDbColumnType destination, OleDbType oleDbType, int length, int precision, int scale);

    void SetType(IDbColumnType destination, OdbcType odbcType, int length, int precision, int scale);

    ReaderReturnType GetFetchType(DataRow schemaTableDescription);

    IDbColumnType TypeToColumnType(DataRow row);

    IDbColumnType TypeToColumnType(OleDbType type, int length, int precision, int scale);

    IDbColumnType GetTypeCode(Type type);
  }

  public abstract class ProviderTypesMap : IProviderTypesMap
  {
    private readonly IServerInformation serverInformation;

    protected ProviderTypesMap()
    {
    }

    protected ProviderTypesMap(IServerInformation serverInformation)
    {
      this.serverInformation = serverInformation;
    }

    protected IServerInformation ServerInformation
    {
      get { return serverInformation; }
    }

    /// <summary>
    /// The column's data type name from a schema table row.
    /// </summary>
    public virtual string GetColumnTypeName(DataRow schemaTableDescription, Type alternativeDataType = null)
    {
      return (string)schemaTableDescription[SchemaTableOptionalColumn.ProviderSpecificDataType];
    }

    /// <summary>
    /// The editor format of a .NET type ("FormatDateTime", "FormatNumber" ...; empty for text).
    /// </summary>
    public virtual string MapType(Type type, DataRow schemaTableDescription)
    {
      if (type == null)
        return string.Empty;
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean:
          return "FormatBool";
        case TypeCode.DateTime:
          return "FormatDateTime";
        case TypeCode.Byte:
        case TypeCode.SByte:
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Int64:
        case TypeCode.UInt64:
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Decimal:
          return "FormatNumber";
      }
      return string.Empty;
    }

    /// <summary>
    /// The editor format of a column type; the base knows the generic kinds.
    /// </summary>
    public virtual string MapType(IDbColumnType type)
    {
      DbColumnType columnType = type as DbColumnType;
      if (columnType != null)
      {
        if (columnType.IsDateTime)
          return "FormatDateTime";
        if (columnType.IsNumeric)
          return "FormatNumber";
      }
      return string.Empty;
    }

    /// <summary>
    /// Binary large values are not edited in place; everything else is.
    /// </summary>
    public virtual bool IsTypeUpdatable(IDbColumnType type)
    {
      DbColumnType columnType = type as DbColumnType;
      return columnType == null || !columnType.IsBlob || columnType.IsText;
    }

    public virtual bool IsTypeUpdatable(Type type, DataRow schemaTableDescription)
    {
      return type != null;
    }

    public abstract void SetType(IDbColumnType destination, Type type, int length, int precision, int scale);

    public abstract void SetType(IDbColumnType destination, OleDbType oleDbType, int length, int precision, int scale);

    public abstract void SetType(IDbColumnType destination, OdbcType odbcType, int length, int precision, int scale);

    public virtual ReaderReturnType GetFetchType(DataRow schemaTableDescription)
    {
      return ReaderReturnType.ProviderSpecific;
    }

    public abstract IDbColumnType TypeToColumnType(DataRow row);

    public abstract IDbColumnType TypeToColumnType(OleDbType type, int length, int precision, int scale);

    public IDbColumnType GetTypeCode(Type type)
    {
      return GetTypeCodeCore(type);
    }

    protected abstract IDbColumnType GetTypeCodeCore(Type type);
  }
}

namespace Devart.DbForge.Interfaces
{
  using Devart.DbForge.DbObjectModels;
  using Devart.Shell;

  public interface IDbObjectTransformer
  {
    IDbObject ToDbObjectFromModel(IIocContainer container, IDbObjectModel model, IServerInformation serverInformation);

    IDbObject ToDbObjectFromModel(IIocContainer container, IDbObject dbObject, IDbObjectModel model);
  }
}
