/*
 * Shows PostgreSQL character large-object values as read-only text in a grid cell, using NullText
 * for null values and ToString otherwise.
 */
using System;
using DevExpress.XtraEditors.Registrator;
using Devart.DbForge.PostgreSql;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;

namespace App.PgSqlClobEditors
{
    internal class PgSqlClobEditItem : Devart.DbForge.RepositoryItemClobEdit, IProviderValueConverter
    {
        public object ConvertToProviderValue(object value)
        {
            // This item never turns an edited value back into a provider value and always throws
            // instead.
            throw new NotSupportedException();
        }

        public override string GetDisplayText(object value)
        {
            if (MiscUtils.IsNull(value))
                return NullText;

            return value.ToString();
        }

        public override bool Editable => false;

        public override string EditorTypeName => "PgSqlClobEdit";

        protected override EditorClassInfo EditorClassInfo => PgSqlLobEditInfo.GeometryInfo;
    }
}
