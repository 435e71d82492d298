using System.IO;
using System.Reflection;
using Devart.DbForge.LanguageService.PgSql;

namespace Devart.DbForge.LanguageService.PostgreSql {
    public class PgSqlSyntaxSchema : SqlSyntaxSchema {

        /// <summary>
        /// Shared instance created once by the static constructor; the public constructor still
        /// allows separate instances.
        /// </summary>
        static PgSqlSyntaxSchema schema;
        static PgSqlSyntaxSchema() {
            PgSqlSyntaxSchema.schema = new PgSqlSyntaxSchema();
        }
        public PgSqlSyntaxSchema() {
            tokens = PgSqlTokens.Tokens;
            categories = PgSqlTokens.Categories;
        }
        public static PgSqlSyntaxSchema Instance {
            get { return schema; }
        }

        #region Utils

        /// <summary>
        /// Token ids below index the PgSqlTokens tables and must stay in step with them.
        /// </summary>
        public override int BeginToken {
            get { return 126; }
        }
        public override int CaseToken {
            get { return 160; }
        }

        public override int CommaToken {
            get { return 56; }
        }

        public override int FromToken {
            get { return 400; }
        }

        public override int LeftParenthesisToken {
            get { return 52; }
        }

        public override int RightParenthesisToken {
            get { return 53; }
        }

        public override int UsingToken {
            get { return 1052; }
        }

        public override bool IsCompoundStatement(int token) {
            return token == 126;
        }

        public override bool IsCreateStatement(int token) {
            return token == 240;
        }

        public override bool IsDDLStatement(int token) {
            // DDL covers the CREATE token 240 plus two other statement tokens.
            return token == 240 || token == 84 || token == 328;
        }

        public override bool IsDMLStatement(int token) {
            return token == 477 ||
                   token == 1043;
        }

        public override bool IsOpenParenthesis(int token) {
            return token == 52;
        }

        public override bool IsCloseParenthesis(int token) {
            return token == 53;
        }

        public override bool IsComma(int token) {
            return token == 56;
        }

        public override bool IsDot(int token) {
            return token == 58;
        }

        public override bool IsSelectStatement(int token) {
            return token == 870;
        }

        /// <summary>
        /// Also includes 870, which is the SELECT token, unlike IsDMLStatement.
        /// </summary>
        public override bool IsDmlStatement(int token) {
            switch (token) {
                case 870:
                case 477:
                case 1043:
                case 291:
                    return true;
                default:
                    return false;
            }
        }

        public override bool IsSourceObject(int type) {
            switch (type) {
                case 403:
                case 783:
                case 994:
                case 1112:
                    return true;
                default:
                    return false;
            }
        }

        protected override Stream GetSchemaStream() {
            // The resource name must match the embedded schema file's namespace and name, or the
            // stream is null.
            return this.GetType().Assembly.GetManifestResourceStream("Devart.DbForge.LanguageService.PostgreSql.PgSqlSchema.xml");
        }

        #endregion
    }

} 
