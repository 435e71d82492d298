/*
 * Repository item for PostgreSQL date and time columns. It owns the static registration that
 * PgSqlDateTimeEdit also returns and reads its display format from the "DataEditor" option group.
 * It converts edited values to PgSqlTimeStamp before they reach the provider and formats displayed
 * values with its own DisplayFormat string.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;
using DevExpress.Data.Mask;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;
using Devart.DbForge.DataEditor;
using Devart.DbForge.Utils;
using Devart.Data.PostgreSql;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using Editors.DateTimeEdit;


namespace Editors.DateTimeRepository
{
    class PgSqlDateTimeRepositoryItem : RepositoryItemDateTimeEdit, IProviderValueConverter
    {
        public PgSqlDateTimeRepositoryItem()
        {
            // This group pairs with the FormatOptionName the table adapter sets on each editor,
            // "DateEditFormat" or "TimeStampFormat".
            FormatOptionGroupName = "DataEditor";
        }

        public static readonly EditorClassInfo PgSqlEditInfo = new EditorClassInfo("PgSqlDateTime",
            typeof(PgSqlDateTimeEdit), typeof(PgSqlDateTimeRepositoryItem), typeof(DateEditViewInfo), new ButtonEditPainter(), false, null);
        
        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlEditInfo; }
        }

        /// <summary>
        /// Null is returned as it is, and a DateTime is wrapped directly. Other types use a
        /// converter to PgSqlTimeStamp when one is found and are otherwise returned unchanged.
        /// </summary>
        public override object ConvertToProviderValue(object value)
        {
            if (MiscUtils.IsNull(value))
            {
                return value;
            }
            if (value is DateTime)
            {
                return new PgSqlTimeStamp((DateTime)value);
            }
            TypeConverter converter = TypeConvertersTable.GetConverterToProviderType(typeof(PgSqlTimeStamp), value.GetType());
            if (converter != null)
            {
                return converter.ConvertFrom(value);
            }
            return value;
        }

        public override string GetDisplayText(object value)
        {
            return GetDisplayText(value, DisplayFormat.FormatString, NullText, true);
        }

        /// <summary>
        /// Like the overload above, this ignores the given format and uses
        /// DisplayFormat.FormatString.
        /// </summary>
        public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object value)
        {
            return GetDisplayText(value, DisplayFormat.FormatString, NullText, true);
        }

        private string GetDisplayText(object value, string format, string nullValue, bool allowNullable)
        {
            if (MiscUtils.IsNull(value))
            {
                return nullValue;
            }

            // A PgSqlTimeStamp is formatted through its DateTime value. Other formattable values
            // use the current culture, and anything else shows as empty text.
            if (value is PgSqlTimeStamp)
            {
                return ((PgSqlTimeStamp)value).Value.ToString(format);
            }

            IFormattable formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            }

            return string.Empty;
        }
    }
}
