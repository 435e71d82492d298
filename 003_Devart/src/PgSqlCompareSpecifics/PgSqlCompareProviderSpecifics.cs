/*
 * Supplies PostgreSQL-specific naming for comparisons. GetServerName gives host and port for
 * database providers and defers to the base otherwise. GetServerPart uses those names to build the
 * parenthesized server suffix of a comparison title, showing one name when source and target match
 * and "source vs target" when they differ.
 */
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
			// Returns 1 whatever the arguments.
			return 1;
		}
		#endregion

		#region GetServerName
		public override string GetServerName(IMetadataProvider metadataProvider)
		{
			if (metadataProvider == null)
				return null;

			DatabaseMetadataProvider pgsqlMetadataProvider = metadataProvider as DatabaseMetadataProvider;

			if (metadataProvider.Type == StorageTypes.Database)
			{
				// Avoid getting hostname from ConnectionInformation, because the one received from the database
				// may be different from the one with which the connection was opened.
				PgSqlConnectionStringBuilder builder = new PgSqlConnectionStringBuilder(pgsqlMetadataProvider.ConnectionSupport.ConnectionString);
				// For example, host db1 with port 5432 gives "db1:5432".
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

			// The title shows the source first, then the target.
			IMetadataProvider sourceProvider = comparison.SourceProvider;
			IMetadataProvider targetProvider = comparison.TargetProvider;
			StringBuilder builder = new StringBuilder(128);
			bool different = false;

			// Names are split on backslashes so that only a differing segment is shown.
			string[] sourceNameParts = GetServerName(sourceProvider).Split('\\');
			string[] targetNameParts = GetServerName(targetProvider).Split('\\');
			string shownSourceName = sourceNameParts[sourceNameParts.Length - 1];
			string shownTargetName = targetNameParts[targetNameParts.Length - 1];

			// when server names are different, show only different part of the name after backslash
			if (sourceNameParts.Length != targetNameParts.Length)
			{
				// With different segment counts, the last segment of each name is shown.
				different = true;
			}
			else
			{
				for (int i = 0; i < sourceNameParts.Length; i++)
				{
					// Every differing index overwrites the shown names, so the last differing
					// segment wins. For example, "a\x" against "a\y" gives " (x vs y)".
					if (!string.Equals(sourceNameParts[i], targetNameParts[i], StringComparison.Ordinal))
					{
						shownSourceName = sourceNameParts[i];
						shownTargetName = targetNameParts[i];
						different = true;
					}
				}
			}

			builder.Append(" (");

			if (different)
				builder.Append(string.Format("{0} vs {1}", shownSourceName, shownTargetName));
			else
				builder.Append(shownSourceName);

			builder.Append(')');
			return builder.ToString();
		}
		#endregion

	}
}
