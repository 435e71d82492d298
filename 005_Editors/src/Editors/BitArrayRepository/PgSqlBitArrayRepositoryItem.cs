/*
 * Repository item for bit string columns. It shows a value as a string of 0 and 1 characters and
 * ties the column to the bit array large-object editor. Values are not converted back to a
 * provider value; that call throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using DevExpress.Utils;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using Devart.DbForge;
using Devart.DbForge.DataEditor;
using Devart.DbForge.PostgreSql;
using Devart.Shell.Controls;
using Devart.Data.PostgreSql;
using Devart.Data;

namespace Editors.BitArrayRepository
{
    class PgSqlBitArrayRepositoryItem : RepositoryItemLobEdit, IProviderValueConverter
    {
        public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object value)
        {
            // The format argument is ignored, so both overloads produce the same text.
            return GetDisplayText(value);
        } 

        public override string GetDisplayText(object value)
        {
            if (IsNullValue(value))
                return NullText;

            // Strings, such as the content PgSqlLobData stores for a bit array, are shown as they
            // are.
            if (value is string)
                return (string)value;

            // Any other value is cast to BitArray. Bits are written in index order, so {true,
            // false, true} shows as "101".
            var bitArray = (BitArray)value;
            var result = new System.Text.StringBuilder();

            for (int i = 0; i < bitArray.Length; i++)
            {
                result.Append(bitArray[i] ? '1' : '0');
            }
            return result.ToString();
        }

        protected override EditorClassInfo EditorClassInfo
        {
            get { return PgSqlLobEditInfo.BitArrayInfo; }
        }

        #region IProviderValueConverter Members

        public object ConvertToProviderValue(object value)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
