/*
 * Builds the three editor class registrations for the bit array, geometry and text large-object
 * editors. The static constructor runs before any field is first read, which happens when an
 * editor or repository item asks for its EditorClassInfo. Editors and repository items therefore
 * share these instances.
 */
using Devart.Shell;
using DevExpress.XtraEditors.Registrator;
using Devart.Shell.Controls;
using Devart.DbForge.PostgreSql;
using Editors.BitArrayLob;
using Editors.BitArrayRepository;
using Editors.ClobEdit;
using Editors.GeometryLob;
using Editors.GeometryRepository;
using Editors.TextRepository;

namespace Devart.DbForge.PostgreSql
{
    public static class PgSqlLobEditInfo 
    {
        public static readonly EditorClassInfo BitArrayInfo;
        public static readonly EditorClassInfo GeometryInfo;
        public static readonly EditorClassInfo ClobInfo;

        static PgSqlLobEditInfo()
        {
            // This image goes to the painters of both the bit array and geometry entries. Only the
            // geometry entry also receives it as its own image; the bit array entry passes null.
            var image = ServiceManager.Images.GetImage(2209);
            BitArrayInfo = new PgSqlLobEditorClassInfo("PgSqlBitArrayEdit", typeof(PgSqlBitArrayLobEdit), typeof(PgSqlBitArrayRepositoryItem), typeof(ClobEditViewInfo), 
                new ClobEditPainter(image), false, null);

            // The geometry entry has its own name, the one the geometry repository item reports
            // as its EditorTypeName.
            GeometryInfo = new PgSqlLobEditorClassInfo("PgSqlGeometryEdit", typeof(PgSqlGeometryLobEdit), typeof(RepositoryItemGeometryEdit), typeof(ClobEditViewInfo),
                new ClobEditPainter(image), false, image);

            image = ServiceManager.Images.GetImage(2208);
            // "PgSqlClobEdit" is the name that PgSqlTextRepositoryItem returns as its
            // EditorTypeName.
            ClobInfo = new PgSqlLobEditorClassInfo("PgSqlClobEdit", typeof(PgSqlClobEdit), typeof(PgSqlTextRepositoryItem), typeof(ClobEditViewInfo),
                new ClobEditPainter(image), false, image);
        }
    }
}
