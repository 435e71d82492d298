using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Devart.DbForge.DbObjectModels.Extensions;

namespace Devart.DbForge.DbObjectModels
{
    /// <summary>
    /// The ordered name parts of a model (Database, Schema, Table, ...); the last part is the name.
    /// </summary>
    public class ObjectModelName
    {
        private readonly ISchemaObjectNameConverter converter;
        private readonly NameValueCollection parts = new NameValueCollection();

        public ObjectModelName(ISchemaObjectNameConverter converter)
        {
            this.converter = converter;
        }

        public NameValueCollection Parts
        {
            get { return parts; }
        }

        /// <summary>
        /// The object's own name: the last part other than Database and Schema (a query or type named
        /// before its schema was known keeps its name), or the last part.
        /// </summary>
        public string Name
        {
            get
            {
                int index = NameIndex;
                return index < 0 ? null : parts[index];
            }
            set
            {
                int index = NameIndex;
                if (index < 0)
                    parts.Add("Name", value);
                else
                    parts.Set(parts.GetKey(index), value);
            }
        }

        public string UID
        {
            get { return parts.Count == 0 ? null : new DbObjectUIDGenerator().Generate(GetOrderedParts(true)); }
        }

        /// <summary>
        /// UID of the owner: every name part but the object's own name.
        /// </summary>
        public string ParentUID
        {
            get
            {
                NameValueCollection parent = GetOrderedParts(false);
                return parent.Count == 0 ? null : new DbObjectUIDGenerator().Generate(parent);
            }
        }

        public string ValidName
        {
            get { return converter.Validate(Name, ValidateOptions.TakeIdentQuotes); }
        }

        public string ValidFullName
        {
            get { return converter.GenerateFullName(GetOrderedParts(true), true); }
        }

        public string FullName
        {
            get { return converter.GenerateFullName(GetOrderedParts(true), false); }
        }

        private int NameIndex
        {
            get
            {
                for (int i = parts.Count - 1; i >= 0; i--)
                    if (parts.GetKey(i) != "Database" && parts.GetKey(i) != "Schema")
                        return i;
                return parts.Count - 1;
            }
        }

        /// <summary>
        /// The parts with Database and Schema first, then the others in the order they were added.
        /// </summary>
        private NameValueCollection GetOrderedParts(bool withName)
        {
            int nameIndex = NameIndex;
            NameValueCollection result = new NameValueCollection();
            foreach (string key in new[] { "Database", "Schema" })
                for (int i = 0; i < parts.Count; i++)
                    if (parts.GetKey(i) == key && (withName || i != nameIndex))
                        result.Add(key, parts[i]);
            for (int i = 0; i < parts.Count; i++)
                if (parts.GetKey(i) != "Database" && parts.GetKey(i) != "Schema" && (withName || i != nameIndex))
                    result.Add(parts.GetKey(i), parts[i]);
            return result;
        }
    }

    public class DbObjectReference : IDbObjectReference
    {
        public string Name { get; set; }
        public DbObjectType Type { get; set; }
        public IDbObjectModel Object { get; set; }
        public IDbObjectReference Parent { get; set; }
        public string Description { get; set; }
        public object Data { get; set; }
        public ILocation Location { get; set; }

        /// <summary>
        /// The names of the reference's parent chain, outermost first, ending with its own name.
        /// </summary>
        public IList<string> GetFullName()
        {
            List<string> names = new List<string>();
            for (IDbObjectReference reference = this; reference != null; reference = reference.Parent)
                names.Insert(0, reference.Name);
            return names;
        }
    }

    /// <summary>
    /// The references of a model; the string indexer reads and replaces the reference with that description.
    /// </summary>
    public class ModelReferenceCollection : IEnumerable<IDbObjectReference>
    {
        private readonly List<IDbObjectReference> items = new List<IDbObjectReference>();

        public IDbObjectReference this[string description]
        {
            get { return items.FirstOrDefault(r => r.Description == description); }
            set
            {
                items.RemoveAll(r => r.Description == description);
                if (value != null)
                {
                    value.Description = description;
                    items.Add(value);
                }
            }
        }

