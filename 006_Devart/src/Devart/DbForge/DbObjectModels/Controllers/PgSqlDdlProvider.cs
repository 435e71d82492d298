/*
 * Routes DDL generation by object type. The constructor registers one IDdlProvider for each of
 * seven types (check constraint, foreign key, unique key, index, trigger, table, rule), and
 * GenerateDdl delegates to the provider for the action's model type. An unregistered type raises
 * ArgumentException here, and each provider then checks the action type itself.
 */
using System;
using System.Collections;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.Shell;
using CheckConstraintDdl;
using ForeignKeyDdl;
using UniqueKeyDdl;
using IndexDdl;
using TriggerDdl;
using TableDdl;
using RuleDdl;

namespace Devart.DbForge.DbObjectModels.Controllers
{
	public class PgSqlDdlProvider : IDdlProvider
	{
		#region constructors, static constructors

		public PgSqlDdlProvider()
		{
			// Hashtable.Add throws on a duplicate key, so each DbObjectType can be registered only
			// once.
			_generators = new Hashtable();
			_generators.Add(DbObjectType.CheckConstraint, new CheckConstraintDdlProvider());
			_generators.Add(DbObjectType.ForeignKey, new ForeignKeyDdlProvider());
			_generators.Add(DbObjectType.UniqueKey, new UniqueKeyDdlProvider());
			_generators.Add(DbObjectType.Index, new IndexDdlProvider());
			_generators.Add(DbObjectType.Trigger, new TriggerDdlProvider());
			_generators.Add(DbObjectType.Table, new TableDdlProvider());
			_generators.Add(DbObjectType.Rule, new RuleDdlProvider());
		}

		#endregion

		#region IDdlProvider Members

		public string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo)
		{
			IDdlProvider generator = GetDdlGenerator(action.Model.Type);
			if (generator == null)
				throw new ArgumentException(string.Format("Ddl generator does not exist for {0}", action.Model.Type));
			return generator.GenerateDdl(action, options, serverInfo);
		}

		#endregion

		#region Methods

		IDdlProvider GetDdlGenerator(DbObjectType type)
		{
			// Returns null for a missing type, which GenerateDdl turns into an ArgumentException.
			if (_generators.ContainsKey(type))
				return (IDdlProvider)_generators[type];
			return null;
		}

		#endregion

		#region Private Members

		Hashtable _generators;

		#endregion
	}
}
