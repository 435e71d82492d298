/*
 * Gives the bit array and geometry editor registrations a PostgreSQL-aware large-object model.
 * PgSqlLobEditorClassInfo chooses the model from the editor type. PgSqlLobData then turns each
 * incoming value into stored content and records its format. Bit arrays become strings, geometric
 * values are stored as they are, and everything else is marked as text.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Devart.Common;
using Devart.DbForge;
using Devart.DbForge.Utils;
using Devart.Shell.Common.Utils;
using Devart.Shell;
using Devart.Shell.Controls;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using Devart.Data.PostgreSql;
using Data.Lob.Formats;
using Editors.BitArrayLob;
using Editors.GeometryLob;

namespace Devart.DbForge.PostgreSql
{
    public class PgSqlLobEditorClassInfo : LobEditorClassInfo 
    {
        public PgSqlLobEditorClassInfo(string name, Type editorType, Type repositoryType, 
            Type viewInfoType, BaseEditPainter painter, bool designTimeVisible, Image image)
            : base(name, editorType, repositoryType, viewInfoType, painter, designTimeVisible, image)
        {
            // Bit array editors get a binary model and geometry editors a non-binary one. Any
            // other editor type, such as the text editor, gets no model from this constructor.
            if (editorType == typeof(PgSqlBitArrayLobEdit))
            {
                LobData = new PgSqlLobData(true);
                return;
            } 
            if (EditorType == typeof(PgSqlGeometryLobEdit))
            {
                LobData = new PgSqlLobData(false);
            }
        }
    }
}

namespace Data.Lob.Formats
{
    class PgSqlLobData : Devart.DbForge.Lob
    {
        public PgSqlLobData(bool isBinary) : base(isBinary)
        {
        }

        public override Guid Provider
        {
            get { return Devart.DbForge.Constants.PgSqlProviderId; }
        }

        protected override void SetValue(object value)
        {
            if (value is BitArray)
            {
                // The stored content becomes a string, and PgSqlBitArrayRepositoryItem shows
                // strings unchanged.
                base.SetValue(ToStringConverter.ConvertBitArrayToString((BitArray)value));
                DetectedFormat = LobFormat.BitArray;
                return;
            }

            base.SetValue(value);

            // The format is chosen after the base stores the value; null and DBNull fall through
            // to Text.
            if (IsGeometryValue(value))
            {
                DetectedFormat = LobFormat.Geometry;
                return;
            }

            DetectedFormat = LobFormat.Text;
        }

        public override object GetFormattedValue(LobFormat format)
        {
            if (format == LobFormat.Geometry)
            {
                // Geometry content is returned unformatted, while every other format goes through
                // the base.
                return Content;
            }
            return base.GetFormattedValue(format);
        }

        private bool IsGeometryValue(object value)
        {
            if (value == null || Convert.IsDBNull(value))
            {
                return false;
            }

            // Same seven types as IsGeometryColumn in the table adapter.
            return value is PgSqlPoint || value is PgSqlLine || value is PgSqlLSeg
                || value is PgSqlPath || value is PgSqlBox || value is PgSqlPolygon || value is PgSqlCircle;
        }
    }
}
