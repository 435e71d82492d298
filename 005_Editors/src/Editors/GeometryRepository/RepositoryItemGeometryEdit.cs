/*
 * Read-only repository item for geometric columns. It shows a value through its ToString and names
 * itself "PgSqlGeometryEdit" to match the GeometryInfo registration. It does not convert values
 * back; ConvertToProviderValue throws NotSupportedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DevExpress.Utils;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using Devart.DbForge;
using Devart.DbForge.DataEditor;
using Devart.DbForge.PostgreSql;
using Devart.Shell.Controls;
using Devart.Shell.Common.Utils;
using Devart.Shell.Common;
using Devart.Data;
using Devart.Data.PostgreSql;

namespace Editors.GeometryRepository
{
    class RepositoryItemGeometryEdit : RepositoryItemClobEdit, IProviderValueConverter
    {
        public override string GetDisplayText(object value)
        {
            if (MiscUtils.IsNull(value))
                return NullText;

            // Null values show NullText; any other value relies on its own type's ToString.
            return value.ToString();
        }

        #region IProviderValueConverter Members

        public object ConvertToProviderValue(object value)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        public override bool Editable
        {
            // Always false, so this item's cells are not editable.
            get { return false; }
        }

        public override string EditorTypeName
        {
            get { return "PgSqlGeometryEdit"; }
        }

        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlLobEditInfo.GeometryInfo; }
        }
    }
}
