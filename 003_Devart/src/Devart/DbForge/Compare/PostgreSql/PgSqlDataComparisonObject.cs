/*
 * Adjusts how a PostgreSQL data comparison names its objects and which object types it can
 * synchronize. Everything else is left to the base comparison object.
 */
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.Shell;

namespace Devart.DbForge.Compare.PostgreSql
{
	public class PgSqlDataComparisonObject : DataComparisonObject
	{
		public PgSqlDataComparisonObject(IIocContainer container)
			: base(container)
		{
		}

		public override string GetObjectFullName(
			GetFullNamePurpose purpose,
			IDbObject dbObject,
			IOptionGroup options,
			IServerInformation serverInfo)
		{
			if (purpose != GetFullNamePurpose.DocumentTitle)
				return base.GetObjectFullName(purpose, dbObject, options, serverInfo);

			// For a document title, a null object yields an empty name instead of reaching the
			// base call.
			if (dbObject == null)
				return string.Empty;
			
			return base.GetObjectFullName(purpose, dbObject, options, serverInfo);
		}


		protected override bool CanSynchronizeObjectOfType(string objectType)
		{
			// Views are accepted in addition to every type the base accepts.
			return base.CanSynchronizeObjectOfType(objectType) || objectType == "View";
		}


	}
}
