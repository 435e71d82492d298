using Devart.Shell;
using DevExpress.XtraEditors.Registrator;
using Devart.Shell.Controls;
using Devart.Shell.Interfaces;
using Devart.DbForge.PostgreSql;
using Editors.BitArrayLob;
using Editors.BitArrayRepository;
using Editors.ClobEdit;
using Editors.GeometryLob;
using Editors.TextRepository;

namespace Devart.DbForge.PostgreSql
{
    /// <summary>
    /// Shared editor registrations for bit strings, geometry and long text; the repository items
    /// and editors return these instances.
    /// </summary>
    public static class PgSqlLobEditInfo 
    {
        public static readonly EditorClassInfo BitArrayInfo;
        public static readonly EditorClassInfo GeometryInfo;
        public static readonly EditorClassInfo ClobInfo;

        static PgSqlLobEditInfo()
        {
            // The bit-array and geometry entries share one image, but only the geometry entry
            // shows it in its registration.
            var image = ServiceManager.Images.GetImage(2209);
            BitArrayInfo = new PgSqlLobEditorClassInfo("PgSqlBitArrayEdit", typeof(PgSqlBitArrayLobEdit), typeof(PgSqlBitArrayRepositoryItem), typeof(ClobEditViewInfo), 
                new ClobEditPainter(image), false, null);

            // The geometry entry is registered under the name PgSqlClobEdit, the same name the
            // text and geometry repository items report as their EditorTypeName.
            GeometryInfo = new PgSqlLobEditorClassInfo("PgSqlClobEdit", typeof(PgSqlGeometryLobEdit), typeof(PgSqlTextRepositoryItem), typeof(ClobEditViewInfo),
                new ClobEditPainter(image), false, image);

            // Long text uses a different image from the two entries above.
            image = ServiceManager.Images.GetImage(2208);
            ClobInfo = new PgSqlLobEditorClassInfo("MySqlClobEdit", typeof(PgSqlClobEdit), typeof(PgSqlTextRepositoryItem), typeof(ClobEditViewInfo),
                new ClobEditPainter(image), false, image);
        }
    }
}
