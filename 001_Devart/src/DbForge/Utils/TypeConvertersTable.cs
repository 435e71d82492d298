using System;
using System.ComponentModel;

namespace Devart.DbForge.Utils
{
  public static class TypeConvertersTable
  {
    /// <summary>
    /// The converter that makes a value of the provider's type from a value of valueType: the
    /// provider type's own TypeConverter when it converts from valueType; null when none does.
    /// </summary>
    public static TypeConverter GetConverterToProviderType(Type providerType, Type valueType)
    {
      TypeConverter converter = TypeDescriptor.GetConverter(providerType);
      return converter != null && converter.CanConvertFrom(valueType) ? converter : null;
    }
  }
}
