using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Devart.Common
{
  /// <summary>
  /// Base of the provider's connection string builder: typed properties store their text through
  /// SetValue, and the initialization commands every provider accepts.
  /// </summary>
  public abstract class DbConnectionStringBuilder : System.Data.Common.DbConnectionStringBuilder
  {
    protected string initializationCommandInternal = string.Empty;
    protected string runOnceCommandInternal = string.Empty;

    /// <summary>
    /// Stores the value under the key; an empty value removes the key.
    /// </summary>
    protected void SetValue(string keyword, string value)
    {
      if (string.IsNullOrEmpty(value))
        base.Remove(keyword);
      else
        base[keyword] = value;
    }

    protected void SetValue(string keyword, bool value)
    {
      base[keyword] = value ? "True" : "False";
    }

    protected void SetValue(string keyword, int value)
    {
      base[keyword] = value.ToString(CultureInfo.InvariantCulture);
    }

    protected void SetValue(string keyword, object value)
    {
      SetValue(keyword, Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Whether the two builders describe the same connection; loginOnly compares the login only.
    /// </summary>
    public virtual bool EquivalentTo(DbConnectionStringBuilder connectionStringBuilder, bool loginOnly)
    {
      return base.EquivalentTo(connectionStringBuilder);
    }

    [Category("Initialization")]
    [DefaultValue("")]
    [DisplayName("Initialization Command")]
    public string InitializationCommand
    {
      get { return initializationCommandInternal; }
      set
      {
        SetValue("Initialization Command", value);
        initializationCommandInternal = value ?? string.Empty;
      }
    }

    [Category("Initialization")]
    [DefaultValue("")]
    [DisplayName("Run Once Command")]
    public string RunOnceCommand
    {
      get { return runOnceCommandInternal; }
      set
      {
        SetValue("Run Once Command", value);
        runOnceCommandInternal = value ?? string.Empty;
      }
    }

    protected static Attribute[] GetAttributeArrayFromCollection(AttributeCollection collection)
    {
      Attribute[] attributes = new Attribute[collection.Count];
      collection.CopyTo(attributes, 0);
      return attributes;
    }
  }

  /// <summary>
  /// Conversions of connection string values given as objects.
  /// </summary>
  internal static class ValueConverter
  {
    public static string ConvertToString(object value)
    {
      return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
    }

    public static bool ConvertToBoolean(object value)
    {
      if (value is bool)
        return (bool)value;
      switch (ConvertToString(value).ToLowerInvariant())
      {
        case "true": case "yes": case "1": case "on":
          return true;
        case "false": case "no": case "0": case "off": case "":
          return false;
      }
      throw new ArgumentException(MessageResources.GetString("InvalidConnectionOptionValue", value));
    }

    public static int ConvertToInt32(object value)
    {
      if (value is int)
        return (int)value;
      return int.Parse(ConvertToString(value), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// A property of the connection string builder shown in the designer, with its own visibility.
  /// </summary>
  internal sealed class ConnectionPropertyDescriptor : PropertyDescriptor
  {
    private readonly Type componentType;
    private readonly Type propertyType;
    private readonly bool readOnly;
    private bool visible = true;

    public ConnectionPropertyDescriptor(string name, Type componentType, Type propertyType, bool readOnly, Attribute[] attributes)
      : base(name, attributes)
    {
      this.componentType = componentType;
      this.propertyType = propertyType;
      this.readOnly = readOnly;
    }

    public void SetVisibility(bool value)
    {
      visible = value;
    }

    public override bool IsBrowsable
    {
      get { return visible && base.IsBrowsable; }
    }

    public override Type ComponentType { get { return componentType; } }
    public override Type PropertyType { get { return propertyType; } }
    public override bool IsReadOnly { get { return readOnly; } }

    private PropertyDescriptor Real(object component)
    {
      return TypeDescriptor.GetProperties(component, true)[Name];
    }

    public override bool CanResetValue(object component) { return Real(component).CanResetValue(component); }
    public override object GetValue(object component) { return Real(component).GetValue(component); }
    public override void ResetValue(object component) { Real(component).ResetValue(component); }
    public override void SetValue(object component, object value) { Real(component).SetValue(component, value); }
    public override bool ShouldSerializeValue(object component) { return Real(component).ShouldSerializeValue(component); }
  }
}
