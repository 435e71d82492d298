using System;

namespace Devart.Shell
{
  /// <summary>
  /// Marks an <see cref="IIocModuleRegistration"/> class that the shell finds and runs at start.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public sealed class IocRegistrationAttribute : Attribute
  {
  }

  /// <summary>
  /// Adds a part's services to the container.
  /// </summary>
  public interface IIocModuleRegistration
  {
    void Register(IIocContainerBuilder builder);
  }

  public interface IIocContainerBuilder
  {
    /// <summary>
    /// Each resolve of TService creates a new TImplementation.
    /// </summary>
    void Register<TImplementation, TService>() where TImplementation : TService;

    /// <summary>
    /// As <see cref="Register{TImplementation,TService}()"/>, under a name.
    /// </summary>
    void Register<TImplementation, TService>(string name) where TImplementation : TService;

    /// <summary>
    /// One TImplementation per container, created on the first resolve.
    /// </summary>
    void RegisterSingletone<TImplementation, TService>() where TImplementation : TService;

    /// <summary>
    /// Returns the child container with this id, creating it when it does not exist yet. The child
    /// resolves what it lacks from this container.
    /// </summary>
    IIocContainerBuilder CreateContainer(Guid id);
  }

  public interface IIocContainer
  {
    T Resolve<T>();

    /// <summary>
    /// Resolves T, handing the arguments to its constructor (in order, before the parameters the
    /// container fills itself).
    /// </summary>
    T Resolve<T>(params object[] arguments);

    /// <summary>
    /// A resolve postponed until <see cref="IIocDependency{T}.Value"/> is first read.
    /// </summary>
    IIocDependency<T> CreateDependency<T>();

    /// <summary>
    /// The child container with this id, made by <see cref="IIocContainerBuilder.CreateContainer"/>
    /// here or in a parent.
    /// </summary>
    IIocContainer this[Guid id] { get; }
  }

  public interface IIocDependency<T>
  {
    T Value { get; }
  }
}
