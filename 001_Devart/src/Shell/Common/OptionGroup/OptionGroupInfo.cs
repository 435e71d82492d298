using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Devart.Shell.Common.OptionGroup
{
  /// <summary>
  /// The options of an option group class.
  /// </summary>
  public class OptionGroupInfo
  {
    private OptionGroupInfo(Type type)
    {
      Options = Devart.Shell.OptionGroup.GetOptionProperties(type).Select(p => new OptionInfo(p)).ToList();
    }

    public static OptionGroupInfo FromType(Type type)
    {
      return new OptionGroupInfo(type);
    }

    public IList<OptionInfo> Options { get; private set; }
  }

  public class OptionInfo
  {
    public OptionInfo(MemberInfo memberInfo)
    {
      MemberInfo = memberInfo;
    }

    public MemberInfo MemberInfo { get; private set; }
  }
}
