/*
 * Identifies the PostgreSQL language service by name, namespace and the GUID on its class
 * attribute, and acts as the factory for its generator and code source. CreateObject returns a
 * PgSqlGenerator bound to the PgSql provider's container for the "SqlGenerator" key and passes
 * every other key to the base class. CreateSource wraps the service in a PgSqlCodeSource. Routine
 * debugging and reading database objects from text are not supported and throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Runtime.InteropServices;
using Devart.DbForge.LanguageService;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.LanguageService;
using Devart.Shell.Parsing;
using Devart.DbForge;
using SourceHandling;

namespace Devart.DbForge.LanguageService.PostgreSql {
	[Guid("974FE28D-C76D-4E7C-B8C7-7EB1E8FA97DF")]
	public class PgSqlLanguageService : LanguageServiceBase {

		public PgSqlLanguageService(IIocContainer container) :
			base(container) 
		{
		}

		public override Guid Id {
			get {
				// Reads the GUID from the class's Guid attribute, so editing that attribute
				// changes the service's identity.
				return typeof(PgSqlLanguageService).GUID;
			}
		}

		public override string Name {
			get {
				return "PostgreSQL";
			}
		}

		protected override string Namespace
		{
			get { return "Devart.DbForge.LanguageService.PostgreSql"; }
		}

		public override Guid RoutineDebuggerId
		{
			get { throw new NotSupportedException();}
		}
		
		public override void GetDatabaseObjects(System.IO.TextReader reader, DbObjectsInfo info) {
			throw new NotSupportedException();
		}

		private void AddObject(IDictionary<IDbObject, IList<ITextAddress>> objs, IDbObject key, ITextAddress position) {
			IList<ITextAddress> list = null;
			if (!objs.TryGetValue(key, out list)) {
				list = new List<ITextAddress>();
				objs.Add(key, list);
			}
			list.Add(position);
		}

		private string FormatMultiobjectIdentProp(string propName, string objIdent) {
			var sb = new StringBuilder(2 + propName.Length + objIdent.Length);
			sb.Append('<').Append(propName).Append('>');
			sb.Append(ServiceManager.Container.Resolve<ISchemaObjectNameConverter>().Validate(objIdent.Trim('\'', '"').ToUpperInvariant(),
				ValidateOptions.AllowDuplicateQuotes));
			return sb.ToString();
		}
		
		#region IDbLanguageService

		public override object CreateObject(string objectType) {
			// The match is exact and case-sensitive; any other string, null included, goes to the
			// base implementation.
			if (objectType == "SqlGenerator")
				return new PgSqlGenerator(ServiceManager.GetContainer(DbForge.Constants.PgSqlProviderId));
			else
				return base.CreateObject(objectType);
		}

		public override ICodeSource CreateSource() {
			return new PgSqlCodeSource(this);
		}
		#endregion
	}
} 
