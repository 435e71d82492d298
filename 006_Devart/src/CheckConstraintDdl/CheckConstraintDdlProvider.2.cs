/*
 * Turns a PostgreSQL check-constraint model into DDL text for one script action. GenerateDdl
 * routes on the action's numeric type to a create or drop builder. Both builders find the owning
 * table through the constraint's Parent and wrap the statement in ALTER TABLE on that table's full
 * name.
 */
using System;

namespace CheckConstraintDdl {
    using System;
    using System.Runtime.CompilerServices;
    using Devart.DbForge;
    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.DbObjectModels.PostgreSql;
    using Devart.Shell;

    internal class CheckConstraintDdlProvider : IDdlProvider {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation si) {
            PgSqlCheckConstraintModel checkConstraint = action.Model as PgSqlCheckConstraintModel;

            // Only types 1 and 2 are handled; any other type ends in an ArgumentException naming
            // both the action type and the model type.
            switch (action.Type) {
                case 1:
                    return GenerateCreate(checkConstraint, options, si);
                case 2:
                    return GenerateDrop(checkConstraint, options, si);
                default:
                    throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", (object)action.Type, (object)action.Model.Type));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateCreate(PgSqlCheckConstraintModel checkConstraint, IOptionGroup options, IServerInformation si) {
            DbObjectModel parent = (DbObjectModel)checkConstraint.Parent.Object;

            // With table full name public.orders and definition text CONSTRAINT c CHECK (qty > 0),
            // this yields ALTER TABLE public.orders, a CRLF, then three spaces and ADD CONSTRAINT
            // c CHECK (qty > 0).
            return string.Format("ALTER TABLE {0}\r\n   ADD {1}", (object)parent.ModelName.ValidFullName, (object)checkConstraint.DefinitionText);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateDrop(PgSqlCheckConstraintModel checkConstraint, IOptionGroup options, IServerInformation si) {
            DbObjectModel parent = (DbObjectModel)checkConstraint.Parent.Object;

            // The constraint goes by its unqualified ValidName, since DROP CONSTRAINT takes a
            // plain name and the ALTER TABLE clause already fixes the table.
            return string.Format("ALTER TABLE {0}\r\n  DROP CONSTRAINT {1}", (object)parent.ModelName.ValidFullName, (object)checkConstraint.ModelName.ValidName);
        }
    }
}
