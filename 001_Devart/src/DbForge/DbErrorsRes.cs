namespace Devart.DbForge
{
  /// <summary>
  /// Error texts of the provider framework.
  /// </summary>
  public static class DbErrorsRes
  {
    public static string NoConnection
    {
      get { return "There is no connection to the server."; }
    }

    public static string DbObject_NoDatabaseSelected
    {
      get { return "No database is selected."; }
    }

    /// <summary>{0}: the object's name.</summary>
    public static string ObjectNotExists
    {
      get { return "Object {0} does not exist."; }
    }

    /// <summary>{0}: the object type.</summary>
    public static string ObjectEditorFactory_NotSupported
    {
      get { return "Objects of type {0} are not supported."; }
    }

    public static string PrimaryKeyAlreadyExists
    {
      get { return "The table already has a primary key."; }
    }
  }
}
