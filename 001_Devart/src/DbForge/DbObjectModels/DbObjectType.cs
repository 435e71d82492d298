using System.Collections.Generic;
using Devart.Shell.Common;

namespace Devart.DbForge
{
    /// <summary>
    /// Kind of a database object model; each kind is one bit, so a set of kinds can be tested with Contains.
    /// </summary>
    public sealed class DbObjectType : BitSet
    {
        private static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
        private static readonly List<DbObjectType> all = new List<DbObjectType>();

        public static readonly DbObjectType Unknown = new DbObjectType(0UL, "Unknown");
        public static readonly DbObjectType Database = new DbObjectType(1UL << 1, "Database");
        public static readonly DbObjectType Schema = new DbObjectType(1UL << 2, "Schema");
        public static readonly DbObjectType Table = new DbObjectType(1UL << 3, "Table");
        public static readonly DbObjectType View = new DbObjectType(1UL << 4, "View");
        public static readonly DbObjectType Column = new DbObjectType(1UL << 5, "Column");
        public static readonly DbObjectType Index = new DbObjectType(1UL << 6, "Index");
        public static readonly DbObjectType UniqueKey = new DbObjectType(1UL << 7, "UniqueKey");
        public static readonly DbObjectType ForeignKey = new DbObjectType(1UL << 8, "ForeignKey");
        public static readonly DbObjectType CheckConstraint = new DbObjectType(1UL << 9, "CheckConstraint");
        public static readonly DbObjectType ExclusionConstraint = new DbObjectType(1UL << 10, "ExclusionConstraint");
        public static readonly DbObjectType Trigger = new DbObjectType(1UL << 11, "Trigger");
        public static readonly DbObjectType Rule = new DbObjectType(1UL << 12, "Rule");
        public static readonly DbObjectType Function = new DbObjectType(1UL << 13, "Function");
        public static readonly DbObjectType SystemDataType = new DbObjectType(1UL << 14, "SystemDataType");
        public static readonly DbObjectType UserDataType = new DbObjectType(1UL << 15, "UserDataType");
        public static readonly DbObjectType User = new DbObjectType(1UL << 16, "User");
        public static readonly DbObjectType CustomQuery = new DbObjectType(1UL << 17, "CustomQuery");
        public static readonly DbObjectType Record = new DbObjectType(1UL << 18, "Record");

        public static readonly DbObjectType SystemDataTypes = SystemDataType;

        private DbObjectType(ulong bits, string name) : base(bits)
        {
            names[bits] = name;
            all.Add(this);
        }

        private DbObjectType(ulong bits) : base(bits)
        {
        }

        /// <summary>
        /// The kinds both sets hold (Unknown when none).
        /// </summary>
        public static DbObjectType operator &(DbObjectType a, DbObjectType b)
        {
            ulong bits = a.Bits & b.Bits;
            foreach (DbObjectType type in all)
                if (type.Bits == bits)
                    return type;
            return new DbObjectType(bits);
        }

        /// <summary>
        /// Name of a single kind ("Table", "ForeignKey", ...); also used as the name part key of the kind.
        /// </summary>
        public static string ToString(DbObjectType type, bool invariant)
        {
            string name;
            return names.TryGetValue(type.Bits, out name) ? name : type.Bits.ToString();
        }

        /// <summary>
        /// The kind of the given name, or Unknown.
        /// </summary>
        public static DbObjectType FromString(string name)
        {
            foreach (DbObjectType type in all)
                if (type.ToString() == name)
                    return type;
            return Unknown;
        }

        public override string ToString()
        {
            return ToString(this, true);
        }
    }
}
