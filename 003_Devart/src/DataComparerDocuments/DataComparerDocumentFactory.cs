/*
 * Registers a document factory, identified by the same GUID in both attributes, that opens files
 * with the dcomp extension through the shared compare document base.
 */
using System.Runtime.InteropServices;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.Shell;

namespace DataComparerDocuments
{
	[DocumentFactoryFilter(Name = "DcompFileFilter", Resource = typeof(DbStringsRes), Order = 4104, Usage = FilterUsages.Open)]
	[DocumentFactoryExtension(Extension = "dcomp", Order = 256)]
	[DocumentFactory("A77F8CE3-6705-4312-9814-C45CE6CBDBF6", Feature = "DataComparerUI")]
	[Guid("A77F8CE3-6705-4312-9814-C45CE6CBDBF6")]
	internal class DataComparerDocumentFactory : CompareDocumentFactory
	{
		#region Constructors
		/// <summary>
		/// The factory is bound to the PostgreSQL provider id, so documents it creates use that
		/// provider.
		/// </summary>
		public DataComparerDocumentFactory()
			: base(Constants.PgSqlProviderId)
		{
		}
		#endregion
	}
}
