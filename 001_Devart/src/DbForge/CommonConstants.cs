namespace Devart.DbForge
{
  //-----------------------------------------------------------------------
  // Bases of the classes in Constants.cs. No part reads a member through the derived classes
  // that these would have to supply, so they are empty.
  //-----------------------------------------------------------------------
  public class CommonModules
  {
  }

  public class CommonConstants
  {
  }

  public class CommonOptionGroups
  {
  }

  public class CommonOptions
  {
  }

  public class CommonCommandGroups
  {
  }
}