        public void Add(IDbObjectReference reference)
        {
            items.Add(reference);
        }

        public IEnumerator<IDbObjectReference> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The child models of a model (columns of a table, values of an enum ...).
    /// </summary>
    public class ModelMemberCollection : List<IDbObjectModel>
    {
        public IList<IDbObjectModel> GetMembersOfType(DbObjectType type)
        {
            return this.Where(m => m.Type == type).ToList();
        }
    }

    /// <summary>
    /// Numbered property slots of a model.
    /// </summary>
    public class ModelPropertyBag
    {
        private readonly Dictionary<byte, object> values = new Dictionary<byte, object>();

        public T GetProperty<T>(byte id)
        {
            object value;
            return values.TryGetValue(id, out value) ? (T)value : default(T);
        }

        public void SetProperty(byte id, object value)
        {
            values[id] = value;
        }
    }

    public class DbObjectModel : IDbObjectModel
    {
        protected readonly ModelReferenceCollection references = new ModelReferenceCollection();
        private readonly ModelMemberCollection members = new ModelMemberCollection();
        private readonly List<IDbObjectModel> dependencies = new List<IDbObjectModel>();
        private readonly ModelPropertyBag properties = new ModelPropertyBag();
        private readonly ObjectModelName modelName;
        private string uid;

        public DbObjectModel(ObjectModelName modelName, DbObjectType type, ILocation location)
        {
            this.modelName = modelName ?? new ObjectModelName(null);
            Type = type;
            Location = location;
        }

        public DbObjectModel(DbObjectType type, ILocation location) : this(null, type, location)
        {
        }

        public string Name
        {
            get { return modelName.Name; }
            set { modelName.Name = value; }
        }

        public ObjectModelName ModelName
        {
            get { return modelName; }
        }

        public string UID
        {
            get { return uid ?? modelName.UID; }
            set { uid = value; }
        }

        public string ParentUID
        {
            get { return modelName.ParentUID; }
        }

        public string FullName
        {
            get { return modelName.FullName; }
        }

        public DbObjectType Type { get; private set; }

        public ILocation Location { get; private set; }

        public bool IsSystem { get; set; }

        public IDbObjectReference Parent { get; set; }

        public ModelMemberCollection Members
        {
            get { return members; }
        }

        public ModelPropertyBag Properties
        {
            get { return properties; }
        }

        public IEnumerable<IDbObjectReference> References
        {
            get { return references; }
        }

        /// <summary>
        /// The references the binder could not bind to a model.
        /// </summary>
        public IEnumerable<IDbObjectReference> UnresolvedReferences
        {
            get { return references.Where(r => r.Object == null); }
        }

        public IList<IDbObjectModel> Dependencies
        {
            get { return dependencies; }
        }

        public void AddReference(IDbObjectReference reference)
        {
            references.Add(reference);
        }

        public void AddDependency(IDbObjectModel model)
        {
            if (!dependencies.Contains(model))
                dependencies.Add(model);
        }

        public IList<IDbObjectModel> GetDependencies(DbObjectType type)
        {
            return dependencies.Where(d => d.Type == type).ToList();
        }

        /// <summary>
        /// Whether a reference counts as bound.
        /// </summary>
        protected virtual bool IsReferenceValid(IDbObjectReference reference)
        {
            return reference.Object != null;
        }

        public bool HasInvalidReferences()
        {
            return references.Any(r => !IsReferenceValid(r));
        }

        public override string ToString()
        {
            return UID;
        }
    }
}

namespace Devart.DbForge.DbObjectModels.Extensions
{
    public interface IDbObjectUIDGenerator
    {
        string Generate(NameValueCollection names);
    }

    /// <summary>
    /// Builds a model UID from its name parts: <c>Database[db].Schema[s].Table[t]</c>.
    /// </summary>
    public class DbObjectUIDGenerator : IDbObjectUIDGenerator
    {
        public string Generate(NameValueCollection names)
        {
            return Devart.DbForge.DbObjectModels.PostgreSql.PgSqlDbObjectUIDGenerator.Generate(names);
        }
    }
}
