/*
 * Models a PostgreSQL schema, loaded from XML, a catalog row or a clone. Its name decides whether
 * it is a system schema, and GetDdlText returns the text built by GetSchemaDdlText. Equality is by
 * reference.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;

using Devart.DbForge;
using Devart.Shell;


namespace Devart.DbForge.DbObjects.PostgreSql
{
  public partial class PgSqlSchema : DbObject
  {
    public PgSqlSchema(IIocContainer container, XmlReader reader, DbObject owner)
      : base(container, string.Empty, owner.Name, string.Empty, null, owner.ServerInformation)
    {
      // The owner is set as the database before ReadXml runs.
      Database = owner;
      ReadXml(reader);
    }

    public PgSqlSchema(IIocContainer container, string name, string owner, string principalName, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, owner, string.Empty, connectionSupport, serverInformation)
    {
      // The system check is an exact match against SystemSchemas (PostgreSQL names are case
      // sensitive); any schema whose name starts with the reserved "pg_" prefix is also a system
      // schema.
      IsSystem = Array.IndexOf<string>(SystemSchemas, name) >= 0 || (name != null && name.StartsWith("pg_", StringComparison.Ordinal));
    }

    public static string[] SystemSchemas = new string[]{
       "information_schema", "pg_catalog", "pg_toast"};

    public override string ObjectType
    {
      get { return "Schema"; }
    }


    public override bool Equals(object obj)
    {
      return this == obj;
    }

    public override IDbObject CloneTo(IDbObject destinationObject)
    {
      // The clone gets an empty principal name, and the constructor recomputes IsSystem from the
      // name.
      PgSqlSchema destinationSchema = new PgSqlSchema(Container, Name, Owner, string.Empty, ConnectionSupport, ServerInformation);
      this.CopyTo(destinationSchema, true);
      return destinationSchema;
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      PgSqlSchema dest = (PgSqlSchema)o;
    }

    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
    {
      base.InitializeFromReader(reader, isReaderComplex);
      Name = reader.GetString(reader.GetOrdinal("name"));
      // A missing schema_id falls back to 0.
      int objectId = SafeGetValue(reader, "schema_id", 0);
      ObjectId = objectId;
    }

    public override string GetDdlText(IOptionGroup options, IServerInformation serverInformation)
    {
      StringBuilder resultSb = new StringBuilder(GetSchemaDdlText(options, serverInformation));
      return resultSb.ToString();
    }
  }
}
