/*
 * Builds PostgreSQL DDL for a trigger model according to the script action type: create, drop,
 * enable or disable. GenerateDdl dispatches on the numeric type. Creation returns the model's
 * stored definition unchanged and dropping names the trigger by its full name. Enabling and
 * disabling issue ALTER TABLE against the parent table found through the trigger's Parent.
 */
using System;

namespace TriggerDdl {
    using System;
    using System.Runtime.CompilerServices;
    using Devart.DbForge;
    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.DbObjectModels.PostgreSql;
    using Devart.Shell;

    internal class TriggerDdlProvider : IDdlProvider {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation si) {
            PgSqlTriggerModel trigger = action.Model as PgSqlTriggerModel;

            // Types 1, 2, 100 and 101 are mapped, and the order of the cases has no effect; every
            // other type throws ArgumentException.
            switch (action.Type) {
                case 2:
                    return GenerateDrop(trigger, options, si);
                case 1:
                    return GenerateCreate(trigger, options, si);
                case 101:
                    return GenerateEnable(trigger, options, si);
                case 100:
                    return GenerateDisable(trigger, options, si);
                default:
                    throw new ArgumentException(string.Format("Action type: {0} is not supported for {1}", (object)action.Type, (object)action.Model.Type));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateCreate(PgSqlTriggerModel trigger, IOptionGroup options, IServerInformation si) {
            // No statement is assembled here: DefinitionText is returned as is, so it has to hold
            // the complete creation statement on its own.
            return trigger.DefinitionText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateDrop(PgSqlTriggerModel trigger, IOptionGroup options, IServerInformation si) {
            return string.Format("DROP TRIGGER {0}", (object)trigger.ModelName.ValidFullName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateEnable(PgSqlTriggerModel trigger, IOptionGroup options, IServerInformation si) {
            DbObjectModel parent = (DbObjectModel)trigger.Parent.Object;

            // For parent public.orders and trigger trg_audit this yields ALTER TABLE
            // public.orders, a CRLF, then ENABLE TRIGGER trg_audit; the disable builder differs
            // only in its keyword.
            return string.Format("ALTER TABLE {0}\r\n  ENABLE TRIGGER {1}", (object)parent.ModelName.ValidFullName, (object)trigger.ModelName.ValidName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateDisable(PgSqlTriggerModel trigger, IOptionGroup options, IServerInformation si) {
            DbObjectModel parent = (DbObjectModel)trigger.Parent.Object;

            return string.Format("ALTER TABLE {0}\r\n  DISABLE TRIGGER {1}", (object)parent.ModelName.ValidFullName, (object)trigger.ModelName.ValidName);
        }
    }
}
