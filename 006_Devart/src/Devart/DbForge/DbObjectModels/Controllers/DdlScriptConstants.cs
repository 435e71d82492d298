namespace Devart.DbForge.DbObjectModels.Controllers
{
	/// <summary>
	/// Templates are composite format strings, so arguments fill {0} and {1} as listed in each
	/// summary; names are inserted as given, with no quoting.
	/// </summary>
	public static class DdlScriptConstants
	{
		#region commands

		/// <summary>
		/// {0} - Table name
		/// {1} - Constraint command
		/// </summary>
		public const string AlterTableAdd = "ALTER TABLE {0}\r\n   ADD {1}";

		/// <summary>
		/// {0} - Table name
		/// {1} - Constraint name
		/// </summary>
		public const string DropConstraint = "ALTER TABLE {0}\r\n  DROP CONSTRAINT {1}";

		/// <summary>
		/// {0} - Trigger name, {1} - Table full name
		/// </summary>
		public const string DropTrigger = @"DROP TRIGGER {0} ON {1}";

		/// <summary>
		/// {0} - Table name
		/// {1} - Trigger name
		/// </summary>
		public const string DisableTrigger = "ALTER TABLE {0}\r\n  DISABLE TRIGGER {1}";

		/// <summary>
		/// {0} - Index name
		/// </summary>
		public const string DropIndex = @"DROP INDEX {0}";

		/// <summary>
		/// {0} - Rule name
		/// {1} - Table name
		/// </summary>
		public const string DropRule = @"DROP RULE {0} ON {1}";
		
		/// <summary>
		/// {0} - Table name
		/// {1} - Trigger name
		/// </summary>
		public const string EnableTrigger = "ALTER TABLE {0}\r\n  ENABLE TRIGGER {1}";

		#endregion commands

		#region keywords
        
		/// <summary>
		/// Keyword that can stand in for a trigger name in the enable and disable trigger templates
		/// to act on every trigger of the table.
		/// </summary>
		public const string All = "ALL";

		#endregion
	}
}
