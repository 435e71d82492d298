/*
 * Defines the PostgreSQL operator tables for statement expressions. Each operator text maps to a
 * named constant, and each constant has a priority level; '::' counts as member access like '.'.
 * AllocateOperatorsByType fills these tables, adds NotGreater and NotLesser to the comparison list
 * and lets the base class sort operators by type. It then places Exists, NotExists, NotGreater and
 * NotLesser in the clause list after related entries.
 */
using System;

namespace Devart.DbForge.LanguageService.PostgreSql
{
	public class PgSqlOperators : StatementExpressions.Operators
	{
		public PgSqlOperators()
			: base() {
		}

		/// <summary>
		/// Extends the base test so that "::" also counts as member access, matching its
		/// MemberAccess mapping in FillOperators.
		/// </summary>
		public override bool IsMemberAccess(string operators)
		{
			return base.IsMemberAccess(operators) || (operators == "::");
		}

		/// <summary>
		/// FillOperators must run first so the tables exist, and the two comparison names must be
		/// in place before the base call sorts operators. The insertions come after the base call
		/// because they anchor on entries already in clauseOperators. The chained calls leave
		/// NotBetween, Exists and NotExists in that order.
		/// </summary>
		protected override void AllocateOperatorsByType()
		{
			FillOperators();
			comparisonOperators.Add("NotGreater");
			comparisonOperators.Add("NotLesser");
			base.AllocateOperatorsByType();
			InsertClauseOperatorAfter("NotBetween", "Exists");
			InsertClauseOperatorAfter("Exists", "NotExists");
			InsertClauseOperatorAfter("Greater", "NotGreater");
			InsertClauseOperatorAfter("Lesser", "NotLesser");
		}

