/*
 * Builds script actions for a model by looking up an IActionProvider registered for the model's
 * DbObjectType and delegating the call to it. When the type has no entry, each method builds a
 * plain ModelScriptAction itself: GenerateAction gets one with the requested type, and the create
 * and drop methods get a one-element list holding a Create or a Drop action.
 */
using System;
using System.Collections;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.Shell;
using System.Collections.Generic;

namespace Devart.DbForge.DbObjectModels.Controllers
{
	public class PgSqlActionComposer : IActionProvider
	{
		#region constructors, static constructors

		public PgSqlActionComposer()
		{
			// Created empty; GetActionProvider only reads from it.
			_actionProviders = new Hashtable();
		}

		#endregion

		#region IActionProvider Members

		public IScriptAction GenerateAction(int actionType, IDbObjectModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			IActionProvider provider = GetActionProvider(model.Type);
			// With no provider, the requested action type and the model are wrapped unchanged.
			if (provider == null)
				return new ModelScriptAction(actionType, model);
			return provider.GenerateAction(actionType, model, options, serverInfo);
		}

		public IList<IScriptAction> GenerateCreateActions(IDbObjectModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			IList<IScriptAction> result = new List<IScriptAction>();
			IActionProvider provider = GetActionProvider(model.Type);
			// The local list is returned only in the fallback case; when a provider exists, its
			// own list is returned in its place.
			if (provider == null)
				result.Add(new ModelScriptAction(ActionType.Create, model));
			else
				return provider.GenerateCreateActions(model, options, serverInfo);
			return result;
		}

		public IList<IScriptAction> GenerateDropActions(IDbObjectModel model, IOptionGroup options, IServerInformation serverInfo)
		{
			IList<IScriptAction> result = new List<IScriptAction>();
			IActionProvider provider = GetActionProvider(model.Type);
			if (provider == null)
				result.Add(new ModelScriptAction(ActionType.Drop, model));
			else
				return provider.GenerateDropActions(model, options, serverInfo);
			return result;
		}

		#endregion

		#region Methods

		/// <summary>
		/// A type with no entry yields null, which all three public methods take as the signal to
		/// fall back to ModelScriptAction.
		/// </summary>
		IActionProvider GetActionProvider(DbObjectType type)
		{
			if (_actionProviders.ContainsKey(type))
				return (IActionProvider)_actionProviders[type];
			return null;
		}

		#endregion

		#region Private Members

		/// <summary>
		/// An untyped map from DbObjectType to IActionProvider, so the lookup has to cast.
		/// </summary>
		Hashtable _actionProviders;

		#endregion
	}
}
