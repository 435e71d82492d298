using System;

namespace Devart.Common
{
  /// <summary>
  /// Names the description text of a designer-visible member by its resource key.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class ResourceKeyAttribute : Attribute
  {
    public ResourceKeyAttribute(string key)
    {
      Key = key;
    }

    public string Key { get; private set; }
  }
}
