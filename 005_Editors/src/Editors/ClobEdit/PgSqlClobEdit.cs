/*
 * Text large-object editor that wraps strings in PgSqlText before storing them. It is bound to the
 * shared ClobInfo registration.
 */
using System;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Drawing;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using System.Windows;
using DevExpress.XtraEditors.Registrator;
using Devart.DbForge.PostgreSql;
using Devart.Data.PostgreSql;

namespace Editors.ClobEdit
{
    class PgSqlClobEdit : Devart.DbForge.ClobEdit
    {
        public override object EditValue
        {
            get
            {
                return base.EditValue;
            }
            set
            {
                // Only strings are wrapped; null, PgSqlText and all other values go to the base
                // unchanged, and the getter returns whatever the base holds.
                string strvalue = value as String;
                if (strvalue != null)
                {
                    base.EditValue = new PgSqlText(strvalue);
                    return;
                }
                base.EditValue = value;
            }
        }

        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlLobEditInfo.ClobInfo; }
        }
    }
}
