/*
 * Supplies the PostgreSQL token ids and statement classifications that the shared SQL syntax
 * schema asks for. It draws on the PgSqlTokens tables and an embedded XML schema resource. The
 * static constructor builds one instance, which Instance exposes, but the public constructor also
 * allows more. Each predicate compares a token id with fixed PgSqlTokens constants.
 */
using System.IO;
using System.Reflection;
using Devart.DbForge.LanguageService.PgSql;

namespace Devart.DbForge.LanguageService.PostgreSql {
    public class PgSqlSyntaxSchema : SqlSyntaxSchema {

        /// <summary>
        /// Set once by the static constructor before the type is first used; Instance returns this
        /// object.
        /// </summary>
        static PgSqlSyntaxSchema schema;
        static PgSqlSyntaxSchema() {
            PgSqlSyntaxSchema.schema = new PgSqlSyntaxSchema();
        }
        /// <summary>
        /// Points each instance's token and category fields at PgSqlTokens.Tokens and
        /// PgSqlTokens.Categories.
        /// </summary>
        public PgSqlSyntaxSchema() {
            tokens = PgSqlTokens.Tokens;
            categories = PgSqlTokens.Categories;
        }
        public static PgSqlSyntaxSchema Instance {
            get { return schema; }
        }

        #region Utils

        public override int BeginToken {
            get { return PgSqlTokens.Begin; }
        }
        public override int CaseToken {
            get { return PgSqlTokens.Case; }
        }

        public override int CommaToken {
            get { return PgSqlTokens.Comma; }
        }

        public override int FromToken {
            get { return PgSqlTokens.From; }
        }

        public override int LeftParenthesisToken {
            get { return PgSqlTokens.LeftParenthesis; }
        }

        public override int RightParenthesisToken {
            get { return PgSqlTokens.RightParenthesis; }
        }

        public override int UsingToken {
            get { return PgSqlTokens.Using; }
        }

        /// <summary>
        /// Only the Begin token counts as compound.
        /// </summary>
        public override bool IsCompoundStatement(int token) {
            return token == PgSqlTokens.Begin;
        }

        public override bool IsCreateStatement(int token) {
            return token == PgSqlTokens.Create;
        }

        /// <summary>
        /// Only Create, Alter and Drop count as DDL; every other id returns false.
        /// </summary>
        public override bool IsDDLStatement(int token) {
            return token == PgSqlTokens.Create || token == PgSqlTokens.Alter || token == PgSqlTokens.Drop;
        }

        /// <summary>
        /// Covers only Insert and Update, while IsDmlStatement below also accepts Select and
        /// Delete. The two names differ only in letter case, so the set a caller gets depends on
        /// which override it calls.
        /// </summary>
        public override bool IsDMLStatement(int token) {
            return token == PgSqlTokens.Insert ||
                   token == PgSqlTokens.Update;
        }

        public override bool IsOpenParenthesis(int token) {
            return token == PgSqlTokens.LeftParenthesis;
        }

        public override bool IsCloseParenthesis(int token) {
            return token == PgSqlTokens.RightParenthesis;
        }

        public override bool IsComma(int token) {
            return token == PgSqlTokens.Comma;
        }

        public override bool IsDot(int token) {
            return token == PgSqlTokens.Dot;
        }

        public override bool IsSelectStatement(int token) {
            return token == PgSqlTokens.Select;
        }

        public override bool IsDmlStatement(int token) {
            switch (token) {
                case PgSqlTokens.Select:
                case PgSqlTokens.Insert:
                case PgSqlTokens.Update:
                case PgSqlTokens.Delete:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Function, Procedure, Trigger and View ids count as source objects; every other id
        /// returns false.
        /// </summary>
        public override bool IsSourceObject(int type) {
            switch (type) {
                case PgSqlTokens.Function:
                case PgSqlTokens.Procedure:
                case PgSqlTokens.Trigger:
                case PgSqlTokens.View:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The name must match the full manifest name of the embedded file;
        /// GetManifestResourceStream returns null if no such resource exists.
        /// </summary>
        protected override Stream GetSchemaStream() {
            return this.GetType().Assembly.GetManifestResourceStream("Devart.DbForge.LanguageService.PostgreSql.PgSqlSchema.xml");
        }

        #endregion
    }

} 
