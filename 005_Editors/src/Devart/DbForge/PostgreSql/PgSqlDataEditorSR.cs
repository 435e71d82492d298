using System.Globalization;
using System.Resources;

namespace Devart.DbForge.PostgreSql
{
    /// <summary>
    /// Texts of the PostgreSQL data editor (PgSqlDataEditorSR.resx beside this file).
    /// </summary>
    public class PgSqlDataEditorSR
    {
        private static ResourceManager resourceMan;

        internal PgSqlDataEditorSR()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Devart.DbForge.Resources.PostgreSql.Text.Resx.PgSqlDataEditorSR", typeof(PgSqlDataEditorSR).Assembly);
                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Description of the default timestamp format in the data format options.
        /// </summary>
        public static string DefaultTimestampFormat
        {
            get { return ResourceManager.GetString("DefaultTimestampFormat", Culture); }
        }
    }
}
