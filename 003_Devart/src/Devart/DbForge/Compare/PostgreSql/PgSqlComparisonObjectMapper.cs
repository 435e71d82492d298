/*
 * Maps source objects to target objects for a PostgreSQL data comparison, so that objects are
 * matched only within schema pairs included in the schema mapping. PerformMapping first builds a
 * source-to-target schema dictionary, then groups both object lists by schema with
 * DbObjectsToDictionary. Objects in schemas outside the dictionary go to the unmapped lists, and
 * each schema pair that has objects on both sides goes to the base mapper. SchemaMapping has to be
 * assigned before mapping starts, because PerformMapping reads its MappingData. ProcessUniqueKey
 * reorders the keys used for matching, and IsColumnMapable can drop serial columns.
 */
using System;
using System.Collections.Generic;
using Devart.DbForge;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjects.PostgreSql;

namespace Devart.DbForge.Compare.PostgreSql
{
    /// <summary>
    /// Provides the means of mapping between source and target schema objects.
    /// </summary>
    public class PgSqlComparisonObjectMapper : DataComparisonObjectMapper
    {
        #region Fields

        /// <summary>
        /// Backing field for SchemaMapping, which PerformMapping reads on every call.
        /// </summary>
        private ISchemaMapping schemaMapping;

        #endregion

        /// <summary>
        /// Initializes the instance of the <see cref="PgSqlComparisonObjectMapper"/> class.
        /// </summary>
        /// <param name="container">Inversion of control (IoC) container.</param>
        public PgSqlComparisonObjectMapper(Devart.Shell.IIocContainer container) : base(container)
        {
        }

        /// <summary>
        /// Gets or sets the schema mapping.
        /// </summary>
        /// <value><see cref="ISchemaMapping"/></value>
        public ISchemaMapping SchemaMapping
        {
            get { return schemaMapping; }
            set { schemaMapping = value; }
        }

        /// <summary>
        /// Gets a value indicating whether found objects are validated.
        /// </summary>
        protected override bool ShouldValidateWhenFindDbObject
        {
            get { return true; }
        }

        /// <summary>
        ///  Processes the primary key or the unique constraint for a given list of unique keys.
        /// </summary>
        /// <param name="keys">List of indexes to process.</param>
        /// <param name="dbObject">DbObject to process.</param>
        /// <param name="primaryKey">Primary key.</param>
        protected override void ProcessUniqueKey(List<DbIndex> keys, DbObject dbObject, DbIndex primaryKey)
        {
            // The base class fills and orders the key list first, and this method only moves an
            // entry to the front of it afterwards.
            base.ProcessUniqueKey(keys, dbObject, primaryKey);
            // Plain indexes keep the order the base class gave them.
            if (dbObject is PgSqlIndex)
                return;

            PgSqlUniqueKey indexObj = dbObject as PgSqlUniqueKey;
            if (indexObj == null)
                return;
            
            // The owner of a unique key is cast to PgSqlTable, so a key owned by any other kind of
            // object throws InvalidCastException.
            PgSqlTable table = (PgSqlTable)indexObj.OwnerObject;
            // Searches the table for the relational index that backs this unique constraint,
            // matching names by case-sensitive ordinal comparison and stopping at the first match.
            for (int i = 0; i < table.Indexes.Count; i++)
            {
                PgSqlRelationalIndex relationalIndex = table.Indexes[i] as PgSqlRelationalIndex;
                if (relationalIndex != null && relationalIndex.IsUniqueConstraint && string.Equals(relationalIndex.Name, indexObj.Name, StringComparison.Ordinal))
                {
                    // Removing the index before inserting it keeps it from appearing twice; for
                    // example, keys [A, U, B] become [U, A, B], and if U was absent the list grows
                    // to [U, A, B, C].
                    if (keys.Contains(relationalIndex))
                    {
                        keys.Remove(relationalIndex);
                    }
                    keys.Insert(0, relationalIndex);
                    break;
                }
            }
        }

