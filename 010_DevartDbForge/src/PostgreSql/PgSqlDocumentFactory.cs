/*
 * Decides which .sql and .qry files open as PostgreSQL documents, and with which views.
 * GetDocumentType, IsDocumentViewSupported and InternalCreateDocument each work out the extension
 * the same way, and only when the moniker is a file document. The extension is trimmed of its dot
 * and upper-cased, so "Script.Sql" and "a.SQL" both count as SQL. A moniker that is not a file
 * keeps an empty extension and takes the non-SQL path. InternalCreateDocument builds a
 * PgSqlDocument from the provider's container and loads its content only when an existing file is
 * being opened.
 */
using System.Collections.Generic;
using Devart.DbForge.UI;
using Devart.Shell;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace Devart.DbForge.PostgreSql
{
	[DocumentFactory("4C4E7C38-7317-42E3-9FB0-FC850F2011DC")]
	[DocumentFactoryExtension(Extension = "sql", Order = 0x100)]
	[DocumentFactoryFilter(Name = "SqlFileFilter", Resource = typeof(DbStringsRes), Order = 0x80, Usage = FilterUsages.DocumentOpenAndSave)]
	[Guid("4C4E7C38-7317-42E3-9FB0-FC850F2011DC")]
	[DocumentFactoryExtension(Extension = ".", Order = 0x100)]
	class PgSqlDocumentFactory : DocumentFactory
    {
		public PgSqlDocumentFactory()
			: base(Constants.PgSqlProviderId)
		{ }

		public override System.Type GetDocumentType(string moniker)
		{
			string ext = string.Empty;
			if (Shell.ServiceManager.Documents.IsFileDocument(moniker))
				ext = Path.GetExtension(moniker).TrimStart('.').ToUpperInvariant();

			// Only these two extensions belong to this factory; any other moniker returns null and
			// is left to other factories.
			if (ext == "SQL" || ext == "QRY")
				return typeof(PgSqlDocument);

			return null;
		}

		public override bool IsDocumentViewSupported(string moniker, string view)
		{
			string ext = string.Empty;
			if (Shell.ServiceManager.Documents.IsFileDocument(moniker))
				ext = Path.GetExtension(moniker).TrimStart('.').ToUpperInvariant();

			// SQL and QRY documents accept just these four view names; for other monikers the base
			// class decides.
			if (ext == "SQL" || ext == "QRY")
				return new List<string>(new[] { "Text", "Design", "Code", "Data" }).Contains(view);
			else
				return base.IsDocumentViewSupported(moniker, view);
		}

		protected override IDocument InternalCreateDocument(string moniker, ref string view, bool createNew, Encoding encoding, IHierarchy hierarchy, INode item)
		{
			string ext = "";
			if (Shell.ServiceManager.Documents.IsFileDocument(moniker))
				ext = Path.GetExtension(moniker).TrimStart('.').ToUpperInvariant();

			IDocument document = null;
			try
			{
				if (ext == "SQL" || ext == "QRY")
				{
					// A missing view is chosen by extension: "a.sql" opens in "Code", "a.qry" in
					// "Design".
					if (string.IsNullOrEmpty(view))
						view = ext == "SQL" ? "Code" : "Design";

					document = new PgSqlDocument(Shell.ServiceManager.GetContainer(Constants.PgSqlProviderId), moniker, view, encoding, hierarchy, item);
					// A new document has no file content yet, so Load runs only when opening an
					// existing moniker.
					if (!createNew)
						document.Load(moniker);
				}
				else
					return base.InternalCreateDocument(moniker, ref view, createNew, encoding, hierarchy, item);
			}
			catch
			{
				// If the constructor threw, document is still null and nothing is disposed; if
				// Load threw, the half-built document is disposed before the exception is rethrown
				// unchanged.
				if (document is System.IDisposable)
					(document as System.IDisposable).Dispose();
				throw;
			}
			return document;
		}
	}
}