		/// <summary>
		/// Fills operatorConstants (text to name) and operatorPriority (name to level). The level
		/// rises by one per group: None 0, Or 1, And 2, Not/Exists/NotExists 3, comparisons 4,
		/// Between through IsNotNull 5, compound assignments 6, Plus/Minus and the bitwise binaries
		/// 7, Multiply/Division/Mod 8, BitwiseInversion 9, Collate 10, MemberAccess 11.
		/// </summary>
		private void FillOperators()
		{
			int priority = 0;

			// Logical Operators
			operatorConstants.Add(" ", "None");
			operatorPriority.Add("None", priority);
			operatorConstants.Add("or", "Or");
			operatorPriority.Add("Or", ++priority);
			operatorConstants.Add("and", "And");
			operatorPriority.Add("And", ++priority);
			operatorConstants.Add("not", "Not");
			
			operatorConstants.Add("exists", "Exists");
			operatorConstants.Add("not exists", "NotExists");
			// Not gets its level only here, after "exists" and "not exists" are mapped, and Exists
			// and NotExists share that level 3.
			operatorPriority.Add("Not", ++priority);
			operatorPriority.Add("Exists", priority);
			operatorPriority.Add("NotExists", priority);

			// Comparison Operators
			operatorConstants.Add("=", "Equality");
			operatorConstants.Add(">=", "GreaterOrEqual");
			operatorConstants.Add(">", "Greater");
			operatorConstants.Add("!>", "NotGreater");
			operatorConstants.Add("<=", "LesserOrEqual");
			operatorConstants.Add("<", "Lesser");
			operatorConstants.Add("!<", "NotLesser");
			operatorConstants.Add("<>", "NotEquality");
			// Both <> and != map to NotEquality, so that name gets one priority entry below.
			operatorConstants.Add("!=", "NotEquality");
			operatorPriority.Add("Equality", ++priority);
			operatorPriority.Add("GreaterOrEqual", priority);
			operatorPriority.Add("Greater", priority);
			operatorPriority.Add("NotGreater", priority);
			operatorPriority.Add("LesserOrEqual", priority);
			operatorPriority.Add("Lesser", priority);
			operatorPriority.Add("NotLesser", priority);
			operatorPriority.Add("NotEquality", priority);

			operatorConstants.Add("between", "Between");
			operatorConstants.Add("not between", "NotBetween");
			operatorConstants.Add("like", "Like");
			operatorConstants.Add("not like", "NotLike");
			operatorConstants.Add("escape", "Escape");
			operatorConstants.Add("in", "In");
			operatorConstants.Add("not in", "NotIn");
			operatorConstants.Add("is", "Is");
			// The text "is not" maps to the name "Is Not", which has a space, and its priority key
			// below must match that spelling exactly.
			operatorConstants.Add("is not", "Is Not");
			operatorConstants.Add("is null", "IsNull");
			operatorConstants.Add("is not null", "IsNotNull");
			operatorPriority.Add("Between", ++priority);
			operatorPriority.Add("NotBetween", priority);
			operatorPriority.Add("Like", priority);
			operatorPriority.Add("NotLike", priority);
			operatorPriority.Add("Escape", priority);
			operatorPriority.Add("In", priority);
			operatorPriority.Add("NotIn", priority);
			operatorPriority.Add("Is", priority);
			operatorPriority.Add("Is Not", priority);
			operatorPriority.Add("IsNull", priority);
			operatorPriority.Add("IsNotNull", priority);			

			// Assignment Operators
			operatorConstants.Add("+=", "PlusAndAssign");
			operatorConstants.Add("-=", "MinusAndAssign");
			operatorConstants.Add("^=", "BitwiseXorAndAssign");
			operatorConstants.Add("&=", "BitwiseAndAndAssign");
			operatorConstants.Add("|=", "BitwiseOrAndAssign");
			operatorConstants.Add("*=", "MultiplyAndAssign");
			operatorConstants.Add("/=", "DivisionAndAssign");
			operatorConstants.Add("%=", "ModAndAssign");
			operatorPriority.Add("PlusAndAssign", ++priority);
			operatorPriority.Add("MinusAndAssign", priority);
			operatorPriority.Add("BitwiseXorAndAssign", priority);
			operatorPriority.Add("BitwiseAndAndAssign", priority);
			operatorPriority.Add("BitwiseOrAndAssign", priority);
			operatorPriority.Add("MultiplyAndAssign", priority);
			operatorPriority.Add("DivisionAndAssign", priority);
			operatorPriority.Add("ModAndAssign", priority);
			
			// Binary Operators
			operatorConstants.Add("+", "Plus");
			operatorConstants.Add("-", "Minus");
			operatorConstants.Add("^", "BitwiseXor");
			operatorConstants.Add("&", "BitwiseAnd");
			operatorConstants.Add("|", "BitwiseOr");
			operatorPriority.Add("Plus", ++priority);
			operatorPriority.Add("Minus", priority);
			operatorPriority.Add("BitwiseXor", priority);
			operatorPriority.Add("BitwiseAnd", priority);
			operatorPriority.Add("BitwiseOr", priority);

			// Module Operators			
			operatorConstants.Add("*", "Multiply");
			operatorConstants.Add("/", "Division");
			operatorConstants.Add("%", "Mod");
			operatorPriority.Add("Multiply", ++priority);
			operatorPriority.Add("Division", priority);
			operatorPriority.Add("Mod", priority);

			// Unary operators
			operatorConstants.Add("~", "BitwiseInversion");
			operatorPriority.Add("BitwiseInversion", ++priority);

			operatorConstants.Add("collate", "Collate");
			operatorPriority.Add("Collate", ++priority);

			operatorConstants.Add(".", "MemberAccess");
			// '.' and '::' share the single MemberAccess name and its top level of 11.
			operatorConstants.Add("::", "MemberAccess");
			operatorPriority.Add("MemberAccess", ++priority);
		}

		/// <summary>
		/// Inserts added right after existing in clauseOperators. When existing is missing, IndexOf
		/// gives -1 and added goes to the front instead. Example: with NotBetween at index 4,
		/// Exists lands at 5 and then NotExists at 6.
		/// </summary>
		private void InsertClauseOperatorAfter(string existing, string added)
		{
			int index = clauseOperators.IndexOf(existing);
			clauseOperators.Insert(index >= 0 ? index + 1 : 0, added);
		}
	}
}