        protected override bool IsColumnMapable(IDbColumn column, out string optionName)
        {
            // Columns of a custom query are always mappable, and no option is reported for them.
            if (column.OwnerObject.ObjectType == "CustomQuery")
            {
                optionName = string.Empty;
                return true;
            }

            // optionName is set before the check so that a column skipped here reports this option
            // as the reason.
            optionName = "IgnoreSerialColumns";
            if (this.Options.GetValue<bool>("IgnoreSerialColumns"))
            {
                string typeName = column.DataType.ToString();
                // Only the exact type names smallserial, serial and bigserial are skipped; other
                // spellings fall through to the base check.
                if (typeName == "smallserial" || typeName == "serial" || typeName == "bigserial")
                {
                    return false;
                }
            }
            // The base call assigns optionName again through its own out parameter.
            return base.IsColumnMapable(column, out optionName);
        }

        protected override void PerformMapping(IList<IDbObject> sourceObjects, IList<IDbObject> targetObjects, bool markIncluded)
        {
            IDictionary<string, string> map = new Dictionary<string, string>();
            foreach (IList<SchemaMappingObject> mapping in this.SchemaMapping.MappingData.SchemasMap.Values)
            {
                // Only the first entry of each mapping list is read; if two lists share a source
                // schema, the one enumerated later sets the target.
                if (mapping[0].Included)
                {
                    map[mapping[0].SourceSchema] = mapping[0].TargetSchema;
                }
            }

            // Source objects are checked against source schema names and target objects against
            // target schema names, and objects in neither set are moved to the unmapped lists at
            // this point.
            Dictionary<string, List<IDbObject>> sourceDictionary = DbObjectsToDictionary(sourceObjects, map.Keys, SourceUnmappedObjects);
            Dictionary<string, List<IDbObject>> targetDictionary = DbObjectsToDictionary(targetObjects, map.Values, TargetUnmappedObjects);

            // A schema pair with objects on one side only sends those objects to that side's
            // unmapped list; for example, with map {public to app} and no target objects in app,
            // every source object in public becomes unmapped and is counted as processed.
            foreach (KeyValuePair<string, string> pair in map)
            {
                List<IDbObject> sourceObjs;
                sourceDictionary.TryGetValue(pair.Key, out sourceObjs);
                List<IDbObject> targetObjs;
                targetDictionary.TryGetValue(pair.Value, out targetObjs);
                if (sourceObjs == null)
                {
                    if (targetObjs != null && targetObjs.Count > 0)
                    {
                        this.TargetUnmappedObjects.AddRange(targetObjs);
                        OnObjectProcessed(targetObjs.Count);
                    }
                }
                else if (targetObjs == null)
                {
                    if (sourceObjs != null && sourceObjs.Count > 0)
                    {
                        this.SourceUnmappedObjects.AddRange(sourceObjs);
                        OnObjectProcessed(sourceObjs.Count);
                    }
                }
                else
                {
                    // The base mapper sees only the objects of this one schema pair, so objects
                    // can never match across schemas.
                    base.PerformMapping(sourceObjs, targetObjs, markIncluded);
                }
            }
        }

        /// <summary>
        /// Groups objects by SchemaName and keeps input order within each group; each element must
        /// be a DbObject or the cast throws. An excluded object is reported as processed
        /// immediately, one at a time.
        /// </summary>
        private Dictionary<string, List<IDbObject>> DbObjectsToDictionary
            (IList<IDbObject> sourceList, ICollection<string> includeSchemaNames, IList<IDbObject> unmappedList)
        {
            var dictionary = new Dictionary<string, List<IDbObject>>();
            for (int count = sourceList.Count, index = 0; index < count; index++)
            {
                DbObject dbObject = (DbObject)sourceList[index];
                if (includeSchemaNames.Contains(dbObject.SchemaName))
                {
                    if (!dictionary.ContainsKey(dbObject.SchemaName))
                    {
                        dictionary.Add(dbObject.SchemaName, new List<IDbObject>());
                    }
                    dictionary[dbObject.SchemaName].Add(dbObject);
                }
                else
                {
                    unmappedList.Add(sourceList[index]);
                    OnObjectProcessed(1);
                }
            }

            return dictionary;
        }
    }
}
