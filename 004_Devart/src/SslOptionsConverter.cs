/*
 * Lets component serialization turn an SslOptions value into an InstanceDescriptor, so the value
 * can be rebuilt through its six-argument constructor with the current property values. All other
 * conversions are left to ExpandableObjectConverter.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

using System.Data.Common;
using System.Drawing.Design;
using Devart.Data.PostgreSql;

/// <summary>
/// Provides a type converter to convert SslOptions class.
/// </summary>
internal class SslOptionsConverter : ExpandableObjectConverter
{
  public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
  {
    // Answering true for InstanceDescriptor lets serializers request one from ConvertTo.
    if (destinationType == typeof(InstanceDescriptor))
      return true;
    return base.CanConvertTo(context, destinationType);
  }

  public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
  {
    if (destinationType == null)
      throw new ArgumentException("Invalid destination type");

    // Converting to an instance descriptor
    if (destinationType == typeof(InstanceDescriptor) && (value is SslOptions))
    {
      SslOptions options = (SslOptions)value;
      // A null ci means no public constructor matches these six types exactly.
      ConstructorInfo ci = typeof(SslOptions).GetConstructor(
        new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(SslMode), typeof(string) });
      if (ci != null)
      {
        // The arguments follow the constructor's parameter order, cipher list first and TLS
        // protocol last.
        object[] args = new object[] { options.CipherList, options.CACert, options.Cert, options.Key, options.SslMode, options.TlsProtocol };
        return new InstanceDescriptor(ci, args);
      }
    }

    // Also reached when the six-argument constructor is not found.
    return base.ConvertTo(context, culture, value, destinationType);
  }
}
