/// <summary>
/// One column of a RowDescription ('T') or one parameter of a ParameterDescription ('t').
/// The callers read some of the fields under two names (TypeOid/DataTypeOid/TypeId/typeID,
/// FormatCode/Format, TypeModifier/typeMod, Name/name); those are the same values.
/// </summary>
internal class FieldDescriptor
{
    public string Name;
    public int TableOid;
    public short ColumnNumber;
    public int TypeOid;
    public short TypeSize;
    public int TypeModifier = -1;
    public short FormatCode;
    public int DbType;

    public int DataTypeOid { get { return TypeOid; } }
    public int TypeId { get { return TypeOid; } }
    public int typeID { get { return TypeOid; } }
    public short Format { get { return FormatCode; } }
    public int typeMod { get { return TypeModifier; } }
    public string name { get { return Name; } }
}
