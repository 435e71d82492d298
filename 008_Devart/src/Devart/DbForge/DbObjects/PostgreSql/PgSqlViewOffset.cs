namespace Devart.DbForge.DbObjects.PostgreSql {
  /// <summary>
  /// This class is used to store statement offsets in the view
  /// definition.
  /// </summary>
  public class PgSqlViewOffset {
    /// <summary>
    /// Offsets come in start/end pairs. Semicolon and WithCheck are single positions, and Count is
    /// the array length.
    /// </summary>
    public const int Create = 0;
    public const int CreateEnd = 1;
    public const int Schema = 2;
    public const int SchemaEnd = 3;
    public const int Name = 4;
    public const int NameEnd = 5;
    public const int SchemaBinding = 6;
    public const int SchemaBindingEnd = 7;
    public const int Select = 8;
    public const int SelectEnd = 9;
    public const int Semicolon = 10;
    public const int WithCheck = 11;
    /// <summary>
    /// Equals the number of slots above, so an offsets array built from these constants has 12
    /// elements.
    /// </summary>
    public const int Count = 12;
  }
}
