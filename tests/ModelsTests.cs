using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Controllers;
using Devart.DbForge.DbObjectModels.Controllers.PostgreSql;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.PostgreSql;
using Devart.DbForge.Repository;
using Devart.DbForge.Repository.Describe;
using Devart.DbForge.Snapshot;
using Devart.Shell;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Describes a schema the fixture creates, binds it and runs the sync DDL on the server.
    /// </summary>
    public class ModelsFixture : IDisposable
    {
        public readonly string Database = "models_t_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly IocContainer Container = new IocContainer();
        public readonly ObjectRepository Repository;
        public readonly IList<BinderModelInfo> Unresolved;
        public readonly IDataConnectionSupport Support;

        public static IDbConnection Open(string database)
        {
            IDbConnection connection = new PgSqlConnection(TestServer.ConnectionString(database));
            connection.Open();
            return connection;
        }

        public static void Execute(IDbConnection connection, string sql)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        public ModelsFixture()
        {
            using (IDbConnection connection = Open("postgres"))
                Execute(connection, "CREATE DATABASE " + Database);
            using (IDbConnection connection = Open(Database))
                Execute(connection, @"CREATE SCHEMA ms;
CREATE TYPE ms.mood AS ENUM ('sad', 'ok', 'happy');
CREATE TABLE ms.parent (id int PRIMARY KEY, code varchar(10) UNIQUE, v numeric(10,2) CHECK (v > 0), m ms.mood, ts timestamp(0), iv interval day to second(3));
CREATE TABLE ms.child (id serial PRIMARY KEY, parent_id int REFERENCES ms.parent(id), note text);
CREATE INDEX child_note_idx ON ms.child (note);
CREATE FUNCTION ms.trg_fn() RETURNS trigger LANGUAGE plpgsql AS $$BEGIN RETURN NEW; END$$;
CREATE TRIGGER child_trg BEFORE INSERT ON ms.child FOR EACH ROW EXECUTE FUNCTION ms.trg_fn();
CREATE RULE parent_rule AS ON DELETE TO ms.parent WHERE old.id < 0 DO INSTEAD NOTHING;
CREATE TABLE ms.dml_t (id int PRIMARY KEY, i bigint, n numeric(10,2), n2 numeric(2,2), r real, d double precision, b boolean, t text,
  vc varchar(20), bt bytea, ts timestamp, u uuid, j json, vb bit varying(8), arr integer[], ip inet, mo ms.mood, tm time);");

            new Devart.DbForge.LanguageService.PostgreSql.IocModuleRegistration().Register(Container);
            new PgSqlModelIocRegistration().Register(Container);
            new Devart.DbForge.Repository.PostgreSql.IocModuleRegistration().Register(Container);
            new Devart.DbForge.DbObjectModels.Controllers.PostgreSql.IocModuleRegistration().Register(Container);
            Support = new PgSqlDataConnectionSupport { ConnectionString = TestServer.ConnectionString(Database) };
            Repository = Container.Resolve<ServerExecutor>(Support).Describe(Container.Resolve<IObjectMapper>(), Database);
            Unresolved = Container.Resolve<IDbObjectBinder>(Repository, Repository.Get("Database[" + Database + "]")).Bind();
        }

        public T Get<T>(string path)
        {
            return (T)Repository.Get("Database[" + Database + "].Schema[ms]." + path);
        }

        public void Dispose()
        {
            using (IDbConnection connection = Open("postgres"))
                Execute(connection, "DROP DATABASE IF EXISTS " + Database + " WITH (FORCE)");
        }
    }

    public class ModelsTests : IClassFixture<ModelsFixture>
    {
        private readonly ModelsFixture f;

        public ModelsTests(ModelsFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void DescribeFindsObjectsAndBindsReferences()
        {
            Assert.Empty(f.Unresolved);
            PgSqlTableModel parent = f.Get<PgSqlTableModel>("Table[parent]");
            PgSqlTableModel child = f.Get<PgSqlTableModel>("Table[child]");
            Assert.Equal(new[] { "id", "code", "v", "m", "ts", "iv" }, parent.Columns.Select(c => c.Name));

            PgSqlForeignKeyModel fk = child.Constraints.OfType<PgSqlForeignKeyModel>().Single();
            Assert.Same(child.Columns[1], fk.Columns.Single().Object);
            Assert.Contains(fk, parent.Dependencies);
            PgSqlIndexModel parentPk = f.Get<PgSqlIndexModel>("Table[parent].Index[parent_pkey]");
            Assert.Contains(fk, parentPk.RelatedKeys);
            Assert.True(((PgSqlColumnModel)parent.Columns[0]).IsPrimary);

            PgSqlUniqueKeyModel unique = parent.Constraints.OfType<PgSqlUniqueKeyModel>().Single(k => !k.IsPrimary);
            Assert.Same(parent.Columns[1], unique.Columns.Single().Object);
            Assert.Same(f.Get<PgSqlIndexModel>("Table[parent].Index[parent_code_key]"), unique.TargetIndex.Object);
            PgSqlCheckConstraintModel check = parent.Constraints.OfType<PgSqlCheckConstraintModel>().Single();
            Assert.Same(parent.Columns[2], check.Columns.Single().Object);
            Assert.StartsWith("CONSTRAINT parent_v_check CHECK", check.DefinitionText);

            Assert.Same(child, ((PgSqlTriggerModel)child.Triggers.Single()).Target.Object);
            Assert.Same(parent, ((PgSqlRuleModel)parent.Rules.Single()).Target.Object);
            Assert.Single(child.Indexes.Cast<PgSqlIndexModel>(), i => i.Name == "child_note_idx" && !i.RelatedKeys.Any());

            IDbObjectReference mood = ((PgSqlColumnModel)parent.Columns[3]).DataType;
            Assert.Equal(DbObjectType.UserDataType, mood.Type);
            Assert.Equal(new[] { "sad", "ok", "happy" }, f.Get<PgSqlEnumModel>("Name[mood]").Values.Select(v => v.Name));
            PgSqlDataTypeModel ts = (PgSqlDataTypeModel)((PgSqlColumnModel)parent.Columns[4]).DataType.Object;
            Assert.Equal("timestamp without time zone", ts.Name);
            Assert.Equal(0, ts.Precision);
            PgSqlDataTypeModel iv = (PgSqlDataTypeModel)((PgSqlColumnModel)parent.Columns[5]).DataType.Object;
            Assert.Equal("interval day to second", iv.Name);
            Assert.Equal(3, iv.Precision);
        }

        [Fact]
        public void SyncDdlRunsOnServer()
        {
            IDdlProvider ddl = f.Container.Resolve<IDdlProvider>();
            PgSqlActionComposer composer = new PgSqlActionComposer();
            PgSqlTableModel parent = f.Get<PgSqlTableModel>("Table[parent]");
            PgSqlTableModel child = f.Get<PgSqlTableModel>("Table[child]");
            IDbObjectModel trigger = child.Triggers.Single();
            List<IScriptAction> actions = new List<IScriptAction>
            {
                composer.GenerateAction(ActionType.DisableTrigger, trigger, null, null),
                composer.GenerateAction(ActionType.EnableTrigger, trigger, null, null),
                composer.GenerateAction(ActionType.DisableTableTriggers, child, null, null),
                composer.GenerateAction(ActionType.EnableTableTriggers, child, null, null)
            };
            actions.AddRange(composer.GenerateDropActions(trigger, null, null));
            actions.AddRange(composer.GenerateCreateActions(trigger, null, null));
            IDbObjectModel[] keys = { child.Constraints.OfType<PgSqlForeignKeyModel>().Single(), parent.Constraints.OfType<PgSqlCheckConstraintModel>().Single(),
                parent.Constraints.OfType<PgSqlUniqueKeyModel>().Single(k => !k.IsPrimary) };
            foreach (IDbObjectModel key in keys)
                actions.AddRange(composer.GenerateDropActions(key, null, null));
            foreach (IDbObjectModel key in Enumerable.Reverse(keys))
                actions.AddRange(composer.GenerateCreateActions(key, null, null));
            foreach (IDbObjectModel rule in parent.Rules)
                actions.AddRange(composer.GenerateDropActions(rule, null, null).Concat(composer.GenerateCreateActions(rule, null, null)));

            List<string> statements = actions.Select(a => ddl.GenerateDdl(a, null, null)).ToList();
            Assert.Contains("DROP TRIGGER child_trg ON ms.child", statements);
            using (IDbConnection connection = ModelsFixture.Open(f.Database))
            {
                foreach (string statement in statements)
                    ModelsFixture.Execute(connection, statement);
                Assert.ThrowsAny<Exception>(() => ModelsFixture.Execute(connection, "INSERT INTO ms.parent (id, v) VALUES (5, -1)"));
            }
        }

        [Fact]
        public void TableTriggersAreSwitchedWithAll()
        {
            IDdlProvider ddl = f.Container.Resolve<IDdlProvider>();
            PgSqlActionComposer composer = new PgSqlActionComposer();
            PgSqlTableModel child = f.Get<PgSqlTableModel>("Table[child]");
            Assert.Equal("ALTER TABLE ms.child\r\n  DISABLE TRIGGER ALL", ddl.GenerateDdl(composer.GenerateAction(ActionType.DisableTableTriggers, child, null, null), null, null));
            Assert.Equal("ALTER TABLE ms.child\r\n  ENABLE TRIGGER ALL", ddl.GenerateDdl(composer.GenerateAction(ActionType.EnableTableTriggers, child, null, null), null, null));
        }

        [Fact]
        public void DropActionsDropAndUnknownActionIsRefused()
        {
            PgSqlActionComposer composer = new PgSqlActionComposer();
            IDbObjectModel check = f.Get<PgSqlTableModel>("Table[parent]").Constraints.OfType<PgSqlCheckConstraintModel>().Single();
            Assert.Equal(ActionType.Drop, composer.GenerateDropActions(check, null, null).Single().Type);
            Assert.Throws<ArgumentException>(() => f.Container.Resolve<IDdlProvider>().GenerateDdl(new ModelScriptAction(ActionType.EnableTrigger, check), null, null));
        }

        [Fact]
        public void DmlForRowOfManyTypesRunsAndGivesBackTheRow()
        {
            PgSqlTableModel table = f.Get<PgSqlTableModel>("Table[dml_t]");
            IList<IColumnModel> columns = table.Columns.Cast<IColumnModel>().ToList();
            object[] row = { 1, 9000000000L, 12345.67m, 0.25m, 1.5f, 0.1, true, "it's \\ a\nline", "vc", new byte[] { 0, 1, 255 },
                new PgSqlTimeStamp(new DateTime(2024, 2, 29, 13, 45, 30, 123)), new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"), "{\"a\": [1, 2]}",
                new BitArray(new[] { true, false, true }), "{1,2,3}", "192.168.0.1", "happy", PgSqlTime.Parse("12:34:56.123456") };
            string[] expected = { "1", "9000000000", "12345.67", "0.25", "1.5", "0.1", "true", "it's \\ a\nline", "vc", "\\x0001ff",
                "2024-02-29 13:45:30.123", "6f9619ff-8b86-d011-b42d-00c04fc964ff", "{\"a\": [1, 2]}", "101", "{1,2,3}", "192.168.0.1/32", "happy", "12:34:56.123456" };
            DmlGeneratorHelper helper = (DmlGeneratorHelper)f.Container.Resolve<IDmlGeneratorHelper>();
            IList<DmlColumnInfo> dml = helper.CreateDmlColumns(true, columns, null, new List<object[]> { row }, false, false, true, null);
            dml[0].IsConditional = true;
            DmlParameters parameters = DmlGeneratorHelper.CreateDmlParameters(table, f.Support.ServerInformation, true);
            IDmlGenerator generator = f.Container.Resolve<IDmlGenerator>();
            string select = "SELECT " + string.Join(", ", dml.Select(c => c.ColumnName + "::text")) + " FROM ms.dml_t";
            using (IDbConnection connection = ModelsFixture.Open(f.Database))
            {
                IScriptBuilder script = f.Container.Resolve<IScriptBuilder>();
                script.StartTransaction();
                script.ProcessDmlStatement(generator.GenerateInsert(parameters, dml));
                script.Commit();
                Assert.StartsWith("BEGIN;", script.ToString());
                ModelsFixture.Execute(connection, script.ToString());
                Assert.Equal(expected, ReadRow(connection, select));

                object[] changed = (object[])row.Clone();
                changed[7] = "changed";
                changed[3] = -0.5m;
                helper.UpdateValues(true, columns, null, dml, new List<object[]> { changed, row });
                ModelsFixture.Execute(connection, generator.GenerateUpdate(parameters, dml));
                string[] read = ReadRow(connection, select);
                Assert.Equal("changed", read[7]);
                Assert.Equal("-0.50", read[3]);

                ModelsFixture.Execute(connection, generator.GenerateDelete(parameters, dml));
                Assert.Null(ReadRow(connection, select));
            }
        }

        [Fact]
        public void SnapshotIsWrittenAndItsHeaderReadBack()
        {
            StringWriter text = new StringWriter();
            DateTime date = new DateTime(2024, 5, 6, 7, 8, 9);
            using (XmlWriter writer = XmlWriter.Create(text))
                f.Container.Resolve<ISnapshotObjectSerializer>().WriteSnapshot(writer, new SnapshotInfo("127.0.0.1", "15.4", date, f.Database, 1.5f, Guid.Empty),
                    new[] { f.Repository.Get("Database[" + f.Database + "]") });
            Assert.Contains("<PgSqlTableModel Name=\"parent\">", text.ToString());
            Assert.Contains("Description=\"FK_OwnColumn\" Target=\"Database[" + f.Database + "].Schema[ms].Table[child].Column[parent_id]\"", text.ToString());

            ISnapshotInfo info = f.Container.Resolve<ISnapshotObjectReader>().ReadSnapshotInfo(XmlReader.Create(new StringReader(text.ToString())));
            Assert.Equal("127.0.0.1", info.ServerName);
            Assert.Equal("15.4", info.ServerVersion);
            Assert.Equal(date, info.Date);
            Assert.Equal(f.Database, info.DatabaseName);
            Assert.Equal(1.5f, info.SnapshotVersion);
            Assert.Equal(Guid.Empty, info.CategoryId);
        }

        private static string[] ReadRow(IDbConnection connection, string sql)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetString(i)).ToArray();
                }
            }
        }
    }
}
