using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Serialize;
using Devart.DbForge.Snapshot.TypeSerializers;
using Devart.Shell;

namespace Devart.DbForge.Snapshot
{
    /// <summary>
    /// Header of a snapshot file: where and when the database was described.
    /// </summary>
    public interface ISnapshotInfo
    {
        string ServerName { get; }
        string ServerVersion { get; }
        DateTime Date { get; }
        string DatabaseName { get; }
        float SnapshotVersion { get; }
        Guid CategoryId { get; }
    }

    public class SnapshotInfo : ISnapshotInfo
    {
        public SnapshotInfo(string serverName, string serverVersion, DateTime date, string databaseName, float snapshotVersion, Guid categoryId)
        {
            ServerName = serverName;
            ServerVersion = serverVersion;
            Date = date;
            DatabaseName = databaseName;
            SnapshotVersion = snapshotVersion;
            CategoryId = categoryId;
        }

        public string ServerName { get; private set; }
        public string ServerVersion { get; private set; }
        public DateTime Date { get; private set; }
        public string DatabaseName { get; private set; }
        public float SnapshotVersion { get; private set; }
        public Guid CategoryId { get; private set; }
    }

    public interface ISnapshotObjectReader
    {
        ISnapshotInfo ReadSnapshotInfo(XmlReader xmlReader);
        IDbObjectModel Read(XmlReader xmlReader);
    }

    /// <summary>
    /// Writes nested values through the serializer registered for their type.
    /// </summary>
    public interface ISerializationContext
    {
        void Write(XmlWriter writer, object value);
    }

    public interface ISnapshotObjectSerializer
    {
        /// <summary>
        /// Writes the snapshot: the header elements in the order the reader takes them, then the models.
        /// </summary>
        void WriteSnapshot(XmlWriter writer, ISnapshotInfo info, IEnumerable<IDbObjectModel> models);
    }

    /// <summary>
    /// Writes models to a snapshot with the type serializer registered for the model's class or its
    /// nearest base class.
    /// </summary>
    public class SnapshotObjectSerializer : ISnapshotObjectSerializer, ISerializationContext
    {
        private readonly Dictionary<Type, ITypeSerializer> serializers = new Dictionary<Type, ITypeSerializer>();

        public SnapshotObjectSerializer(IIocContainer container)
        {
            Container = container;
        }

        protected IIocContainer Container { get; private set; }

        protected void Register<T>(ITypeSerializer serializer)
        {
            serializers[typeof(T)] = serializer;
        }

        public void WriteSnapshot(XmlWriter writer, ISnapshotInfo info, IEnumerable<IDbObjectModel> models)
        {
            writer.WriteStartElement("Snapshot");
            writer.WriteElementString("ServerName", info.ServerName);
            writer.WriteElementString("ServerVersion", info.ServerVersion);
            writer.WriteElementString("Date", info.Date.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteElementString("DatabaseName", info.DatabaseName);
            writer.WriteElementString("SnapshotVersion", info.SnapshotVersion.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("CategoryId", info.CategoryId == Guid.Empty ? string.Empty : info.CategoryId.ToString());
            writer.WriteStartElement("Objects");
            foreach (IDbObjectModel model in models)
                Write(writer, model);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void Write(XmlWriter writer, object value)
        {
            for (Type type = value.GetType(); type != null; type = type.BaseType)
            {
                ITypeSerializer serializer;
                if (serializers.TryGetValue(type, out serializer))
                {
                    serializer.Write(writer, this, value);
                    return;
                }
            }
            throw new NotSupportedException(string.Format("No snapshot serializer for {0}", value.GetType()));
        }
    }
}

namespace Devart.DbForge.Snapshot.TypeSerializers
{
    public interface ITypeSerializer
    {
        void Write(XmlWriter writer, ISerializationContext serializeInfo, object value);
    }

    /// <summary>
    /// Pieces of a model's snapshot element: its [SnapshotSerializable] properties, its members and
    /// its references.
    /// </summary>
    public abstract class DbObjectModelSerializer : ITypeSerializer
    {
        public abstract void Write(XmlWriter writer, ISerializationContext serializeInfo, object value);

        protected void WriteProperties(XmlWriter writer, ISerializationContext serializeInfo, IDbObjectModel model)
        {
            foreach (PropertyInfo property in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.IsDefined(typeof(SnapshotSerializableAttribute), true) || property.GetIndexParameters().Length > 0)
                    continue;
                object value = property.GetValue(model, null);
                if (value != null)
                    writer.WriteElementString(property.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        protected void WriteMembers(XmlWriter writer, ISerializationContext serializeInfo, IDbObjectModel model)
        {
            Write(writer, serializeInfo, model.Members, "Members", null);
        }

        /// <summary>
        /// Writes the items inside an element of the given name; a reference is written as an element
        /// (itemName, or "Reference") with its kind, name, description and the UID of the bound model.
        /// </summary>
        protected void Write(XmlWriter writer, ISerializationContext serializeInfo, IEnumerable items, string elementName, string itemName)
        {
            writer.WriteStartElement(elementName);
            foreach (object item in items)
            {
                IDbObjectReference reference = item as IDbObjectReference;
                if (reference == null)
                {
                    serializeInfo.Write(writer, item);
                    continue;
                }
                writer.WriteStartElement(itemName ?? "Reference");
                if (reference.Type != null)
                    writer.WriteAttributeString("Type", reference.Type.ToString());
                writer.WriteAttributeString("Name", reference.Name);
                if (reference.Description != null)
                    writer.WriteAttributeString("Description", reference.Description);
                if (reference.Object != null)
                    writer.WriteAttributeString("Target", reference.Object.UID);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
