/*
 * Builds the extra data type formats for the PostgreSQL data editor: a single Timestamp entry
 * whose default and selected formats come from the "TimeStampFormat" option in the "DataEditor"
 * option group.
 */
using System.Collections.Generic;

using Devart.DbForge;
using Devart.DbForge.PostgreSql;

using Devart.Shell;

namespace DataFormats
{
	internal class PgSqlAdditionalDataFormats : IAdditionalDataFormats
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public IList<DataTypeFormatInfo> GetAdditionalDataFormats()
		{
			List<DataTypeFormatInfo> list = new List<DataTypeFormatInfo>();
			IOptionGroup optionGroup = ServiceManager.Options.GetOptionGroup("DataEditor");
			DataTypeFormatInfo dataTypeFormatInfo = new DataTypeFormatInfo("Timestamp", "TimeStampFormat");
			dataTypeFormatInfo.DefaultFormat = optionGroup.GetDefaultValue<string>("TimeStampFormat");
			// The default format is the only choice offered, labelled with a localized resource
			// string.
			dataTypeFormatInfo.AvailableFormats.AddRange(new FormatInfo[]
			{
				new FormatInfo(dataTypeFormatInfo.DefaultFormat, PgSqlDataEditorSR.DefaultTimestampFormat)
			});
			// The selected format is the stored option value, which may differ from the default.
			dataTypeFormatInfo.SelectedFormat = optionGroup.GetValue<string>("TimeStampFormat");
			list.Add(dataTypeFormatInfo);
			return list;
		}
	}
}
