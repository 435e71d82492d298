/*
 * Publishes one extra data format entry, "Timestamp", tied to the "TimeStampFormat" option of the
 * "DataEditor" option group. Its default comes from the option's default value and is the only
 * format offered, under a localised caption. The selected format is the option's current value.
 */
using System.Collections.Generic;
using Devart.Data.PostgreSql;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.DbForge;
using Devart.DbForge.PostgreSql;

namespace DataEditor.Formats
{
    class TimestampDataFormats : IAdditionalDataFormats
    {
        public IList<DataTypeFormatInfo> GetAdditionalDataFormats()
        {
            List<DataTypeFormatInfo> formats = new List<DataTypeFormatInfo>();
            IOptionGroup options = ServiceManager.Options.GetOptionGroup("DataEditor");
            DataTypeFormatInfo formatInfo = new DataTypeFormatInfo("Timestamp", "TimeStampFormat");
            formatInfo.DefaultFormat = options.GetDefaultValue<string>("TimeStampFormat");
            formatInfo.AvailableFormats.AddRange(new FormatInfo[]{
                new FormatInfo(formatInfo.DefaultFormat, PgSqlDataEditorSR.DefaultTimestampFormat)});
            formatInfo.SelectedFormat = options.GetValue<string>("TimeStampFormat");
            formats.Add(formatInfo);
            return formats;
        }
    }
}
