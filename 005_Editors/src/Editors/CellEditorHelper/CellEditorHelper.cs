/*
 * Edits PostgreSQL timestamp cells in a grid. The repository item turns edited values into
 * PgSqlTimeStamp for the provider and formats stored values for display. The editor control
 * unwraps a PgSqlTimeStamp edit value into its DateTime before passing it, with its formatted
 * text, to the mask box. The item and the control point at each other through the shared
 * PgSqlDateTimeEditorInfo registration.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using Devart.Data.PostgreSql;
using Devart.DbForge.Utils;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using DevExpress.Data.Mask;
using DevExpress.Utils;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.ViewInfo;

namespace Editors.CellEditorHelper
{
    internal class RepositoryItemDateTimeEdit : Devart.Shell.Controls.RepositoryItemDateTimeEdit, IProviderValueConverter
    {
        /// <summary>
        /// Pairs the editor control type with this item type, the date view info and a button
        /// painter, and is returned by both the item and the control.
        /// </summary>
        public static readonly EditorClassInfo PgSqlDateTimeEditorInfo = new EditorClassInfo("PgSqlDateTime", typeof(App.PgSqlDateTimeControls.PgSqlDateTimeEdit), typeof(RepositoryItemDateTimeEdit), typeof(DateEditViewInfo), new ButtonEditPainter(), false, (Image)null);

        public RepositoryItemDateTimeEdit()
        {
            FormatOptionGroupName = "DataEditor";
        }

        protected override EditorClassInfo EditorClassInfo => PgSqlDateTimeEditorInfo;

        /// <summary>
        /// Null-like values are returned as they are. A DateTime is wrapped directly, and other
        /// types are passed to a registered converter.
        /// </summary>
        public override object ConvertToProviderValue(object value)
        {
            if (MiscUtils.IsNull(value))
                return value;

            if (value is DateTime)
            {
                PgSqlTimeStamp pgSqlTimeStamp = new PgSqlTimeStamp((DateTime)value);
                return pgSqlTimeStamp;
            }
            else
            {
                // The converter is looked up from the value's runtime type. When none exists, the
                // original value falls through unchanged.
                TypeConverter converter = TypeConvertersTable.GetConverterToProviderType(typeof(PgSqlTimeStamp), value.GetType());
                if (converter != null)
                    return converter.ConvertFrom(value);
            }

            return value;
        }

        public override string GetDisplayText(object value)
        {
            return GetDisplayText(value, DisplayFormat.FormatString, NullText, true);
        }

        /// <summary>
        /// Both display overloads ignore any FormatInfo passed in and use the item's DisplayFormat
        /// string and NullText.
        /// </summary>
        public override string GetDisplayText(FormatInfo format, object value)
        {
            return GetDisplayText(value, DisplayFormat.FormatString, NullText, true);
        }

        private string GetDisplayText(object value, string format, string nullText, bool defaultWhenNull)
        {
            if (MiscUtils.IsNull(value))
                return nullText;

            if (value is PgSqlTimeStamp)
            {
                PgSqlTimeStamp pgSqlTimeStamp = (PgSqlTimeStamp)value;
                // The wrapped DateTime is formatted with the format string alone, so the current
                // culture applies.
                return pgSqlTimeStamp.Value.ToString(format);
            }

            // Other formattable values use the current culture. Values that are neither give an
            // empty string rather than their ToString.
            if (value is IFormattable)
                return ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);

            return string.Empty;
        }
    }
}

namespace App.PgSqlDateTimeControls
{
    internal class PgSqlDateTimeEdit : Devart.Shell.Controls.DateTimeEdit
    {
        protected override EditorClassInfo EditorClassInfo => PZsFgYxFdpvLEFtaJd.RepositoryItemDateTimeEdit.PgSqlDateTimeEditorInfo;

        protected override MaskManager CreateMaskManager(MaskProperties maskSettings)
        {
            return new CustomMaskManager(maskSettings.EditMask, false, CultureInfo.CurrentCulture, true);
        }

        protected override void UpdateMaskBoxDisplayText()
        {
            // Only PgSqlTimeStamp edit values need the unwrapping below, and any other value keeps
            // the base behaviour.
            if (!(EditValue is PgSqlTimeStamp))
            {
                base.UpdateMaskBoxDisplayText();
                return;
            }

            PgSqlTimeStamp pgSqlTimeStamp = (PgSqlTimeStamp)EditValue;

            if (MaskBox != null)
            {
                object editValue = pgSqlTimeStamp.Value;
                bool convertEmptyStringToNull = false;
                // The text is built before the null check, so a null-like value displays as
                // NullText while null goes to the mask box.
                string displayText = Properties.GetDisplayText(editValue);
                
                if (MiscUtils.IsNull(editValue))
                    editValue = null;

                MaskBox.SetEditValue(editValue, displayText, convertEmptyStringToNull);
            }
        }
    }
}
