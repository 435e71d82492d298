/*
 * Repository item for text columns, bound to ClobInfo under the name "PgSqlClobEdit". Before
 * values reach the provider, it wraps strings in PgSqlText and first decodes byte arrays to text.
 * Every other value, including null, passes through unchanged.
 */
using System;
using System.Text;
using DevExpress.XtraEditors.Registrator;
using Devart.DbForge;
using Devart.DbForge.PostgreSql;
using Devart.Shell.Controls;
using Devart.Data.PostgreSql;

namespace Editors.TextRepository
{
    class PgSqlTextRepositoryItem : RepositoryItemClobEdit, IProviderValueConverter
    {
        public override string EditorTypeName
        {
            get { return "PgSqlClobEdit"; }
        }

        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlLobEditInfo.ClobInfo; }
        }

        #region IProviderValueConverter Members

        public object ConvertToProviderValue(object value)
        {
            string strvalue = value as String;
            if (strvalue != null)
            {
                return new PgSqlText(strvalue);
            }            
            byte[] binvalue = value as byte[];
            if (binvalue != null)
            {
                // The bytes are decoded with this item's Encoding member.
                return new PgSqlText(Encoding.GetString(binvalue));
            }            
            return value;
        }

        #endregion
    }
}
