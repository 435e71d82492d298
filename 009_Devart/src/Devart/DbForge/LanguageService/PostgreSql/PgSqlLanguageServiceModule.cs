/*
 * Tags the language service module with the same GUID in its Module and Guid attributes, and binds
 * its base class to the PgSql provider id.
 */
using System;
using System.Runtime.InteropServices;
using Devart.Shell;

namespace Devart.DbForge.LanguageService.PostgreSql {
	[Module("6F222D1D-6BDE-4778-907F-7AD78D58B8CD", false)]
    [Guid("6F222D1D-6BDE-4778-907F-7AD78D58B8CD")]
    public class PgSqlLanguageServiceModule : LanguageServiceModule {

		public PgSqlLanguageServiceModule() : base(DbForge.Constants.PgSqlProviderId){
		}
	}
}
