using System;
using System.Reflection;
using Devart.Common;

#if !SILVERLIGHT
#region ProxySettings Converter

internal class ProxyOptionsConverter : System.ComponentModel.ExpandableObjectConverter
{
  public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
  {
    if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
      return true;

    return base.CanConvertTo(context, destinationType);
  }

  public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == null) 
      throw new ArgumentException("Invalid destination type");

    if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) && (value is ProxyOptions))
    {
      ProxyOptions p = (ProxyOptions)value;

      ConstructorInfo cInfo = typeof(ProxyOptions).GetConstructor(new[] { typeof(string), typeof(int), typeof(string), typeof(string) });
      if (cInfo != null)
        return new System.ComponentModel.Design.Serialization.InstanceDescriptor(cInfo, new object[] { p.Host, p.Port, p.User, p.Password });
    }

    return base.ConvertTo(context, culture, value, destinationType);
  }
}

#endregion
#endif
