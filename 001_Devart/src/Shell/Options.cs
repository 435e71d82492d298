using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Devart.Shell
{
  /// <summary>
  /// A group of named options.
  /// </summary>
  public interface IOptionGroup
  {
    object GetValue(string optionName);
    T GetValue<T>(string optionName);
    void SetValue(string optionName, object value);
    bool IsOptionSupported(string optionName);
    T GetDefaultValue<T>(string optionName);
  }

  /// <summary>
  /// Names an option group class; the options service finds the group under this name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class OptionGroupAttribute : Attribute
  {
    public string Name { get; set; }
  }

  /// <summary>
  /// The controller class that describes a group's options to the user.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true)]
  public sealed class OptionGroupControllerAttribute : Attribute
  {
    public OptionGroupControllerAttribute(Type controllerType)
    {
      ControllerType = controllerType;
    }

    public Type ControllerType { get; private set; }
  }

  /// <summary>
  /// The place of an option in the lists that show it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class SortOrderAttribute : Attribute
  {
    public SortOrderAttribute(int order)
    {
      Order = order;
    }

    public int Order { get; private set; }
  }

  /// <summary>
  /// Marks an option that is saved with the settings.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class PersistentAttribute : Attribute
  {
  }

  /// <summary>
  /// A text looked up by key in a resource class (its static ResourceManager property).
  /// </summary>
  public abstract class ResourceTextAttribute : Attribute
  {
    protected ResourceTextAttribute(Type resourceType, string key)
    {
      ResourceType = resourceType;
      Key = key;
    }

    public Type ResourceType { get; private set; }

    public string Key { get; private set; }

    public string Text
    {
      get
      {
        PropertyInfo property = ResourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        ResourceManager manager = property == null ? null : property.GetValue(null, null) as ResourceManager;
        return (manager == null ? null : manager.GetString(Key)) ?? Key;
      }
    }
  }

  /// <summary>
  /// The name of an option as the user sees it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class NameAttribute : ResourceTextAttribute
  {
    public NameAttribute(Type resourceType, string key)
      : base(resourceType, key)
    {
    }
  }

  /// <summary>
  /// The long description of an option.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class FullDescriptionAttribute : ResourceTextAttribute
  {
    public FullDescriptionAttribute(Type resourceType, string key)
      : base(resourceType, key)
    {
    }
  }

  /// <summary>
  /// Option group whose options are its public properties; each starts at its [DefaultValue].
  /// </summary>
  public abstract class OptionGroup : IOptionGroup
  {
    protected OptionGroup()
    {
      foreach (PropertyInfo property in GetOptionProperties(GetType()))
      {
        DefaultValueAttribute defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
        if (defaultValue != null)
          property.SetValue(this, ConvertTo(defaultValue.Value, property.PropertyType), null);
      }
    }

    /// <summary>
    /// The name given by [OptionGroup], else the class name.
    /// </summary>
    public string GroupName
    {
      get
      {
        OptionGroupAttribute attribute = (OptionGroupAttribute)Attribute.GetCustomAttribute(GetType(), typeof(OptionGroupAttribute));
        return attribute != null && attribute.Name != null ? attribute.Name : GetType().Name;
      }
    }

    public virtual object GetValue(string optionName)
    {
      return GetProperty(optionName).GetValue(this, null);
    }

    public T GetValue<T>(string optionName)
    {
      return (T)ConvertTo(GetValue(optionName), typeof(T));
    }

    public virtual void SetValue(string optionName, object value)
    {
      PropertyInfo property = GetProperty(optionName);
      property.SetValue(this, ConvertTo(value, property.PropertyType), null);
    }

    public virtual bool IsOptionSupported(string optionName)
    {
      return FindProperty(optionName) != null;
    }

    public T GetDefaultValue<T>(string optionName)
    {
      DefaultValueAttribute defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(GetProperty(optionName), typeof(DefaultValueAttribute));
      return defaultValue == null ? default(T) : (T)ConvertTo(defaultValue.Value, typeof(T));
    }

    /// <summary>
    /// The readable and writable public instance properties the subclasses declare.
    /// </summary>
    internal static IEnumerable<PropertyInfo> GetOptionProperties(Type type)
    {
      return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
        .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && typeof(OptionGroup).IsAssignableFrom(p.DeclaringType) && p.DeclaringType != typeof(OptionGroup));
    }

    private PropertyInfo FindProperty(string optionName)
    {
      return GetOptionProperties(GetType()).FirstOrDefault(p => p.Name == optionName);
    }

    private PropertyInfo GetProperty(string optionName)
    {
      PropertyInfo property = FindProperty(optionName);
      if (property == null)
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The option group {0} has no option {1}.", GroupName, optionName), "optionName");
      return property;
    }

    private static object ConvertTo(object value, Type type)
    {
      if (value == null || type.IsInstanceOfType(value))
        return value;
      Type target = Nullable.GetUnderlyingType(type) ?? type;
      if (target.IsEnum)
        return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, value);
      return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// Describes a group's options to the user: visible when the group supports them, enabled,
  /// described by their [FullDescription].
  /// </summary>
  public class OptionGroupController
  {
    public virtual string GetDescription(object context, IOptionGroup group, string name)
    {
      PropertyInfo property = group == null ? null : group.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
      FullDescriptionAttribute description = property == null ? null : (FullDescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(FullDescriptionAttribute));
      return description == null ? string.Empty : description.Text;
    }

    public virtual bool IsVisible(object context, IOptionGroup group, string name)
    {
      return group != null && group.IsOptionSupported(name);
    }

    public virtual bool IsEnabled(object context, IOptionGroup group, string name)
    {
      return true;
    }
  }

  public interface IOptionsService
  {
    IOptionGroup GetOptionGroup(string name);
    object GetValue(string groupName, string optionName);
    void SetValue(string groupName, string optionName, object value);
  }

  /// <summary>
  /// The program's option groups: the [OptionGroup] classes found at start, each made on first use
  /// and kept.
  /// </summary>
  public class OptionsService : IOptionsService
  {
    private readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.Ordinal);
    private readonly Dictionary<string, IOptionGroup> groups = new Dictionary<string, IOptionGroup>(StringComparer.Ordinal);

    public void AddGroupType(string name, Type type)
    {
      types[name] = type;
    }

    /// <summary>
    /// The group of that name; null when the program has none.
    /// </summary>
    public IOptionGroup GetOptionGroup(string name)
    {
      lock (groups)
      {
        IOptionGroup group;
        if (!groups.TryGetValue(name, out group))
        {
          Type type;
          if (!types.TryGetValue(name, out type))
            return null;
          group = (IOptionGroup)ServiceManager.RootContainer.Resolve(type, new object[0]);
          groups.Add(name, group);
        }
        return group;
      }
    }

    public object GetValue(string groupName, string optionName)
    {
      return GetExistingGroup(groupName).GetValue(optionName);
    }

    public void SetValue(string groupName, string optionName, object value)
    {
      GetExistingGroup(groupName).SetValue(optionName, value);
    }

    private IOptionGroup GetExistingGroup(string name)
    {
      IOptionGroup group = GetOptionGroup(name);
      if (group == null)
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "There is no option group {0}.", name), "groupName");
      return group;
    }
  }
}
