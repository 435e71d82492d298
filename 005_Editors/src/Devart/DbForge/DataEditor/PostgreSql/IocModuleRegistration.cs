/*
 * Registers the PostgreSQL data editor services with the container: the table adapter, the spatial
 * data converter and the extra timestamp format.
 */
using Devart.DbForge;
using Devart.Shell;
using Devart.Shell.Controls;
using DevExpress.XtraEditors.Registrator;
using Devart.Data.PostgreSql;
using Devart.Data;
using DataEditor.Adapters;
using DataEditor.Formats;
using Spatial.Converters;


namespace Devart.DbForge.DataEditor.PostgreSql
{
    [IocRegistration]
    public class IocModuleRegistration : IIocModuleRegistration
    {
        public void Register(IIocContainerBuilder builder)
        {
            builder.Register<PgSqlDataEditorTableAdapter, Devart.DbForge.DataEditor.DataEditorTableAdapter>();
            // The adapter class is registered a second time, so a request for
            // IRepositoryItemFactory also resolves to PgSqlDataEditorTableAdapter.
            builder.Register<PgSqlDataEditorTableAdapter, IRepositoryItemFactory>();
            builder.Register<PgSqlSpatialDataConverter, ISpatialDataConverter>();
            builder.Register<TimestampDataFormats, IAdditionalDataFormats>();
       }
    }
}
