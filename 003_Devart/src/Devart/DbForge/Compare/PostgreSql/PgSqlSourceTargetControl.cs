/*
 * Provides the source and target selector for PostgreSQL comparisons, with the copy buttons
 * hidden. One handler on both sides fills in the database name "postgres" when it becomes empty
 * while a connection is set. OnConnectionPropertyChanged resets the other side's database to the
 * connection's own database when both sides end up on the same connection and the same database
 * name.
 */
using System;
using System.Windows.Forms;
using Devart.DbForge.Controls;
using Devart.DbForge.UI.Interfaces;
using Devart.DbForge.PostgreSql;
using Devart.Shell;
using Devart.DbForge;
namespace Devart.DbForge.Compare.PostgreSql
{
    public class PgSqlSourceTargetControl : SourceTargetControl
    {

        public PgSqlSourceTargetControl(StorageTypes types, Guid providerId, bool allowEditConnections)
            : base(types, providerId, allowEditConnections, false)
        {
            this.btCopySourceToTarget.Visible = false;
            this.btCopyTargetToSource.Visible = false;

            // Both sides share one handler, which tells them apart through sender.
            this.SourceDestination.PropertyChanged += DestinationPropertyChanged;
            this.TargetDestination.PropertyChanged += DestinationPropertyChanged;

        }
        void DestinationPropertyChanged(object sender, PropertyChangedEventArgs<DestinationProperty> e)
        {
            // Only changes to the Database property are handled, and only when the side has a
            // connection.
            if (e.PropertyId != DestinationProperty.Database)
                return;
            // The sender must be a DatabaseDestinationControl, or the cast throws.
            var control = (DatabaseDestinationControl)sender;
            if (control.DestinationPresenter.Connection == null)
                return;
            if(((IDatabaseDestinationPresenter)control.DestinationPresenter).DatabaseName == string.Empty)
            {
                // The handler is detached while the property is set, because SetProperty raises
                // PropertyChanged again and would re-enter this method.
                control.PropertyChanged -= DestinationPropertyChanged;
                control.SetProperty(DestinationProperty.Database, "postgres");
                control.PropertyChanged += DestinationPropertyChanged;
            }
        }

        protected override void OnConnectionPropertyChanged(object sender, NodeEventArgs e)
        {            
            // Selects the side that did not raise the event.
            var otherControl = sender == this.sourceControl ? this.targetControl : this.sourceControl;
            var otherDestination = otherControl.CurrentDestination;
            var changedControl = (DestinationChooseControl) sender;
            var changedDestination = changedControl.CurrentDestination;

            if (otherDestination.Type != StorageTypes.Database || changedDestination.Type != StorageTypes.Database)
                return;

            // Continues only when the node in the event is the same object as the other side's
            // connection.
            if (e.Node != otherDestination.GetProperty(DestinationProperty.Connection))
                return;

            string otherDatabaseName = null, changedDatabaseName = null;

            if (otherDestination.IsPropertySupported(DestinationProperty.Database))
                otherDatabaseName = (string)otherDestination.GetProperty(DestinationProperty.Database);
            if (changedDestination.IsPropertySupported(DestinationProperty.Database))
                changedDatabaseName = (string)changedDestination.GetProperty(DestinationProperty.Database);

            // For example, if both sides name database "sales" on the same connection, the other
            // side is switched to the connection's default database.
            if (!String.IsNullOrEmpty(otherDatabaseName) && !String.IsNullOrEmpty(changedDatabaseName) && otherDatabaseName == changedDatabaseName)
            {
                IDataConnection conn = (IDataConnection)e.Node;
                otherDestination.SetProperty(DestinationProperty.Database, conn.ConnectionSupport.Database);
            }

        }

    }
}
