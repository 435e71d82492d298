/*
 * Date and time editor for PostgreSQL timestamps, bound to the registration that
 * PgSqlDateTimeRepositoryItem owns. It builds its mask with the current culture. When the edit
 * value is a PgSqlTimeStamp, the mask box shows the wrapped value rather than the wrapper.
 */
using System.Globalization;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Mask;
using DevExpress.Data.Mask;
using Devart.Data.PostgreSql;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using Editors.DateTimeRepository;

namespace Editors.DateTimeEdit
{
    class PgSqlDateTimeEdit : Devart.Shell.Controls.DateTimeEdit
    {
        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlDateTimeRepositoryItem.PgSqlEditInfo; }
        }

        protected override MaskManager CreateMaskManager(MaskProperties mask)
        {
            // The mask follows CultureInfo.CurrentCulture, not the invariant culture.
            return new CustomMaskManager(mask.EditMask, false, CultureInfo.CurrentCulture, true);
        }
       
        protected override void UpdateMaskBoxDisplayText()
        {
            // Values that are not PgSqlTimeStamp keep the base behaviour.
            if (!(EditValue is PgSqlTimeStamp))
            {
                base.UpdateMaskBoxDisplayText();
            }
            else
            {
                PgSqlTimeStamp timestamp = (PgSqlTimeStamp)EditValue;
                if (MaskBox != null)
                {
                    // The mask box gets the inner value together with the text the repository item
                    // formats for it. A null inner value is passed as null, and null input is not
                    // allowed.
                    object editValue = timestamp.Value;
                    bool allowNullInput = false;
                    string displayText = Properties.GetDisplayText(editValue);
                    if (MiscUtils.IsNull(editValue)) editValue = null;
                    MaskBox.SetEditValue(editValue, displayText, allowNullInput);
                }
            }
        }  
    }
}
