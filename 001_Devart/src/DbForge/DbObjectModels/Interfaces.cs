using System.Collections.Generic;
using Devart.DbForge.DbObjectModels;

namespace Devart.DbForge
{
    /// <summary>
    /// A described database object: its name parts, kind, parent, members, references to other
    /// objects and the objects that depend on it.
    /// </summary>
    public interface IDbObjectModel
    {
        string Name { get; }
        string FullName { get; }
        ObjectModelName ModelName { get; }
        string UID { get; set; }
        string ParentUID { get; }
        DbObjectType Type { get; }
        ILocation Location { get; }
        IDbObjectReference Parent { get; set; }
        ModelMemberCollection Members { get; }
        IEnumerable<IDbObjectReference> References { get; }
        IList<IDbObjectModel> Dependencies { get; }
        ModelPropertyBag Properties { get; }
        bool IsSystem { get; set; }
        void AddReference(IDbObjectReference reference);
        void AddDependency(IDbObjectModel model);
    }

    /// <summary>
    /// A link from a model to another object by kind and name (and parent chain), bound to the
    /// object's model once it is resolved.
    /// </summary>
    public interface IDbObjectReference
    {
        string Name { get; set; }
        DbObjectType Type { get; set; }
        IDbObjectModel Object { get; set; }
        IDbObjectReference Parent { get; set; }
        string Description { get; set; }
        object Data { get; set; }
        ILocation Location { get; set; }
        IList<string> GetFullName();
    }

    public interface IColumnModel : IDbObjectModel
    {
        IDbObjectReference DataType { get; set; }
        bool Nullable { get; set; }
    }

    public interface ITableModel : IDbObjectModel
    {
        IList<IDbObjectModel> Columns { get; }
        IList<IDbObjectModel> Constraints { get; }
        IList<IDbObjectModel> Indexes { get; }
        IList<IDbObjectModel> Triggers { get; }
    }

    public interface IIndexModel : IDbObjectModel
    {
        string FullName { get; }
        bool IsUnique { get; set; }
        IEnumerable<IDbObjectReference> Columns { get; }
    }

    public interface IDataTypeModel : IDbObjectModel
    {
        int? Length { get; set; }
        int? Precision { get; set; }
        int? Scale { get; set; }
        bool IsArray { get; set; }
        IList<string> GetFullName();
    }

    /// <summary>
    /// An object whose name the server generated.
    /// </summary>
    public interface IDbSystemNamedObject
    {
        bool IsSystemNamed { get; set; }
    }

    /// <summary>
    /// Names, categories and parameters of the server's data types.
    /// </summary>
    public interface IDataTypeHelper
    {
        bool IsSystemType(string typeName);
        IEnumerable<string> GetCategories(string typeName);
    }
}

namespace Devart.DbForge.DbObjectModels
{
    /// <summary>
    /// Where a model was described from.
    /// </summary>
    public interface ILocation
    {
    }

    public interface IServerLocation : ILocation
    {
        IDataConnectionSupport Connection { get; }
    }

    public class ServerLocation : IServerLocation
    {
        public ServerLocation(IDataConnectionSupport connection)
        {
            Connection = connection;
        }

        public IDataConnectionSupport Connection { get; private set; }
    }
}

namespace Devart.DbForge.DbObjectModels.Serialize
{
    /// <summary>
    /// Marks a model property that is written to a snapshot.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SnapshotSerializableAttribute : System.Attribute
    {
    }
}
