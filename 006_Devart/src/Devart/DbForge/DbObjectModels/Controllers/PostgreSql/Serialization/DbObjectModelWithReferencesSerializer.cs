/*
 * Writes a database object model as one XML element named after its runtime type, holding its
 * name, properties, members and references in that order.
 */
using System.Xml;
using Devart.DbForge;
using Devart.DbForge.Snapshot;
using Devart.DbForge.Snapshot.TypeSerializers;

namespace Devart.DbForge.DbObjectModels.Controllers.PostgreSql.Serialization
{
    internal class DbObjectModelWithReferencesSerializer : DbObjectModelSerializer
    {
        public override void Write(XmlWriter xmlWriter, ISerializationContext context, object value)
        {
            IDbObjectModel model = (IDbObjectModel)value;
            xmlWriter.WriteStartElement(model.GetType().Name);
            // The attribute must come before any child content, since XmlWriter rejects attributes
            // once element content has begun.
            xmlWriter.WriteAttributeString("Name", model.Name);
            this.WriteProperties(xmlWriter, context, model);
            this.WriteMembers(xmlWriter, context, model);
            // References are written last through the base overload under the name "References".
            base.Write(xmlWriter, context, model.References, "References", null);
            xmlWriter.WriteEndElement();
        }
    }
}
