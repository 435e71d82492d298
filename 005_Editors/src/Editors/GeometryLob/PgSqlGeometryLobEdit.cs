/*
 * Large-object editor for geometric values. It is bound to the shared GeometryInfo registration
 * that RepositoryItemGeometryEdit also returns, so the editor and its repository item resolve to
 * one entry.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Registrator;
using Devart.DbForge;
using Devart.DbForge.PostgreSql;
using Devart.Data.PostgreSql;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Common.Utils;


namespace Editors.GeometryLob
{
    class PgSqlGeometryLobEdit : LobEdit
    {
        protected override EditorClassInfo EditorClassInfo
        {
            get
            {
                return PgSqlLobEditInfo.GeometryInfo;
            }
        }
    }
}
