using System;

namespace Devart.DbForge.LanguageService.PostgreSql
{
	public class PgSqlOperators : StatementExpressions.Operators
	{
		public PgSqlOperators()
			: base() {
		}

		public override bool IsMemberAccess(string operators)
		{
			// "::" counts as member access as well as the base operators.
			return base.IsMemberAccess(operators) || (operators == "::");
		}

		/// <summary>
		/// Operators must be filled and the extra comparisons added before the base sorts them by
		/// type; the clause insertions need that base list to exist.
		/// </summary>
		protected override void AllocateOperatorsByType()
		{
			FillOperators();
			comparisonOperators.Add("NotGreater");
			comparisonOperators.Add("NotLesser");
			base.AllocateOperatorsByType();
			// Each insertion goes after its anchor, or at the front when the anchor is absent.
			InsertClauseOperatorAfter("NotBetween", "Exists");
			InsertClauseOperatorAfter("Exists", "NotExists");
			InsertClauseOperatorAfter("Greater", "NotGreater");
			InsertClauseOperatorAfter("Lesser", "NotLesser");
		}

		private void FillOperators()
		{
			// Each ++opk starts a higher priority level and operators in a group share it: None 0,
			// Or 1, And 2, Not/Exists 3, comparisons 4, between-like-in-is 5, assignments 6,
			// additive and bitwise 7, multiplicative 8, ~ 9, collate 10, member access 11.
			int opk = 0;

			// Logical Operators
			operatorConstants.Add(" ", "None");
			operatorPriority.Add("None", opk);
			operatorConstants.Add("or", "Or");
			operatorPriority.Add("Or", ++opk);
			operatorConstants.Add("and", "And");
			operatorPriority.Add("And", ++opk);
			operatorConstants.Add("not", "Not");
			
			operatorConstants.Add("exists", "Exists");
			operatorConstants.Add("not exists", "NotExists");
			operatorPriority.Add("Not", ++opk);
			operatorPriority.Add("Exists", opk);
			operatorPriority.Add("NotExists", opk);

			// Comparison Operators
			operatorConstants.Add("=", "Equality");
			operatorConstants.Add(">=", "GreaterOrEqual");
			operatorConstants.Add(">", "Greater");
			operatorConstants.Add("!>", "NotGreater");
			operatorConstants.Add("<=", "LesserOrEqual");
			operatorConstants.Add("<", "Lesser");
			operatorConstants.Add("!<", "NotLesser");
			operatorConstants.Add("<>", "NotEquality");
			operatorConstants.Add("!=", "NotEquality");
			operatorPriority.Add("Equality", ++opk);
			operatorPriority.Add("GreaterOrEqual", opk);
			operatorPriority.Add("Greater", opk);
			operatorPriority.Add("NotGreater", opk);
			operatorPriority.Add("LesserOrEqual", opk);
			operatorPriority.Add("Lesser", opk);
			operatorPriority.Add("NotLesser", opk);
			operatorPriority.Add("NotEquality", opk);

			operatorConstants.Add("between", "Between");
			operatorConstants.Add("not between", "NotBetween");
			operatorConstants.Add("like", "Like");
			operatorConstants.Add("not like", "NotLike");
			operatorConstants.Add("escape", "Escape");
			operatorConstants.Add("in", "In");
			operatorConstants.Add("not in", "NotIn");
			operatorConstants.Add("is", "Is");
			// The constant "Is Not" contains a space, and its priority key must match it exactly.
			operatorConstants.Add("is not", "Is Not");
			operatorConstants.Add("is null", "IsNull");
			operatorConstants.Add("is not null", "IsNotNull");
			operatorPriority.Add("Between", ++opk);
			operatorPriority.Add("NotBetween", opk);
			operatorPriority.Add("Like", opk);
			operatorPriority.Add("NotLike", opk);
			operatorPriority.Add("Escape", opk);
			operatorPriority.Add("In", opk);
			operatorPriority.Add("NotIn", opk);
			operatorPriority.Add("Is", opk);
			operatorPriority.Add("Is Not", opk);
			operatorPriority.Add("IsNull", opk);
			operatorPriority.Add("IsNotNull", opk);			

			// Assignment Operators
			operatorConstants.Add("+=", "PlusAndAssign");
			operatorConstants.Add("-=", "MinusAndAssign");
			operatorConstants.Add("^=", "BitwiseXorAndAssign");
			operatorConstants.Add("&=", "BitwiseAndAndAssign");
			operatorConstants.Add("|=", "BitwiseOrAndAssign");
			operatorConstants.Add("*=", "MultiplyAndAssign");
			operatorConstants.Add("/=", "DivisionAndAssign");
			operatorConstants.Add("%=", "ModAndAssign");
			operatorPriority.Add("PlusAndAssign", ++opk);
			operatorPriority.Add("MinusAndAssign", opk);
			operatorPriority.Add("BitwiseXorAndAssign", opk);
			operatorPriority.Add("BitwiseAndAndAssign", opk);
			operatorPriority.Add("BitwiseOrAndAssign", opk);
			operatorPriority.Add("MultiplyAndAssign", opk);
			operatorPriority.Add("DivisionAndAssign", opk);
			operatorPriority.Add("ModAndAssign", opk);
			
			// Binary Operators
			operatorConstants.Add("+", "Plus");
			operatorConstants.Add("-", "Minus");
			operatorConstants.Add("^", "BitwiseXor");
			operatorConstants.Add("&", "BitwiseAnd");
			operatorConstants.Add("|", "BitwiseOr");
			operatorPriority.Add("Plus", ++opk);
			operatorPriority.Add("Minus", opk);
			operatorPriority.Add("BitwiseXor", opk);
			operatorPriority.Add("BitwiseAnd", opk);
			operatorPriority.Add("BitwiseOr", opk);

			// Module Operators			
			operatorConstants.Add("*", "Multiply");
			operatorConstants.Add("/", "Division");
			operatorConstants.Add("%", "Mod");
			operatorPriority.Add("Multiply", ++opk);
			operatorPriority.Add("Division", opk);
			operatorPriority.Add("Mod", opk);

			// Unary operators
			operatorConstants.Add("~", "BitwiseInversion");
			operatorPriority.Add("BitwiseInversion", ++opk);

			operatorConstants.Add("collate", "Collate");
			operatorPriority.Add("Collate", ++opk);

			// "." and "::" map to the same constant, so only one priority entry is needed.
			operatorConstants.Add(".", "MemberAccess");
			operatorConstants.Add("::", "MemberAccess");
			operatorPriority.Add("MemberAccess", ++opk);
		}

		private void InsertClauseOperatorAfter(string existing, string added)
		{
			int index = clauseOperators.IndexOf(existing);
			clauseOperators.Insert(index >= 0 ? index + 1 : 0, added);
		}
	}
}
