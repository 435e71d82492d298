using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Devart.Shell;

namespace Devart.DbForge.DbObjectModels
{
    /// <summary>
    /// Marks a type-name constant of a data type helper with the type's default literal, its value
    /// format and its categories.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataTypeAttribute : Attribute
    {
        public DataTypeAttribute(string defaultValue, string valueFormat, params string[] categories)
        {
            DefaultValue = defaultValue;
            ValueFormat = valueFormat;
            Categories = categories ?? new string[0];
        }

        public string DefaultValue { get; private set; }
        public string ValueFormat { get; private set; }
        public string[] Categories { get; private set; }
    }

    /// <summary>
    /// Category names of the data type attributes.
    /// </summary>
    public class DataTypeCategory
    {
        public const string IntegerCategory = "IntegerCategory";
        public const string FloatCategory = "FloatCategory";
        public const string MoneyCategory = "MoneyCategory";
        public const string StringCategory = "StringCategory";
        public const string TextCategory = "TextCategory";
        public const string BlobCategory = "BlobCategory";
        public const string BinaryCategory = "BinaryCategory";
        public const string DateTimeCategory = "DateTimeCategory";
        public const string OtherCategory = "OtherCategory";
    }

    public class DataTypeModel : DbObjectModel, IDataTypeModel
    {
        public DataTypeModel(ObjectModelName modelName, DbObjectType type, ILocation location)
            : base(modelName, type, location)
        {
        }

        public DataTypeModel(DbObjectType type, ILocation location)
            : base(type, location)
        {
        }

        public int? Length { get; set; }
        public int? Precision { get; set; }
        public int? Scale { get; set; }
        public bool IsArray { get; set; }
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }

        /// <summary>
        /// The name parts below the database, e.g. schema and type name.
        /// </summary>
        public IList<string> GetFullName()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < ModelName.Parts.Count; i++)
                if (ModelName.Parts.GetKey(i) != "Database")
                    result.Add(ModelName.Parts[i]);
            return result;
        }

        /// <summary>
        /// Two type models are equal when they name the same type with the same parameters.
        /// </summary>
        public override bool Equals(object obj)
        {
            DataTypeModel other = obj as DataTypeModel;
            return other != null && GetType() == other.GetType() && GetFullName().SequenceEqual(other.GetFullName()) && IsArray == other.IsArray
                && Length == other.Length && Precision == other.Precision && Scale == other.Scale;
        }

        public override int GetHashCode()
        {
            return string.Join(".", GetFullName()).GetHashCode();
        }
    }

    /// <summary>
    /// Base of a server's data type helper: the known type names are the derived class's constants
    /// marked with <see cref="DataTypeAttribute"/>.
    /// </summary>
    public abstract class DataTypeHelper : IDataTypeHelper
    {
        protected readonly Dictionary<string, DataTypeAttribute> typesMap;

        protected DataTypeHelper(IIocContainer container)
        {
            Container = container;
            NameConverter = container.Resolve<ISchemaObjectNameConverter>();
            typesMap = new Dictionary<string, DataTypeAttribute>(StringComparer.OrdinalIgnoreCase);
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DataTypeAttribute attribute = (DataTypeAttribute)Attribute.GetCustomAttribute(field, typeof(DataTypeAttribute));
                if (attribute != null && field.IsLiteral && field.FieldType == typeof(string))
                    typesMap[(string)field.GetRawConstantValue()] = attribute;
            }
        }

        protected IIocContainer Container { get; private set; }

        public ISchemaObjectNameConverter NameConverter { get; private set; }

        /// <summary>
        /// Whether quotes are stripped from a type name before it is looked up.
        /// </summary>
        protected virtual bool ShouldClearQuotesForType
        {
            get { return true; }
        }

        public virtual bool IsSystemType(string typeName)
        {
            return !string.IsNullOrEmpty(typeName) && typesMap.ContainsKey(PrepareName(typeName));
        }

        /// <summary>
        /// Categories of a known type, or null for a type the helper doesn't know.
        /// </summary>
        public IEnumerable<string> GetCategories(string typeName)
        {
            DataTypeAttribute attribute;
            if (string.IsNullOrEmpty(typeName) || !typesMap.TryGetValue(PrepareName(typeName), out attribute))
                return null;
            return attribute.Categories;
        }

        /// <summary>
        /// Creates a type model from its name parts and applies its parameters (length, precision, scale).
        /// </summary>
        public DataTypeModel CreateType(IList<string> fullName, DbObjectType type, IList<string> parameters)
        {
            DataTypeModel model = CreateTypeInternal(fullName, type);
            SetTypeParameters(model, parameters);
            return model;
        }

        /// <summary>
        /// A reference bound to a new model of the named type with its parameters.
        /// </summary>
        public IDbObjectReference CreateTypeReference(string typeName, IList<string> parameters, ILocation location)
        {
            DbObjectType type = IsSystemType(typeName) ? DbObjectType.SystemDataType : DbObjectType.UserDataType;
            return new DbObjectReference
            {
                Name = typeName,
                Type = type,
                Location = location,
                Object = CreateType(new[] { typeName }, type, parameters)
            };
        }

        protected abstract DataTypeModel CreateTypeInternal(IList<string> fullName, DbObjectType type);

        protected virtual void SetTypeParameters(DataTypeModel dataType, IList<string> parameters)
        {
            dataType.Length = GetValue<int?>(null, parameters, 0);
        }

        protected virtual TResult GetValue<TResult>(TResult defaultValue, IList<string> parameters, int index)
        {
            if (IsParametersInvalid(parameters, index))
                return defaultValue;
            Type type = Nullable.GetUnderlyingType(typeof(TResult)) ?? typeof(TResult);
            return (TResult)Convert.ChangeType(parameters[index], type);
        }

        protected static bool IsParametersInvalid(IList<string> parameters, int index)
        {
            return parameters == null || index < 0 || index >= parameters.Count || string.IsNullOrEmpty(parameters[index]);
        }

        private string PrepareName(string typeName)
        {
            if (ShouldClearQuotesForType && typeName.Length > 1 && typeName[0] == '"' && typeName[typeName.Length - 1] == '"')
                return typeName.Substring(1, typeName.Length - 2);
            return typeName;
        }
    }
}
