/*
 * Writes a database object model to XML as one element named after its runtime class, with a Name
 * attribute followed by its properties, members and references.
 */
namespace DbObjectSnapshotSerialization {
    using System.Xml;
    using System.Runtime.CompilerServices;
    using Devart.DbForge;
    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.Snapshot;
    using Devart.DbForge.Snapshot.TypeSerializers;

    internal class DbObjectModelXmlSerializer : DbObjectModelSerializer {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(XmlWriter writer, ISerializationContext context, object o) {
            IDbObjectModel model = (IDbObjectModel)o;

            writer.WriteStartElement(model.GetType().Name);
            // The Name attribute has to be written before the base writers add any child content,
            // because XmlWriter accepts attributes only while the start tag is still open.
            writer.WriteAttributeString("Name", model.Name);

            base.WriteProperties(writer, context, model);
            base.WriteMembers(writer, context, model);
            base.Write(writer, context, model.References, "References", null);

            writer.WriteEndElement();
        }
    }
}
