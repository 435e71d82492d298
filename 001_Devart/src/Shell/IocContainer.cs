using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Devart.Shell
{
  /// <summary>
  /// The shell's container: registrations by service type (plain, named or singleton), child
  /// containers by id that fall back to their parent, constructor injection with arguments.
  /// </summary>
  public class IocContainer : IIocContainer, IIocContainerBuilder
  {
    private class Registration
    {
      public Type Implementation;
      public string Name;
      public bool Singleton;
      public object Instance;
    }

    private class Dependency<T> : IIocDependency<T>
    {
      private readonly IIocContainer container;
      private bool resolved;
      private T value;

      public Dependency(IIocContainer container)
      {
        this.container = container;
      }

      public T Value
      {
        get
        {
          if (!resolved)
          {
            value = container.Resolve<T>();
            resolved = true;
          }
          return value;
        }
      }
    }

    private readonly IocContainer parent;
    private readonly Dictionary<Type, List<Registration>> registrations = new Dictionary<Type, List<Registration>>();
    private readonly Dictionary<Guid, IocContainer> children = new Dictionary<Guid, IocContainer>();
    private readonly object syncRoot = new object();

    public IocContainer()
      : this(null)
    {
    }

    public IocContainer(IocContainer parent)
    {
      this.parent = parent;
    }

    public IocContainer Parent
    {
      get { return parent; }
    }

    #region IIocContainerBuilder

    public void Register<TImplementation, TService>() where TImplementation : TService
    {
      Add(typeof(TService), typeof(TImplementation), null, false);
    }

    public void Register<TImplementation, TService>(string name) where TImplementation : TService
    {
      Add(typeof(TService), typeof(TImplementation), name, false);
    }

    public void RegisterSingletone<TImplementation, TService>() where TImplementation : TService
    {
      Add(typeof(TService), typeof(TImplementation), null, true);
    }

    /// <summary>
    /// Registers an existing object as the single TService of this container.
    /// </summary>
    public void RegisterInstance<TService>(TService instance)
    {
      Add(typeof(TService), instance.GetType(), null, true).Instance = instance;
    }

    public IIocContainerBuilder CreateContainer(Guid id)
    {
      lock (syncRoot)
      {
        IocContainer child;
        if (!children.TryGetValue(id, out child))
        {
          child = new IocContainer(this);
          children.Add(id, child);
        }
        return child;
      }
    }

    private Registration Add(Type service, Type implementation, string name, bool singleton)
    {
      lock (syncRoot)
      {
        List<Registration> list;
        if (!registrations.TryGetValue(service, out list))
        {
          list = new List<Registration>();
          registrations.Add(service, list);
        }
        Registration registration = new Registration { Implementation = implementation, Name = name, Singleton = singleton };
        list.Add(registration);
        return registration;
      }
    }

    #endregion

    #region IIocContainer

    public T Resolve<T>()
    {
      return (T)Resolve(typeof(T), new object[0]);
    }

    public T Resolve<T>(params object[] arguments)
    {
      return (T)Resolve(typeof(T), arguments ?? new object[0]);
    }

    public IIocDependency<T> CreateDependency<T>()
    {
      return new Dependency<T>(this);
    }

    public IIocContainer this[Guid id]
    {
      get
      {
        for (IocContainer c = this; c != null; c = c.parent)
        {
          lock (c.syncRoot)
          {
            IocContainer child;
            if (c.children.TryGetValue(id, out child))
              return child;
          }
        }
        throw new KeyNotFoundException(string.Format(CultureInfo.InvariantCulture, "No container {0} is registered.", id));
      }
    }

    #endregion

    /// <summary>
    /// True when the type is registered here or in a parent.
    /// </summary>
    public bool IsRegistered(Type service)
    {
      IocContainer owner;
      return Find(service, out owner) != null;
    }

    /// <summary>
    /// Resolves a registered service; null when it is not registered.
    /// </summary>
    public T TryResolve<T>() where T : class
    {
      return IsRegistered(typeof(T)) ? Resolve<T>() : null;
    }

    public object Resolve(Type service, object[] arguments)
    {
      if (service == typeof(IIocContainer) || service == typeof(IIocContainerBuilder) || service == typeof(IocContainer))
        return this;

      IocContainer owner;
      Registration registration = Find(service, out owner);
      if (registration == null)
      {
        // A concrete class nobody registered is built as it is.
        if (service.IsClass && !service.IsAbstract && !service.ContainsGenericParameters)
          return Create(service, arguments);
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The service {0} is not registered.", service.FullName));
      }

      if (!registration.Singleton)
        return Create(registration.Implementation, arguments);

      // A singleton belongs to the container it is registered in and is built there.
      lock (registration)
      {
        if (registration.Instance == null)
          registration.Instance = owner.Create(registration.Implementation, arguments);
        return registration.Instance;
      }
    }

    private Registration Find(Type service, out IocContainer owner)
    {
      for (IocContainer c = this; c != null; c = c.parent)
      {
        lock (c.syncRoot)
        {
          List<Registration> list;
          if (c.registrations.TryGetValue(service, out list) && list.Count > 0)
          {
            owner = c;
            // The last plain registration wins; a service registered only under names gives the
            // last of those.
            return list.LastOrDefault(r => r.Name == null) ?? list[list.Count - 1];
          }
        }
      }
      owner = null;
      return null;
    }

    private object Create(Type type, object[] arguments)
    {
      ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(c => !c.IsPrivate)
        .OrderByDescending(c => c.GetParameters().Length)
        .ToArray();
      foreach (ConstructorInfo constructor in constructors)
      {
        object[] values;
        if (TryBind(constructor.GetParameters(), arguments, out values))
        {
          try
          {
            return constructor.Invoke(values);
          }
          catch (TargetInvocationException e)
          {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Creating {0} failed: {1}", type.FullName, e.InnerException.Message), e.InnerException);
          }
        }
      }
      throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "No constructor of {0} fits the {1} argument(s) given.", type.FullName, arguments.Length));
    }

    private bool TryBind(ParameterInfo[] parameters, object[] arguments, out object[] values)
    {
      values = new object[parameters.Length];
      int next = 0;
      for (int i = 0; i < parameters.Length; i++)
      {
        Type type = parameters[i].ParameterType;
        if (next < arguments.Length && Fits(type, arguments[next]))
        {
          values[i] = arguments[next++];
        }
        else if (type == typeof(IIocContainer) || type == typeof(IIocContainerBuilder) || type == typeof(IocContainer))
        {
          values[i] = this;
        }
        else if (IsRegistered(type))
        {
          values[i] = Resolve(type, new object[0]);
        }
        else if (parameters[i].IsOptional)
        {
          values[i] = parameters[i].DefaultValue;
        }
        else
        {
          return false;
        }
      }
      return next == arguments.Length;
    }

    private static bool Fits(Type type, object argument)
    {
      if (argument == null)
        return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
      return type.IsInstanceOfType(argument);
    }
  }
}
