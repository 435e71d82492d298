/*
 * Produces PostgreSQL DDL to add or drop a unique key on its table. GenerateDdl sends action type
 * 1 to the create builder and type 2 to the drop builder, and throws ArgumentException for any
 * other type. Both builders reach the owning table through the key's Parent and emit an ALTER
 * TABLE statement.
 */
using System;

namespace UniqueKeyDdl {
    using System;
    using System.Runtime.CompilerServices;
    using Devart.DbForge;
    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.DbObjectModels.PostgreSql;
    using Devart.Shell;

    internal class UniqueKeyDdlProvider : IDdlProvider {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation si) {
            PgSqlUniqueKeyModel uniqueKey = action.Model as PgSqlUniqueKeyModel;

            switch (action.Type) {
                case 1:
                    return GenerateCreate(uniqueKey, options, si);
                case 2:
                    return GenerateDrop(uniqueKey, options, si);
                default:
                    throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", (object)action.Type, (object)action.Model.Type));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateCreate(PgSqlUniqueKeyModel uniqueKey, IOptionGroup options, IServerInformation si) {
            DbObjectModel parent = (DbObjectModel)uniqueKey.Parent.Object;

            // DefinitionText follows ADD verbatim, so it has to carry the whole constraint clause;
            // the two lines are split by CRLF and ADD is indented three spaces.
            return string.Format("ALTER TABLE {0}\r\n   ADD {1}", (object)parent.ModelName.ValidFullName, (object)uniqueKey.DefinitionText);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateDrop(PgSqlUniqueKeyModel uniqueKey, IOptionGroup options, IServerInformation si) {
            DbObjectModel parent = (DbObjectModel)uniqueKey.Parent.Object;

            // Here the key's unqualified ValidName follows DROP CONSTRAINT on a second line
            // indented two spaces.
            return string.Format("ALTER TABLE {0}\r\n  DROP CONSTRAINT {1}", (object)parent.ModelName.ValidFullName, (object)uniqueKey.ModelName.ValidName);
        }
    }
}
