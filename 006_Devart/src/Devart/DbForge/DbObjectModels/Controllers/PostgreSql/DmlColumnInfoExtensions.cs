/*
 * Reads the "IsArray" and "IsComposite" flags from a column's extended properties, treating a
 * missing key as false.
 */
namespace Devart.DbForge.DbObjectModels.Controllers.PostgreSql
{
    public static class DmlColumnInfoExtensions
    {
        public static bool IsArray(this DmlColumnInfo columnInfo)
        {
            object value;
            // A stored value must be a boxed bool, because a null or non-bool value makes the
            // unboxing cast throw.
            return columnInfo.ExtendedProperties.TryGetValue("IsArray", out value) && (bool) value;
        }

        public static bool IsComposite(this DmlColumnInfo columnInfo)
        {
            object value;
            return columnInfo.ExtendedProperties.TryGetValue("IsComposite", out value) && (bool)value;
        }
    }
}
