/*
 * Records one foreign-key link as a plain data holder: the referencing table and column, the table
 * and column they point to, and the dependency kind, all in public fields.
 */
namespace DependencyModel
{
  internal class ForeignKeyDependency
  {
    public DbSchema.DbObject ReferencingTable;
    public DbSchema.DbObject ReferencingColumn;
    public DbSchema.DbObject ReferencedTable;
    public DbSchema.DbObject ReferencedColumn;
    public Devart.DbForge.DependencyType Kind;

    /// <summary>
    /// Stores each argument as given, with no null or consistency checks, so callers decide what
    /// each field holds.
    /// </summary>
    public ForeignKeyDependency(
      DbSchema.DbObject referencingTable,
      DbSchema.DbObject referencingColumn,
      DbSchema.DbObject referencedTable,
      DbSchema.DbObject referencedColumn,
      Devart.DbForge.DependencyType kind)
    {
      this.ReferencingTable = referencingTable;
      this.ReferencingColumn = referencingColumn;
      this.ReferencedTable = referencedTable;
      this.ReferencedColumn = referencedColumn;
      this.Kind = kind;
    }
  }
}
