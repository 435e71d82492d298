using System.Collections.Generic;
using System.Linq;

namespace Devart.DbForge.DbObjectModels
{
    /// <summary>
    /// A model whose definition is SQL text (view, function, rule, trigger, exclusion constraint).
    /// </summary>
    public class SourceObjectModel : DbObjectModel
    {
        public SourceObjectModel(ObjectModelName modelName, DbObjectType type, ILocation location)
            : base(modelName, type, location)
        {
        }

        public string DefinitionText { get; set; }
    }

    /// <summary>
    /// A top-level container of other models (a schema).
    /// </summary>
    public class RootObjectModel : DbObjectModel
    {
        public RootObjectModel(ObjectModelName modelName, DbObjectType type, ILocation location)
            : base(modelName, type, location)
        {
        }
    }

    public class DatabaseModel : RootObjectModel
    {
        public DatabaseModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.Database, location)
        {
        }
    }

    public class TableModel : DbObjectModel, ITableModel
    {
        public TableModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.Table, location)
        {
        }

        public IList<IColumnModel> Columns
        {
            get { return Members.GetMembersOfType(DbObjectType.Column).Cast<IColumnModel>().ToList(); }
        }

        IList<IDbObjectModel> ITableModel.Columns
        {
            get { return Members.GetMembersOfType(DbObjectType.Column); }
        }

        /// <summary>
        /// Keys and constraints declared on the table.
        /// </summary>
        public IList<IDbObjectModel> Constraints
        {
            get
            {
                return Members.Where(m => m.Type == DbObjectType.UniqueKey || m.Type == DbObjectType.ForeignKey
                    || m.Type == DbObjectType.CheckConstraint || m.Type == DbObjectType.ExclusionConstraint).ToList();
            }
        }

        public IList<IDbObjectModel> Indexes
        {
            get { return Members.GetMembersOfType(DbObjectType.Index); }
        }

        /// <summary>
        /// Triggers name the table as their target, so they are found among its dependencies.
        /// </summary>
        public IList<IDbObjectModel> Triggers
        {
            get { return GetDependencies(DbObjectType.Trigger); }
        }
    }

    public class ViewModel : SourceObjectModel, ITableModel
    {
        public ViewModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.View, location)
        {
        }

        /// <summary>
        /// The view was created WITH CHECK OPTION.
        /// </summary>
        public bool CheckOption { get; set; }

        public IList<IDbObjectModel> Columns
        {
            get { return Members.GetMembersOfType(DbObjectType.Column); }
        }

        public IList<IDbObjectModel> Constraints
        {
            get { return new List<IDbObjectModel>(); }
        }

        public IList<IDbObjectModel> Indexes
        {
            get { return Members.GetMembersOfType(DbObjectType.Index); }
        }

        public IList<IDbObjectModel> Triggers
        {
            get { return GetDependencies(DbObjectType.Trigger); }
        }
    }

    public class ColumnModel : DbObjectModel, IColumnModel
    {
        public ColumnModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.Column, location)
        {
        }

        public IDbObjectReference DataType
        {
            get { return references["DataType"]; }
            set { references["DataType"] = value; }
        }

        public bool Nullable { get; set; }
        public bool IsAutoIncrement { get; set; }
        public bool IsComputed { get; set; }
        public bool IsUnique { get; set; }
        public bool IsPrimary { get; set; }
        public string Collation { get; set; }
        public string DefaultValue { get; set; }
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public class IndexModel : DbObjectModel, IIndexModel
    {
        public IndexModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.Index, location)
        {
        }

        /// <summary>
        /// The sort direction of each indexed column that is not ascending, by column name.
        /// </summary>
        public Dictionary<string, SortDirection> SortOrders { get; } = new Dictionary<string, SortDirection>();

        public bool IsUnique { get; set; }

        public IEnumerable<IDbObjectReference> Columns
        {
            get { return references.Where(r => r.Description == "TargetColumns"); }
        }
    }

    public class UniqueKeyModel : DbObjectModel, IDbSystemNamedObject
    {
        public UniqueKeyModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.UniqueKey, location)
        {
        }

        public bool IsPrimary { get; set; }
        public bool IsSystemNamed { get; set; }

        public IEnumerable<IDbObjectReference> Columns
        {
            get { return references.Where(r => r.Description == "TargetColumns"); }
        }
    }

    public class ForeignKeyModel : DbObjectModel
    {
        public ForeignKeyModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.ForeignKey, location)
        {
        }

        public IDbObjectReference Target
        {
            get { return references["TargetObject"]; }
        }

        protected IEnumerable<IDbObjectReference> GetOwnColumns()
        {
            return references.Where(r => r.Description == "FK_OwnColumn");
        }
    }

    public class CheckConstraintModel : DbObjectModel
    {
        public CheckConstraintModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.CheckConstraint, location)
        {
        }

        /// <summary>
        /// The condition the constraint checks.
        /// </summary>
        public string LogicalExpression { get; set; }
    }

    public class TriggerModel : SourceObjectModel
    {
        public TriggerModel(ObjectModelName modelName, ILocation location)
            : base(modelName, DbObjectType.Trigger, location)
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public IDbObjectReference Target
        {
            get { return references["TargetObject"]; }
            set { references["TargetObject"] = value; }
        }
    }
}
