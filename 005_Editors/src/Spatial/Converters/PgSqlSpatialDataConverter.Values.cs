using Devart.Shell.Common.Utils;

namespace Spatial.Converters
{
    partial class PgSqlSpatialDataConverter
    {
        /// <summary>
        /// The value as T when it is a T that is not null (a null geometric value has nothing to
        /// draw).
        /// </summary>
        private static bool TryConvertValue<T>(object value, out T result)
        {
            if (value is T && !MiscUtils.IsNull(value))
            {
                result = (T)value;
                return true;
            }
            result = default(T);
            return false;
        }
    }
}
