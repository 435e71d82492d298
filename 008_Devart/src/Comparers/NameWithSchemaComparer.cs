/*
 * Orders database objects alphabetically by schema-qualified name. Callers get one lazily created
 * shared instance from GetInstance, since the constructor is private.
 */
namespace Comparers
{
    using System.Collections.Generic;

    using Devart.DbForge;
    using Devart.DbForge.DbObjects;
    using Devart.DbForge.Resources;
    using Devart.Shell;

    internal class NameWithSchemaComparer : IComparer<IDbObject>
    {
        private static NameWithSchemaComparer instance;

        public static NameWithSchemaComparer GetInstance()
        {
            if (instance == null)
            {
                instance = new NameWithSchemaComparer();
            }
            return instance;
        }

        private NameWithSchemaComparer()
        {
        }

        public int Compare(IDbObject x, IDbObject y)
        {
            // Both arguments must be DbObject instances or the cast throws, and string.Compare
            // uses the current culture's rules.
            return string.Compare(((DbObject)x).GetNameWithSchema(), ((DbObject)y).GetNameWithSchema());
        }
    }
}
