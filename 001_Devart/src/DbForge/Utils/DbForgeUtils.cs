using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.DbForge.Utils
{
  public static class DbForgeUtils
  {
    /// <summary>
    /// The objects of the collection ordered by name (ordinal).
    /// </summary>
    public static ICollection CreateSortedCollection(IEnumerable objects)
    {
      List<IDbObject> result = new List<IDbObject>();
      foreach (IDbObject item in objects)
        result.Add(item);
      result.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
      return result;
    }
  }
}
