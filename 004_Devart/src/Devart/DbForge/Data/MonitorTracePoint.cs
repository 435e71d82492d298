namespace Devart.DbForge.Data
{
  /// <summary>
  /// The moment of a traced driver event: around the event, or at the start and end of an execution.
  /// </summary>
  public enum MonitorTracePoint
  {
    BeforeEvent,
    AfterEvent,
    ExecuteStart,
    ExecuteFinish
  }
}
