using System;
using System.Data.Common;
using System.Text;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.Utils;
using Devart.Shell;

namespace PgSqlCompareSpecifics
{
	internal class PgSqlCompareProviderSpecifics : CompareProviderSpecifics
	{
		#region Constructors
		public PgSqlCompareProviderSpecifics(IIocContainer container)
			: base(container)
		{

		}
		#endregion

		#region GetMappingPriority
		public virtual int GetMappingPriority(ISchemaMappingProvider schemaMappingProvider, bool hideAutoMappingLevelGroup)
		{
			return 1;
		}
		#endregion

		#region GetServerName
		public override string GetServerName(IMetadataProvider metadataProvider)
		{
			if (metadataProvider == null)
				return null;

			DatabaseMetadataProvider pgsqlMetadataProvider = metadataProvider as DatabaseMetadataProvider;

			// Host and port come from the connection string. For example, host db1 and port 5432
			// give "db1:5432".
			if (metadataProvider.Type == StorageTypes.Database)
			{
				// Avoid getting hostname from ConnectionInformation, because the one received from the database
				// may be different from the one with which the connection was opened.
				PgSqlConnectionStringBuilder builder = new PgSqlConnectionStringBuilder(pgsqlMetadataProvider.ConnectionSupport.ConnectionString);
				return string.Format("{0}:{1}", builder.Host, builder.Port);
			}
			else
				return base.GetServerName(metadataProvider);
		}
		#endregion

		#region GetServerPart
		protected override string GetServerPart(IStorageComparison comparison)
		{
			if (comparison == null)
				throw new ArgumentNullException("comparison");

			// Source and target are deliberately swapped here, so the title shows the source
			// first.
			IMetadataProvider targetMetadataProvider = comparison.SourceProvider;
			IMetadataProvider sourceMetadataProvider = comparison.TargetProvider;
			StringBuilder builder = new StringBuilder(128);
			bool different = false;

			// GetServerName can return null for a null provider, and Split would then throw.
			string[] targetServerNames = GetServerName(targetMetadataProvider).Split('\\');
			string[] sourceServerNames = GetServerName(sourceMetadataProvider).Split('\\');
			string targetServerName = targetServerNames[targetServerNames.Length - 1];
			string sourceServerName = sourceServerNames[sourceServerNames.Length - 1];

			// when server names are different, show only different part of the name after backslash
			if (targetServerNames.Length != sourceServerNames.Length)
			{
				different = true;
			}
			else
			{
				// When several segments differ, the last differing pair wins. For example, "a\x"
				// compared with "b\x" gives "(a vs b)".
				for (int i = 0; i < targetServerNames.Length; i++)
				{
					if (!string.Equals(targetServerNames[i], sourceServerNames[i], StringComparison.Ordinal))
					{
						targetServerName = targetServerNames[i];
						sourceServerName = sourceServerNames[i];
						different = true;
					}
				}
			}

			builder.Append(" (");

			if (different)
				builder.Append(string.Format("{0} vs {1}", targetServerName, sourceServerName));
			else
				builder.Append(targetServerName);

			builder.Append(')');
			return builder.ToString();
		}
		#endregion

	}
}
