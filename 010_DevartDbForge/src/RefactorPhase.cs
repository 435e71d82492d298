/*
 * Names refactoring stages from dependency checking through script generation and execution,
 * ending in Completed, Canceled or Failed.
 */
namespace Devart.DbForge {
    public enum RefactorPhase {
        DependencyCheck,
        DependenciesReady,
        ScriptGeneration,
        ScriptExecution,
        Completed,
        Canceled,
        Failed,
    }
}
