/*
 * Writes database object models as XML snapshot elements. The PostgreSQL snapshot serializer
 * registers DbObjectModelTypeSerializer for DbObjectModel when it is constructed. Each model
 * becomes one element carrying a Name attribute, then its properties, its members and a References
 * collection.
 */
using System.Xml;
using System.Collections;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.Snapshot;
using Devart.DbForge.Snapshot.TypeSerializers;
using SnapshotTypeSerializers;

namespace Devart.DbForge.Snapshot.PostgreSql
{
	public class PgSnapshotObjectSerializer : SnapshotObjectSerializer
	{
		public PgSnapshotObjectSerializer(Devart.Shell.IIocContainer container)
			: base(container)
		{
			Register<DbObjectModel>(new DbObjectModelTypeSerializer());
		}
	}
}
namespace SnapshotTypeSerializers
{
	class DbObjectModelTypeSerializer : DbObjectModelSerializer
	{
		public override void Write(XmlWriter writer, ISerializationContext serializeInfo, object value)
		{
			// The cast throws InvalidCastException if value is not an IDbObjectModel.
			Save(writer, serializeInfo, (IDbObjectModel)value);
		}
		#region Private Methods

		void Save(XmlWriter writer, ISerializationContext serializeInfo, IDbObjectModel model)
		{
			// The element is named after the runtime class, for example PgSqlTableModel, not after
			// the declared type.
			writer.WriteStartElement(model.GetType().Name);
			// XmlWriter only accepts attributes before child content, so Name has to be written
			// before the properties and members.
			writer.WriteAttributeString("Name", model.Name);
			WriteProperties(writer, serializeInfo, model);
			WriteMembers(writer, serializeInfo, model);
			Write(writer, serializeInfo, (IEnumerable)model.References, "References", null);
			writer.WriteEndElement();
		}

		#endregion
	}
}
