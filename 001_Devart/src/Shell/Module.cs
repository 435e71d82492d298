using System;

namespace Devart.Shell
{
  /// <summary>
  /// Marks a module class the shell creates and sets up at start. The second argument marks a
  /// console module, loaded only in console mode (the only module in the sources that passes true
  /// is a console provider module); the others are loaded in both modes. With a Feature, the
  /// module is loaded only when that feature is available.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public sealed class ModuleAttribute : Attribute
  {
    public ModuleAttribute(string id, bool console)
    {
      Id = new Guid(id);
      Console = console;
    }

    public Guid Id { get; private set; }

    public bool Console { get; private set; }

    public string Feature { get; set; }
  }

  /// <summary>
  /// Base of the module classes: the shell calls Setup on every loaded module, then (only when it
  /// shows the main window) InitializeCommands on each, then Attach on each.
  /// </summary>
  public abstract class ModuleBase
  {
    /// <summary>
    /// The container the module resolves its services from.
    /// </summary>
    protected virtual IIocContainer Container
    {
      get { return ServiceManager.Container; }
    }

    public virtual void Setup()
    {
    }

    public virtual void InitializeCommands()
    {
    }

    public virtual void Attach()
    {
    }
  }
}
