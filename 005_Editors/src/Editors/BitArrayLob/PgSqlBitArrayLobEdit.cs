/*
 * Large-object editor for bit string values. It is bound to the shared bit array registration in
 * PgSqlLobEditInfo, the same one PgSqlBitArrayRepositoryItem returns.
 */
using DevExpress.XtraEditors.Registrator;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.DbForge;
using Devart.DbForge.PostgreSql;
using Devart.Data.PostgreSql;

namespace Editors.BitArrayLob
{
    class PgSqlBitArrayLobEdit : LobEdit
    {
        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlLobEditInfo.BitArrayInfo; }
        }
    }
}
