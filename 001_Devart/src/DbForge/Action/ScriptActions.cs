using System.Collections.Generic;
using Devart.Shell;

namespace Devart.DbForge
{
    /// <summary>
    /// Action codes of script actions.
    /// </summary>
    public static class ActionType
    {
        public const int Create = 1;
        public const int Drop = 2;
        public const int DisableTrigger = 100;
        public const int EnableTrigger = 101;
        public const int DisableTableTriggers = 102;
        public const int EnableTableTriggers = 103;
    }

    /// <summary>
    /// One thing to do to one model in a script (create it, drop it, switch it off ...).
    /// </summary>
    public interface IScriptAction
    {
        int Type { get; }
        IDbObjectModel Model { get; }
    }

    /// <summary>
    /// Writes the DDL of a script action.
    /// </summary>
    public interface IDdlProvider
    {
        string GenerateDdl(IScriptAction action, IOptionGroup options, IServerInformation serverInfo);
    }

    /// <summary>
    /// Composes the script actions for a model.
    /// </summary>
    public interface IActionProvider
    {
        IScriptAction GenerateAction(int actionType, IDbObjectModel model, IOptionGroup options, IServerInformation serverInfo);
        IList<IScriptAction> GenerateCreateActions(IDbObjectModel model, IOptionGroup options, IServerInformation serverInfo);
        IList<IScriptAction> GenerateDropActions(IDbObjectModel model, IOptionGroup options, IServerInformation serverInfo);
    }
}

namespace Devart.DbForge.DbObjectModels
{
    public class ModelScriptAction : IScriptAction
    {
        public ModelScriptAction(int type, IDbObjectModel model)
        {
            Type = type;
            Model = model;
        }

        public int Type { get; private set; }
        public IDbObjectModel Model { get; private set; }
    }
}
