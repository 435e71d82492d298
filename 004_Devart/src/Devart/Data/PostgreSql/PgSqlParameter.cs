using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A parameter of a PgSqlCommand. Unless PgSqlType or DbType is set, the type follows the value.
  /// </summary>
  public sealed class PgSqlParameter : DbParameter, ICloneable
  {
    private string parameterName = string.Empty;
    private object value;
    private PgSqlType pgSqlType = PgSqlType.VarChar;
    private bool typeSet;
    private int typeOid;
    private ParameterDirection direction = ParameterDirection.Input;
    private int size;
    private bool isNullable;
    private string sourceColumn = string.Empty;
    private DataRowVersion sourceVersion = DataRowVersion.Current;
    private bool sourceColumnNullMapping;
    private List<int> paramsPos = new List<int>();

    public PgSqlParameter()
    {
    }

    public PgSqlParameter(string parameterName, PgSqlType type)
    {
      ParameterName = parameterName;
      PgSqlType = type;
    }

    public PgSqlParameter(string parameterName, object value)
    {
      ParameterName = parameterName;
      Value = value;
    }

    public PgSqlParameter(string parameterName, PgSqlType type, int size, string sourceColumn)
      : this(parameterName, type)
    {
      this.size = size;
      SourceColumn = sourceColumn;
    }

    [DefaultValue("")]
    public override string ParameterName
    {
      get { return parameterName; }
      set { parameterName = value ?? string.Empty; }
    }

    [RefreshProperties(RefreshProperties.All)]
    public PgSqlType PgSqlType
    {
      get { return typeSet ? pgSqlType : TypeMapper.GetPgSqlTypeOfValue(value); }
      set
      {
        pgSqlType = value;
        typeSet = true;
      }
    }

    public override DbType DbType
    {
      get { return TypeMapper.GetDbType(PgSqlType); }
      set { PgSqlType = TypeMapper.GetPgSqlType(value); }
    }

    public override void ResetDbType()
    {
      typeSet = false;
      typeOid = 0;
    }

    /// <summary>
    /// The server's type of the parameter, when it described the prepared statement.
    /// </summary>
    [Browsable(false)]
    public int TypeOid
    {
      get { return typeOid; }
      set { typeOid = value; }
    }

    [TypeConverter(typeof(StringConverter))]
    public override object Value
    {
      get { return value; }
      set { this.value = value; }
    }

    /// <summary>
    /// The value in the provider's own types (e.g. a PgSqlCursor for a refcursor), converted to
    /// PgSqlType as it is sent: numbers as Bind converts them, other values parsed from their text.
    /// A value that doesn't convert throws InvalidCastException.
    /// </summary>
    [Browsable(false)]
    public object PgSqlValue
    {
      get
      {
        if (!typeSet || value == null || value is DBNull)
          return value;
        try
        {
          switch (pgSqlType)
          {
            case PgSqlType.SmallInt: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
            case PgSqlType.Int: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            case PgSqlType.BigInt: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case PgSqlType.Real: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
            case PgSqlType.Double: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            case PgSqlType.Bit:
            case PgSqlType.VarBit: return value is string ? PgSqlValueReader.ParseBitString((string)value) : value;
            default: return PgSqlUtils.ObjectToPgSqlValue(value, pgSqlType);
          }
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is PgSqlException)
        {
          throw new InvalidCastException(e.Message, e);
        }
      }
      set { this.value = value; }
    }

    [DefaultValue(ParameterDirection.Input)]
    public override ParameterDirection Direction
    {
      get { return direction; }
      set { direction = value; }
    }

    [DefaultValue(0)]
    public override int Size
    {
      get { return size; }
      set { size = value; }
    }

    public override bool IsNullable
    {
      get { return isNullable; }
      set { isNullable = value; }
    }

    [DefaultValue("")]
    public override string SourceColumn
    {
      get { return sourceColumn; }
      set { sourceColumn = value ?? string.Empty; }
    }

    [DefaultValue(DataRowVersion.Current)]
    public override DataRowVersion SourceVersion
    {
      get { return sourceVersion; }
      set { sourceVersion = value; }
    }

    public override bool SourceColumnNullMapping
    {
      get { return sourceColumnNullMapping; }
      set { sourceColumnNullMapping = value; }
    }

    /// <summary>
    /// The composite type of a Row parameter, or its name until it is loaded.
    /// </summary>
    [Browsable(false)]
    public PgSqlRowType RowType { get; set; }

    [DefaultValue(null)]
    public string RowTypeName { get; set; }

    internal bool GeneratedParamName { get; set; }

    /// <summary>
    /// The offsets in the SQL text where this parameter is referenced.
    /// </summary>
    internal List<int> ParamsPos
    {
      get { return paramsPos; }
    }

    /// <summary>
    /// A string value longer than Size is sent whole: Size is widened to the value's length.
    /// </summary>
    internal void PreventDataLoss()
    {
      string text = value as string;
      if (size > 0 && text != null && text.Length > size)
        size = text.Length;
    }

    /// <summary>
    /// Copies the description (type, direction, size, source) into another parameter.
    /// </summary>
    internal void CopyTo(PgSqlParameter destination)
    {
      destination.parameterName = parameterName;
      destination.value = value is ICloneable && !(value is string) ? ((ICloneable)value).Clone() : value;
      destination.pgSqlType = pgSqlType;
      destination.typeSet = typeSet;
      destination.typeOid = typeOid;
      destination.direction = direction;
      destination.size = size;
      destination.isNullable = isNullable;
      destination.sourceColumn = sourceColumn;
      destination.sourceVersion = sourceVersion;
      destination.sourceColumnNullMapping = sourceColumnNullMapping;
      destination.RowType = RowType;
      destination.RowTypeName = RowTypeName;
      destination.GeneratedParamName = GeneratedParamName;
    }

    public PgSqlParameter Clone()
    {
      PgSqlParameter clone = new PgSqlParameter();
      CopyTo(clone);
      clone.paramsPos = new List<int>(paramsPos);
      return clone;
    }

    object ICloneable.Clone()
    {
      return Clone();
    }

    public override string ToString()
    {
      return parameterName;
    }
  }
}
