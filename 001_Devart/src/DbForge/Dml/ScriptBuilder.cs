using System.IO;
using Devart.Shell;

namespace Devart.DbForge.DbObjectModels.Controllers
{
    /// <summary>
    /// Builds a script: statements each followed by the separator and a new line, comments, and the
    /// transaction frame.
    /// </summary>
    public interface IScriptBuilder
    {
        TextWriter Output { get; set; }
        bool OptionExcludeComments { get; set; }
        int RecordsProcessed { get; }
        void StartTransaction();
        void Commit();
        void Rollback();
        void ProcessComment(string comment);
        void ProcessDdlStatement(string statement);
        void ProcessDmlStatement(string statement);
        void ProcessCustomStatement(string statement, int providerSpecificOptions = 0);
    }

    public abstract class ScriptBuilder : IScriptBuilder
    {
        protected bool inTransaction;

        protected ScriptBuilder(IIocContainer container)
        {
            Container = container;
            Output = new StringWriter();
        }

        protected IIocContainer Container { get; private set; }

        public TextWriter Output { get; set; }

        public bool OptionExcludeComments { get; set; }

        /// <summary>
        /// Number of data statements written.
        /// </summary>
        public int RecordsProcessed { get; protected set; }

        /// <summary>
        /// Written after each statement.
        /// </summary>
        protected virtual string SeparatorString
        {
            get { return ";"; }
        }

        public virtual void StartTransaction()
        {
            inTransaction = true;
        }

        public virtual void Commit()
        {
            inTransaction = false;
        }

        public virtual void Rollback()
        {
            inTransaction = false;
        }

        public virtual void ProcessComment(string comment)
        {
            if (!OptionExcludeComments)
                Output.WriteLine("-- " + comment);
        }

        public virtual void ProcessDdlStatement(string statement)
        {
            ProcessCustomStatement(statement);
        }

        public virtual void ProcessDmlStatement(string statement)
        {
            WriteStatement(statement);
            RecordsProcessed++;
        }

        public virtual void ProcessCustomStatement(string statement, int providerSpecificOptions = 0)
        {
            WriteStatement(statement);
        }

        protected void BuildNewLine()
        {
            Output.WriteLine();
        }

        public override string ToString()
        {
            return Output.ToString();
        }

        private void WriteStatement(string statement)
        {
            Output.Write(statement);
            Output.Write(SeparatorString);
            Output.WriteLine();
        }
    }
}
