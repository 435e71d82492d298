/*
 * Defines PostgreSQL column-change warning flags as bit values. LostDataFlags is a mask that
 * includes CanTruncateOrOverflow, since 0x0050BB & 0x004000 is nonzero.
 */
namespace Devart.DbForge.PostgreSql
{
    using System;

    public class PgSqlColumnWarningTypes : ColumnWarningTypes
    {
        public const Int32 LostDataFlags = 0x0050BB;
        public const Int32 DifferentEnums = 0x000800;
        public const Int32 DifferentRoundingDateTime = 0x001000;
        public const Int32 DifferentFormatGeometric = 0x002000;
        public const Int32 CanTruncateOrOverflow = 0x004000;

        public PgSqlColumnWarningTypes(Int32 value) : base(value)
        {
        }
    }
}
