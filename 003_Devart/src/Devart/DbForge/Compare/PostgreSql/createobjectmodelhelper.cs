/*
 * Builds PostgreSQL object models, for schema comparison, out of metadata reader rows, with one
 * public factory for each object kind. Each factory starts an ObjectModelName with the database
 * name it is given and the row's schema, then adds parts for the object kind. It then constructs
 * the matching model and links it to its parent, target, data type, columns or index through
 * chains of DbObjectReference. The reader must already be on a row and must expose the column
 * names the factory asks for, many of them taken from PgMetadataCommonColumns. The constraint and
 * trigger factories also check which properties the server supports through the location's
 * connection. Private helpers map constraint codes and trigger states and split column-number
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.DbObjectModels.PostgreSql.Describe;

namespace Devart.DbForge.Compare.PostgreSql {
    public static class CreateObjectModelHelper {
        /// <summary>
        /// Constraint type codes as read from the constr_type column; CreateConstraintModel
        /// switches on these values to choose the model class.
        /// </summary>
        public const string CheckConstraint = "c";
        public const string ForeignKey = "f";
        public const string PrimaryKey = "p";
        public const string UniqueKey = "u";
        public const string ExclusionConstraint = "x";

        /// <summary>
        /// Every branch adds the same Name part, so the branches differ only in model class and
        /// object type. Composite and enumerated kinds get their own model classes. Base, domain,
        /// pseudo and range kinds keep System or User type according to is_system_type, and any
        /// other kind gets DbObjectType.Unknown.
        /// </summary>
        public static PgSqlDataTypeModel CreateDataType(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));

            var isSystemType = reader.GetBoolean(reader.GetOrdinal("is_system_type"));
            var type = isSystemType ? DbObjectType.SystemDataType : DbObjectType.UserDataType;
            PgSqlDataTypeModel model;
            switch (FormattedTypeParser.ParseType(reader.GetChar(reader.GetOrdinal("type_type")))) {
                case ServerDataTypeTypes.Base:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlDataTypeModel(name, type, location);
                    break;
                case ServerDataTypeTypes.Composite:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlCompositeTypeModel(name, location);
                    break;
                case ServerDataTypeTypes.Enumerated:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlEnumModel(name, location);
                    break;
                case ServerDataTypeTypes.Domain:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlDataTypeModel(name, type, location);
                    break;
                case ServerDataTypeTypes.Pseudo:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlDataTypeModel(name, type, location);
                    break;
                case ServerDataTypeTypes.Range:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlDataTypeModel(name, type, location);
                    break;
                default:
                    name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
                    model = new PgSqlDataTypeModel(name, DbObjectType.Unknown, location);
                    break;
            }

            model.IsSystemType = isSystemType;
            // Only the Schema type is set on this parent reference, with no name or database
            // chain, unlike the enum value and column factories.
            model.Parent = new DbObjectReference {Type = DbObjectType.Schema};

            return model;
        }

        /// <summary>
        /// An enum value is named like a column of its enum type. The owning type's name goes into
        /// the Name part and the value's own name goes into the Column part.
        /// </summary>
        public static PgSqlEnumValueModel CreateEnumValue(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));
            name.Parts.Add("Name", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.OwnerName)));
            name.Parts.Add("Column", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            var model = new PgSqlEnumValueModel(name, location);
            // column_position is read only when the row has more than three fields. A reader that
            // returns just schema, owner and value name therefore leaves SortPosition as the model
            // sets it.
            if (reader.FieldCount > 3) {
                model.SortPosition = reader.GetInt32(reader.GetOrdinal("column_position"));
            }

            // This chain, UserDataType then Schema then Database, is built from the name parts
            // added above, so it has to come after them.
            model.Parent = new DbObjectReference {
                Type = DbObjectType.UserDataType,
                Name = name.Parts["Name"],
                Parent = new DbObjectReference {
                    Name = name.Parts["Schema"],
                    Type = DbObjectType.Schema,
                    Parent = new DbObjectReference {
                        Type = DbObjectType.Database,
                        Name = databaseName
                    }
                }
            };

            return model;
        }

        /// <summary>
        /// Throws InvalidOperationException for index columns and for unknown relation kinds, so
        /// the caller must send only table, view and composite-type rows here.
        /// </summary>
        public static PgSqlColumnModel CreateColumn(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));

            DbObjectType ownerType;
            var ownerName = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.TableName));
            // owner_type picks the part key for the owner. 'v' uses View and 'r' uses Table. 'c'
            // uses Name, the same key that CreateDataType and CreateEnumValue use for a type, so a
            // composite type's attribute is named like an enum value.
            switch (reader.GetChar(reader.GetOrdinal("owner_type"))) {
                case 'v':
                    name.Parts.Add("View", ownerName);
                    ownerType = DbObjectType.View;
                    break;
                case 'r':
                    name.Parts.Add("Table", ownerName);
                    ownerType = DbObjectType.Table;
                    break;
                case 'i':
                    throw new InvalidOperationException("The column of index resolved in other way, see CreateIndex() method.");
                case 'c':
                    name.Parts.Add("Name", ownerName);
                    ownerType = DbObjectType.UserDataType;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown the kind of relation."));
            }

            name.Parts.Add("Column", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            var model = new PgSqlColumnModel(name, location);
            model.Parent = new DbObjectReference {
                Name = ownerName,
                Type = ownerType
            };

            // Only composite-type owners get a full Schema and Database chain here; table and view
            // parents carry just their name and type.
            if (ownerType == DbObjectType.UserDataType) {
                model.Parent.Parent = new DbObjectReference {
                    Type = DbObjectType.Schema,
                    Name = name.Parts["Schema"],
                    Parent = new DbObjectReference {
                        Type = DbObjectType.Database,
                        Name = databaseName
                    }
                };
            }

            model.Position = reader.GetInt32(reader.GetOrdinal("column_position"));
            // is_not_null is inverted, so true in the row gives Nullable false.
            model.Nullable = !reader.GetBoolean(reader.GetOrdinal("is_not_null"));
            // A generated column is computed by the server.
            model.IsComputed = reader.GetBoolean(reader.GetOrdinal("is_generated"));

            // The parsed type is filled in with dimension count, serial flag and system flag from
            // separate columns before it becomes the reference's Data.
            var type = FormattedTypeParser.Parse(reader.GetString(reader.GetOrdinal("formatedtype")));
            type.Dimensions = reader.GetInt32(reader.GetOrdinal("dimensions_number"));
            type.IsSerial = reader.GetBoolean(reader.GetOrdinal("isSerial"));
            type.IsSystem = reader.GetBoolean(reader.GetOrdinal("is_system_type"));

            DbObjectType dtType;
            // Composite and enumerated types always count as user types, and an Undefined kind
            // becomes Unknown. Every other kind follows type.IsSystem, so IsSystem has to be set
            // from the row before this switch runs.
            switch (FormattedTypeParser.ParseType(reader.GetChar(reader.GetOrdinal("type_type")))) {
                case ServerDataTypeTypes.Composite:
                case ServerDataTypeTypes.Enumerated:
                    dtType = DbObjectType.UserDataType;
                    break;
                case ServerDataTypeTypes.Undefined:
                    dtType = DbObjectType.Unknown;
                    break;
                default:
                    dtType = type.IsSystem ? DbObjectType.SystemDataType : DbObjectType.UserDataType;
                    break;
            }

            model.DataType = new DbObjectReference { Type = dtType, Location = location };
            // The data type's schema comes from schema_type_name, not from the column's own
            // schema, because a column can use a type defined in another schema.
            model.DataType.Parent = new DbObjectReference {
                Type = DbObjectType.Schema,
                Name = reader.GetString(reader.GetOrdinal("schema_type_name")),
                Parent = new DbObjectReference {
                    Type = DbObjectType.Database,
                    Name = databaseName
                }
            };
            // Name is derived by GetName from the same parsed type object that Data holds, after
            // its Dimensions, IsSerial and IsSystem are set.
            model.DataType.Data = type;
            model.DataType.Name = type.GetName();

            // IsAutoIncrement is written only for serial types; other columns keep the model's
            // default.
            if (type.IsSerial) {
                model.IsAutoIncrement = type.IsSerial;
            }

            return model;
        }

        /// <summary>
        /// The model is created before any name part is added because the key of the last part
        /// comes from model.Type. For example, code "f" gives a foreign key model, and that model's
        /// type name becomes the key of the constraint name part. An unknown code throws before
        /// anything else is read.
        /// </summary>
        public static DbObjectModel CreateConstraint(IDataReader reader, IServerLocation location, string databaseName, ISchemaObjectNameConverter converter) {
            ObjectModelName name = new ObjectModelName(converter);
            DbObjectModel model = CreateConstraintModel(reader.GetString(reader.GetOrdinal("constr_type")), name, location);

            name.Parts.Add("Database", databaseName);
            string schemaName = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName));
            string tableName = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.TableName));
            name.Parts.Add("Schema", schemaName);
            name.Parts.Add("Table", tableName);
            name.Parts.Add(DbObjectType.ToString(model.Type, true), reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));
            model.Parent = new DbObjectReference();
            model.Parent.Type = DbObjectType.Table;

            // provider is used below with no null check. Every class that CreateConstraintModel
            // returns must therefore implement IPgSqlConstraintPropertyProvider, or the next line
            // throws NullReferenceException.
            var provider = model as IPgSqlConstraintPropertyProvider;

            provider.Deferrable = reader.GetBoolean(reader.GetOrdinal(PgMetadataCommonColumns.Defferable));
            provider.Deferred = reader.GetBoolean(reader.GetOrdinal(PgMetadataCommonColumns.Deffered));

            provider.DefinitionText = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Definition));

            // Column numbers arrive as text such as "{1,3}", which ExtractNumbers turns into "1"
            // and "3". Each number becomes a Column reference named by that number. Foreign keys
            // tag these references FK_OwnColumn and every other constraint tags them
            // TargetColumns. A NULL value adds no column references.
            if (!reader.IsDBNull(reader.GetOrdinal("column_numbers"))) {
                var targetColumns = ExtractNumbers(reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.ColumnNumbers)));
                string referenceType;
                if (model.Type == DbObjectType.ForeignKey) {
                    referenceType = "FK_OwnColumn";
                } else {
                    referenceType = "TargetColumns";
                }

                for (int i = 0; i < targetColumns.Count; i += 1) {
                    DbObjectReference reference = new DbObjectReference();

                    reference.Description = referenceType;
                    reference.Type = DbObjectType.Column;
                    reference.Name = targetColumns[i];
                    model.AddReference(reference);
                }
            }

            // Foreign keys also get a TargetObject reference to the referenced table. Its Schema
            // and Database parents are built from referenced_table_schema and the given database
            // name.
            if (model.Type == DbObjectType.ForeignKey) {
                DbObjectReference databaseReference = new DbObjectReference();
                databaseReference.Name = databaseName;
                databaseReference.Type = DbObjectType.Database;
                DbObjectReference targetSchemaReference = new DbObjectReference();
                targetSchemaReference.Name = reader.GetString(reader.GetOrdinal("referenced_table_schema"));
                targetSchemaReference.Type = DbObjectType.Schema;
                targetSchemaReference.Parent = databaseReference;
                DbObjectReference targetReference = new DbObjectReference();
                targetReference.Parent = targetSchemaReference;
                targetReference.Description = "TargetObject";
                targetReference.Type = DbObjectType.Table;
                targetReference.Name = reader.GetString(reader.GetOrdinal("referenced_table_name"));

                model.AddReference(targetReference);
            }

            // Every constraint except a check constraint gets a TargetIndex. When the server
            // supports SupportExclusionConstraint, the index's schema, table and name come from
            // the constr_rel_index columns. Otherwise the constraint's own schema and table are
            // used, and model.Name serves as the index name.
            if (model.Type != DbObjectType.CheckConstraint) {
                bool supportExclusionConstraint = location.Connection.ServerInformation.IsPropertySupported("SupportExclusionConstraint");

                DbObjectReference databaseReference = new DbObjectReference();
                databaseReference.Name = databaseName;
                databaseReference.Type = DbObjectType.Database;
                DbObjectReference targetSchemaReference = new DbObjectReference();
                targetSchemaReference.Type = DbObjectType.Schema;
                targetSchemaReference.Name = supportExclusionConstraint ? reader.GetString(reader.GetOrdinal("constr_rel_index_schema")) : schemaName;
                targetSchemaReference.Parent = databaseReference;
                DbObjectReference targetTableReference = new DbObjectReference();
                targetTableReference.Name = supportExclusionConstraint ? reader.GetString(reader.GetOrdinal("constr_rel_index_table")) : tableName;
                targetTableReference.Type = DbObjectType.Table;
                targetTableReference.Parent = targetSchemaReference;
                DbObjectReference indexReference = new DbObjectReference();
                indexReference.Type = DbObjectType.Index;
                indexReference.Name = supportExclusionConstraint ? reader.GetString(reader.GetOrdinal("constr_rel_index")) : model.Name;
                indexReference.Parent = targetTableReference;

                provider.TargetIndex = indexReference;
            }

            return model;
        }

        /// <summary>
        /// Unlike the other factories, this one reads its columns by literal names and reads
        /// column_numbers as a short array rather than as text.
        /// </summary>
        public static PgSqlIndexModel CreateIndex(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            ObjectModelName name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal("schema_name")));
            name.Parts.Add("Table", reader.GetString(reader.GetOrdinal("table_name")));
            name.Parts.Add("Index", reader.GetString(reader.GetOrdinal("object_name")));

            PgSqlIndexModel model = new PgSqlIndexModel(name, location);

            model.IsUnique = reader.GetBoolean(reader.GetOrdinal("is_unique"));
            model.IsPrimary = reader.GetBoolean(reader.GetOrdinal("is_primary"));
            model.DefinitionText = reader.GetString(reader.GetOrdinal("definition"));
            // The Table parent is left without a name; only its Schema and Database ancestors are
            // named.
            model.Parent = new DbObjectReference {
                Type = DbObjectType.Table,
                Parent = new DbObjectReference {
                    Type = DbObjectType.Schema,
                    Name = name.Parts["Schema"],
                    Parent = new DbObjectReference {
                        Type = DbObjectType.Database,
                        Name = databaseName
                    }
                }
            };

            int columnNumbersIndex = reader.GetOrdinal("column_numbers");
            if (!reader.IsDBNull(columnNumbersIndex)) {
                // The cast requires the reader to return an Int16 array for this column; any other
                // value type makes it throw InvalidCastException.
                var targetColumns = (Int16[])(reader.GetValue(columnNumbersIndex));
                for (int i = 0; i < targetColumns.Length; i++) {
                    // Scanning stops at the first negative entry, so {1, 2, -1, 3} yields column
                    // references "1" and "2" only.
                    if (targetColumns[i] < 0) {
                        break;
                    }

                    DbObjectReference reference = new DbObjectReference();
                    reference.Description = "TargetColumns";
                    reference.Type = DbObjectType.Column;
                    reference.Name = targetColumns[i].ToString();
                    model.AddReference(reference);
                }
            }

            return model;
        }


        /// <summary>
        /// The schema's own name is read from object_name, and its Parent reference carries only
        /// the Database type.
        /// </summary>
        public static PgSqlSchemaModel CreateSchema(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            var model = new PgSqlSchemaModel(name, location);
            model.Parent = new DbObjectReference();
            model.Parent.Type = DbObjectType.Database;

            return model;
        }

        /// <summary>
        /// Needs no reader, because the name has only the Database part.
        /// </summary>
        public static PgSqlDatabaseModel CreateDatabase(string databaseName, ILocation location, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);

            return new PgSqlDatabaseModel(name, location);
        }

        /// <summary>
        /// The table name is read from object_name, and the Parent reference carries only the
        /// Schema type.
        /// </summary>
        public static PgSqlTableModel CreateTable(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));
            name.Parts.Add("Table", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            var model = new PgSqlTableModel(name, location);
            model.Parent = new DbObjectReference();
            model.Parent.Type = DbObjectType.Schema;

            return model;
        }

        /// <summary>
        /// The trigger name has no Table part. The target table's name is appended to UID at the
        /// end, so triggers with the same name on different tables of one schema get different
        /// UIDs.
        /// </summary>
        public static PgSqlTriggerModel CreateTrigger(IDataReader reader, IServerLocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));
            name.Parts.Add("Trigger", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            PgSqlTriggerModel model = new PgSqlTriggerModel(name, location);

            model.Parent = new DbObjectReference();
            model.Parent.Type = DbObjectType.Schema;
            model.Target = new DbObjectReference();
            // An enabled value that GetTriggerFireMode does not know makes it throw
            // ArgumentException.
            model.FireMode = GetTriggerFireMode(reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Enabled)));
            model.Deferrable = reader.GetBoolean(reader.GetOrdinal(PgMetadataCommonColumns.Defferable));
            model.InitialyDeferred = reader.GetBoolean(reader.GetOrdinal(PgMetadataCommonColumns.Deffered));

            // internal is read only when the server supports TriggerSource. A trigger that is not
            // internal is marked as a constraint trigger; otherwise IsConstraintTrigger keeps its
            // default.
            if (location.Connection.ServerInformation.IsPropertySupported("TriggerSource")) {
                model.IsConstraintTrigger = !reader.GetBoolean(reader.GetOrdinal("internal"));
            }

            string type = reader.GetString(reader.GetOrdinal("tabletype"));
            // A tabletype of "v" or "V" gives a View target; any other value is treated as Table.
            model.Target.Type = type.Equals("v", StringComparison.OrdinalIgnoreCase) ? DbObjectType.View : DbObjectType.Table;

            DbObjectReference databaseReference = new DbObjectReference();
            databaseReference.Type = DbObjectType.Database;
            databaseReference.Name = databaseName;
            DbObjectReference schemaReference = new DbObjectReference();
            schemaReference.Type = DbObjectType.Schema;
            schemaReference.Name = name.Parts["Schema"];
            schemaReference.Parent = databaseReference;
            model.Target.Name = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.TableName));
            model.Target.Parent = schemaReference;
            // This must come after Target.Name is set. For example, UID "s.trg" with target
            // "orders" becomes "s.trg:orders".
            model.UID += ":" + model.Target.Name;

            return model;
        }

        /// <summary>
        /// The rule's table and schema parts feed a Target chain that ends in Database; unlike most
        /// factories here, this one sets no Parent.
        /// </summary>
        public static PgSqlRuleModel CreateRule(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));
            name.Parts.Add("Table", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.TableName)));
            name.Parts.Add("Rule", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            var model = new PgSqlRuleModel(name, location) {
                Target = new DbObjectReference {
                    Type = DbObjectType.Table,
                    Name = name.Parts["Table"],
                    Parent = new DbObjectReference {
                        Type = DbObjectType.Schema,
                        Name = name.Parts["Schema"],
                        Parent = new DbObjectReference {
                            Type = DbObjectType.Database,
                            Name = databaseName
                        }
                    }
                }
            };

            model.DefinitionText = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Definition));

            return model;
        }

        /// <summary>
        /// The function is named only by schema and object_name. Its Parent carries just the Schema
        /// type, and definition supplies its text.
        /// </summary>
        public static PgSqlFunctionModel CreateFunction(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));
            name.Parts.Add("Function", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Name)));

            var model = new PgSqlFunctionModel(name, location);
            model.Parent = new DbObjectReference();
            model.Parent.Type = DbObjectType.Schema;
            model.DefinitionText = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Definition));

            return model;
        }

        /// <summary>
        /// The view name comes from view_name rather than object_name, and owner_name becomes an
        /// OwnerObject reference of type User.
        /// </summary>
        public static PgSqlViewModel CreateView(IDataReader reader, ILocation location, string databaseName, ISchemaObjectNameConverter converter) {
            var name = new ObjectModelName(converter);

            name.Parts.Add("Database", databaseName);
            name.Parts.Add("Schema", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.SchemaName)));
            name.Parts.Add("View", reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.ViewName)));

            var model = new PgSqlViewModel(name, location);
            model.Parent = new DbObjectReference();
            model.Parent.Type = DbObjectType.Schema;
            model.DefinitionText = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Definition));
            model.OwnerObject = new DbObjectReference();
            model.OwnerObject.Type = DbObjectType.User;
            model.OwnerObject.Name = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.OwnerName));

            return model;
        }

        /// <summary>
        /// The match is exact and case-sensitive against the one-letter constants; any other code
        /// throws ArgumentException.
        /// </summary>
        private static DbObjectModel CreateConstraintModel(string constraintType, ObjectModelName nameObject, ILocation location) {
            switch (constraintType) {
                case CheckConstraint:
                    return new PgSqlCheckConstraintModel(nameObject, location);
                case ForeignKey:
                    return new PgSqlForeignKeyModel(nameObject, location);
                case PrimaryKey:
                case UniqueKey:
                    // "p" and "u" share the unique key model class, and IsPrimary tells them
                    // apart.
                    PgSqlUniqueKeyModel model = new PgSqlUniqueKeyModel(nameObject, location);

                    model.IsPrimary = constraintType == PrimaryKey;
                    return model;
                case ExclusionConstraint:
                    PgSqlExclusionConstraintModel exModel = new PgSqlExclusionConstraintModel(nameObject, location);

                    return exModel;
                default:
                    throw new ArgumentException(string.Format("There is no such constrain type {0}", constraintType));
            }
        }

        /// <summary>
        /// The match is case-sensitive: "O" gives Origin, "D" Disabled, "R" Replica and "A" Always.
        /// Anything else, including lowercase letters, throws ArgumentException.
        /// </summary>
        private static TriggerFireMode GetTriggerFireMode(string state) {
            switch (state) {
                case "O":
                    return TriggerFireMode.Origin;
                case "D":
                    return TriggerFireMode.Disabled;
                case "R":
                    return TriggerFireMode.Replica;
                case "A":
                    return TriggerFireMode.Always;
                default:
                    throw new ArgumentException(string.Format("Unknown trigger fire mode: {0}", state));
            }
        }

        /// <summary>
        /// Splits the text into its runs of digits, so "{1,3}" gives "1" and "3". Non-digits,
        /// including a minus sign, only act as separators, so "-2" gives "2". A run still open at
        /// the end of the text is added too.
        /// </summary>
        private static IList<string> ExtractNumbers(string source) {
            IList<string> numbers = new List<string>();
            StringBuilder digits = new StringBuilder();

            for (int i = 0; i < source.Length; i++) {
                char ch = source[i];
                // Char.IsNumber accepts any Unicode numeric character, not only ASCII digits 0 to
                // 9.
                if (Char.IsNumber(ch)) {
                    digits.Append(ch);
                } else if (digits.Length > 0) {
                    numbers.Add(digits.ToString());
                    // Setting Length to zero empties the builder so it can collect the next run.
                    digits.Length = 0;
                }
            }
            if (digits.Length > 0)
                numbers.Add(digits.ToString());

            return numbers;
        }
    }
}
