/*
 * Models a PostgreSQL view loaded from a data reader, from XML or from a model, holding its
 * definition text, dates, encryption flag and lazily created index and constraint collections. The
 * schema groups "Column", "Index" and "IndexColumn" are tracked through the Filled flags of those
 * collections. Index loading starts in ReadIndexes, whose reader callback hands rows to
 * InternalCreateSchemaObjects under "Index"; CreateSchemaObjects turns such rows into
 * PgSqlRelationalIndex objects. The nativeProps flag is raised during reader and schema loads so
 * that column changes and encryption updates made then do not empty the definition through
 * ClearDefinitionPart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.Utils;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql {
  /// <summary>
  /// Represents a view.
  /// </summary>
  public partial class PgSqlView: DbView {

    /// <summary>
    /// Set through SetSourceText together with Sql; emptied by ClearDefinitionPart when columns
    /// change or IsEncrypted is set outside a native load.
    /// </summary>
    private string definition;
    private DateTime createDate;
    /// <summary>
    /// Exposed as PositionMap; CopyTo gives the target its own array copy.
    /// </summary>
    private int[] statementOffsets = null;
    /// <summary>
    /// Read by GetSource as start/end pairs of ranges to lowercase; a 0,0 pair ends the list early.
    /// </summary>
    private int[] ignoreCaseOffsets = null;
    private DateTime modifyDate;
    private bool isEncrypted = false;
    private DbIndexCollection indexes;
    private DbObjectCollection constraints;
    /// <summary>
    /// True while InitializeFromReader or CreateSchemaObjects runs; while true, ClearDefinitionPart
    /// leaves the definition alone.
    /// </summary>
    private bool nativeProps;

    #region Private Variables
    private bool isUnique = false;
    #endregion

    /// <summary>
    /// The owner must not be null, since its Name and ServerInformation feed the base call;
    /// Database is set before ReadXml runs.
    /// </summary>
    public PgSqlView(IIocContainer container, XmlReader reader, DbObject owner)
        : base(container, string.Empty, owner.Name, string.Empty, null, owner.ServerInformation) {
      Database = owner;
      ReadXml(reader);
    }

    public PgSqlView(IIocContainer container, string viewName, string owner, string schema, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
        : base(container, viewName, owner, schema, connectionSupport, serverInformation) {
      // Any column change now empties the definition; the reader constructor chains here and
      // subscribes too, while the XML and model constructors do not.
      Columns.ColumnsChanged += new EventHandler(Columns_ColumnsChanged);
    }

    public PgSqlView(IIocContainer container, ViewModel viewModel, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
        : base(container, viewModel.Name, string.Empty, string.Empty, connectionSupport, serverInformation) {
      // Owner and schema are passed empty; name and other data come from the model.
      base.InitializeFromModel(viewModel);
    }

    /// <summary>
    /// connectionSupport must not be null, because its ServerInformation is read in the chained
    /// call.
    /// </summary>
    public PgSqlView(IIocContainer container, IDataReader reader, IDataConnectionSupport connectionSupport, bool isReaderComplex)
        : this(container, string.Empty, string.Empty, string.Empty, connectionSupport, connectionSupport.ServerInformation) {
      InitializeFromReader(reader, isReaderComplex);
    }

    #region SetGroupDescribed
    /// <summary>
    /// Returned by GetSchemaInfoGroups for every option group; "IndexColumn" can only be marked
    /// described after "Index".
    /// </summary>
    private static readonly string[] SchemaInfoAdditionalGroups = new string[3] { "Column", "Index", "IndexColumn" };

    protected override void DeserializeColumn(IIocContainer container, XmlReader reader, IList list, DbObject owner) {
      // Uses the table deserializer, so view columns are read from XML the same way as table
      // columns.
      PgSqlTable.DeserializeColumnObject(container, reader, list, owner);
    }

    /// <summary>
    /// Sets Filled on the matching collection and then always passes the call to base; unknown
    /// group names reach only base.
    /// </summary>
    public override void SetGroupDescribed(string groupName, bool value) {
      switch (groupName) {
        case "Column":
          Columns.Filled = value;
          break;
        case "Index":
          Indexes.Filled = value;
          break;
        case "IndexColumn":
          // Marking index columns described before indexes throws, while clearing the flag is
          // allowed at any time.
          if (value && !IsGroupDescribed("Index"))
            throw new InvalidOperationException("Cannot describe columns for undescribed Index");
          foreach (DbIndex index in Indexes)
            index.Columns.Filled = value;
          break;
      }
      base.SetGroupDescribed(groupName, value);
    }

    /// <summary>
    /// For "IndexColumn" the result is true only when indexes are filled and every index has its
    /// columns filled; with indexes filled and no indexes at all it is true.
    /// </summary>
    public override bool IsGroupDescribed(string groupName) {
      switch (groupName) {
        case "Column":
          return Columns.Filled;
        case "Index":
          return Indexes.Filled;
        case "IndexColumn":
          if (!IsGroupDescribed("Index"))
            return false;
          foreach (DbIndex index in Indexes)
            if (!index.Columns.Filled)
              return false;
          return true;
        default:
          return base.IsGroupDescribed(groupName);
      }
    }
    #endregion SetGroupDescribed

    #region GetSchemaInfoGroups
    /// <summary>
    /// The option group is ignored; the same shared array is returned each time.
    /// </summary>
    public override string[] GetSchemaInfoGroups(IOptionGroup optionGroup) {
      return SchemaInfoAdditionalGroups;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the date the view was created.
    /// </summary>
    [ReadOnly(true)]
    public DateTime CreateDate {
      get { return createDate; }
      set { createDate = value; }
    }

    /// <summary>
    /// Gets the time that the view was last modified.
    /// </summary>
    [ReadOnly(true)]
    public DateTime ModifyDate {
      get { return modifyDate; }
      set { modifyDate = value; }
    }

    /// <summary>
    /// Returns a collection of DbObject's that represent data constraints belonging to current PgSqlView.
    /// </summary>
    [Browsable(false)]
    public override DbObjectCollection Constraints {
      get {
        // Created on first access, so callers never see null.
        if (constraints == null)
          constraints = new DbObjectCollection(this, "Constraints", null);
        return constraints;
      }
    }

    /// <summary>
    /// Gets the definition of the view.
    /// </summary>
    [Browsable(false)]
    public string DefinitionText {
      get { return definition; }
    }

    [Browsable(false)]
    public override DbIndexCollection Indexes {
      get {
        // Created on first access with ReadIndexes as its loader callback.
        if (indexes == null)
          indexes = new DbIndexCollection(this, ReadIndexes);
        return indexes;
      }
    }

    [Browsable(false)]
    public override bool IsNotCreated {
      get { return base.IsNotCreated; }
      set {
        // Propagates only on a real change; each index gets the same flag, and reading Indexes
        // here may create the collection.
        if (IsNotCreated != value) {
          base.IsNotCreated = value;
          foreach (DbIndex idx in (CollectionBase)Indexes)
            idx.IsNotCreated = value;
        }
      }
    }

    [Browsable(false)]
    internal int[] PositionMap {
      get {
        // Returns the internal array itself, not a copy, so callers can change it.
        return statementOffsets;
      }
    }
    #endregion Public Properties

    #region Internal Methods
    /// <summary>
    /// used to initialize PgSqlView from IDataReader
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="isReaderComplex"></param>
    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex) {
      // IsGeneralDescribed is lowered during the read, and nativeProps keeps the definition from
      // being cleared by changes made here; both dates fall back to DateTime.MinValue through
      // SafeGetValue.
      base.InitializeFromReader(reader, isReaderComplex);
      IsGeneralDescribed = false;

      nativeProps = true;
      try {
        Name = (string)reader["table_name"];
        ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));
        SchemaName = (string)reader["schema_name"];
        createDate = SafeGetValue(reader, "create_date", DateTime.MinValue);
        modifyDate = SafeGetValue(reader, "modify_date", DateTime.MinValue);

        IsSystem = (bool)reader["is_system_view"];

        object encVal = reader["encrypted"];
        // A DBNull encrypted value counts as not encrypted.
        isEncrypted = encVal == DBNull.Value ? false : (bool)reader["encrypted"];

        // For a simple reader this returns early: finally still resets nativeProps, but
        // IsGeneralDescribed stays false because the last line is skipped.
        if (!isReaderComplex)
          return;

        checkOption = (bool)reader["with_check_option"];
      } finally {
        nativeProps = false;
      }
      // Only a complex reader, which also supplied with_check_option, marks the view fully
      // described.
      IsGeneralDescribed = isReaderComplex;
    }

    public override bool Equals(object obj) {
      if (!base.Equals(obj))
        return false;

      // Beyond base equality, views differ when their ModifyDate differs; the cast assumes base
      // equality already implies a PgSqlView.
      return ModifyDate.Equals(((PgSqlView)obj).ModifyDate);
    }

    public override int GetHashCode() {
      // ModifyDate is left out of the hash, which keeps equal objects hashing alike.
      return base.GetHashCode();
    }

    /// <summary>
    /// Copies scalar fields and gives the target fresh copies of the offset arrays; when a source
    /// array is null the target keeps whatever array it had.
    /// </summary>
    public override void CopyTo(DbObject o, bool copyOwner) {
      base.CopyTo(o, copyOwner);

      PgSqlView targetView = (PgSqlView)o;
      targetView.modifyDate = modifyDate;
      targetView.createDate = createDate;
      targetView.isEncrypted = isEncrypted;
      targetView.definition = definition;
      targetView.isUnique = isUnique;
      if (statementOffsets != null) {
        targetView.statementOffsets = new int[statementOffsets.Length];
        statementOffsets.CopyTo(targetView.statementOffsets, 0);
      }

      if (ignoreCaseOffsets != null) {
        targetView.ignoreCaseOffsets = new int[ignoreCaseOffsets.Length];
        ignoreCaseOffsets.CopyTo(targetView.ignoreCaseOffsets, 0);
      }

      // Only indexes are copied here; triggers are left to the base copy.
      CopyIndexes(targetView);
    }

    /// <summary>
    /// Sql is appended right after " AS" with no separator, so with FullName "public.v" and Sql "
    /// SELECT 1" the result is "CREATE VIEW public.v AS SELECT 1"; options and serverInformation
    /// are not used.
    /// </summary>
    public override string GetDdlText(IOptionGroup options, IServerInformation serverInformation) {
      StringBuilder result = new StringBuilder();
      result.Append("CREATE VIEW ").Append(FullName).Append(" AS").Append(Sql);
      return result.ToString();
    }

    public override void ResetDescribe() {
      // After base resets, indexes and triggers are marked as not filled.
      base.ResetDescribe();
      Indexes.Filled = false;
      Triggers.Filled = false;
    }

    /// <summary>
    /// Reads only name, schema and modify date, the values Equals here adds to the base comparison.
    /// </summary>
    public override void InitializeFromReaderForEquals(IDataReader reader) {
      Name = (string)reader["table_name"];
      SchemaName = (string)reader["schema_name"];
      modifyDate = SafeGetValue(reader, "modify_date", DateTime.MinValue);
    }

    protected override void InitializeFromModelInternal(IDbObjectModel model) {
      base.InitializeFromModelInternal(model);

      // The model must be a PgSqlViewModel, otherwise the as-cast gives null and the next line
      // throws.
      PgSqlViewModel viewModel = model as PgSqlViewModel;
      CheckOption = viewModel.CheckOption;
      // SetSourceText keeps definition and Sql equal.
      SetSourceText(viewModel.DefinitionText);
    }

    public override void CreateChildren(IList list,
      IDbCommandExtension command,
      bool force,
      SchemaType schemaType,
      IAsyncOperation asyncOperation) {

      // Adds the collections themselves; the other parameters are unused, and reading Indexes may
      // create it.
      list.Add(Columns);
      list.Add(Indexes);
      list.Add(Triggers);
    }

    /// <summary>
    /// Without the IgnoreCase option or offsets the definition is returned as is; otherwise each
    /// range is lowercased in place, so "SELECT A FROM T" with offsets {7,8,0,0} becomes "SELECT a
    /// FROM T".
    /// </summary>
    private string GetSource(IOptionGroup options) {
      string result = definition;
      if ((bool)DbObject.GetOptionValue(options, "IgnoreCase", false) && ignoreCaseOffsets != null) {
        int iIndex = 0;
        while (iIndex < ignoreCaseOffsets.Length) {
          int iStart = ignoreCaseOffsets[iIndex++];
          // The array must hold whole pairs, since two values are read per pass.
          int iEnd = ignoreCaseOffsets[iIndex++];
          if (iStart == 0 && iEnd == 0)
            break;

          string toLowerPart = result.Substring(iStart, iEnd - iStart);

          // Remove then Insert at the same start replaces the range, so later offsets still line
          // up as long as lowercasing keeps the length.
          result = result.Remove(iStart, iEnd - iStart).Insert(iStart, toLowerPart.ToLower());
        }
      }

      return result;
    }

    /// <summary>
    /// Skipped during native loads; otherwise only definition is emptied and Sql is left as it was.
    /// </summary>
    private void ClearDefinitionPart() {
      if (nativeProps)
        return;
      definition = string.Empty;
    }

    #endregion
    #region CloneTo
    public override IDbObject CloneTo(IDbObject destinationObject) {
      // destinationObject is ignored; the new view shares name, owner, schema and connection, and
      // its constructor subscribes to column changes.
      PgSqlView result = new PgSqlView(Container, Name, this.Owner, this.SchemaName, ConnectionSupport, ServerInformation);
      CopyTo(result, true);
      return result;
    }
    #endregion CloneTo
    #region GetObjectsQuery
    /// <summary>
    /// "Index" and "IndexColumn" use their own query builders; every other group goes to base.
    /// </summary>
    protected override string GetObjectsQuery(string groupName, SchemaType schemaType, object[] criteria, string schemaCriteria, bool isReaderComplex) {
      switch (groupName) {
        case "Index":
          return BuildIndexesSql(schemaType, criteria);
        case "IndexColumn":
          return BuildIndexColumnSql(schemaType, criteria);
        default:
          return base.GetObjectsQuery(groupName, schemaType, criteria, schemaCriteria, isReaderComplex);
      }
    }
    #endregion GetObjectsQuery
    #region CreateSchemaObjects
    protected override void CreateSchemaObjects(SchemaObjectCreateParams createParams) {
      // Raised so that column objects created here do not clear the definition; finally resets it
      // even when an unsupported group throws.
      nativeProps = true;
      try {
        DbObjectCollection originalObjectCollection = null;
        switch (createParams.GroupName) {
          case "Column":
            if (createParams.RefreshObjectCollection)
              originalObjectCollection = Columns;
            CreateSchemaColumns(createParams.DataReader, createParams.List, createParams.AsyncOperation);
            break;
          case "Index":
            if (createParams.RefreshObjectCollection)
              originalObjectCollection = Indexes;
            CreateSchemaIndexes(createParams.DataReader, createParams.List, createParams.AsyncOperation);
            break;
          default:
            throw new NotSupportedException();
        }
        // With RefreshObjectCollection, the existing collection is emptied and refilled from the
        // list only after all rows are read.
        if (originalObjectCollection != null) {
          originalObjectCollection.Clear(true);
          originalObjectCollection.AddRange(createParams.List);
        }
      } finally {
        nativeProps = false;
      }
    }
    #endregion
    #region GetSubObject
    public override DbObject GetSubObject(string objectName, string objectType) {
      // Primary keys, unique keys and indexes are all looked up in Indexes by exact name, first
      // match wins, and null comes back when none matches.
      if (objectType == "Primary" || objectType == "UniqueKey" || objectType == "Index") {
        foreach (DbIndex index in (CollectionBase)Indexes)
          if (index.Name == objectName)
            return index;
      }
      else
        return base.GetSubObject(objectName, objectType);
      return null;
    }
    #endregion GetSubObject
    #region CreateSchemaColumns

    private void CreateSchemaColumns(IDataReader reader, IList list, IAsyncOperation asyncOperation) {
      // The reader must already sit on a row, since the body runs before Read; it stops at the
      // first row of another object_id and leaves the reader on that row, so this view's rows must
      // be contiguous from there.
      do {
        if (asyncOperation != null && asyncOperation.CancelRequested)
          throw new OperationCanceledException();
        if (reader.GetInt32(reader.GetOrdinal("object_id")) != ObjectId)
          break;
        PgSqlColumn col = new PgSqlColumn(Container, reader, this);
        list.Add(col);
      }
      while (reader.Read());
    }
    #endregion CreateSchemaColumns

    #region ReadIndexes

    private void ReadIndexes(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation) {

      // Columns are loaded first, without forcing, then the index query runs with this view as its
      // criterion and each reader goes to InternalCreateSchemaObjects under "Index".
      Columns.CreateChildren(null, command, false, schemaType, asyncOperation);
      GetSchemaInfo(BuildIndexesSql(GetSchemaType(schemaType, false), new object[] { this }), command, asyncOperation, reader => InternalCreateSchemaObjects("Index", reader, list, force, asyncOperation, false, true));
    }
    #endregion ReadIndexes

    private void CopyTriggers(PgSqlView targetView) {
      // Clears the target's triggers, clones each trigger onto the target and carries over the
      // Filled flag.
      targetView.Triggers.Clear();

      foreach (DbTrigger trigger in (CollectionBase)Triggers) {
        targetView.Triggers.Add(trigger.CloneTo(targetView));
      }

      targetView.Triggers.Filled = Triggers.Filled;
    }

    #region CreateSchemaIndexes
    private void CreateSchemaIndexes(IDataReader reader, IList list, IAsyncOperation asyncOperation) {
      // Same row walk as CreateSchemaColumns, keyed on parent_object_id; each row becomes a
      // non-primary relational index.
      do {
        if (asyncOperation != null && asyncOperation.CancelRequested)
          throw new OperationCanceledException();
        if (reader.GetInt32(reader.GetOrdinal("parent_object_id")) != ObjectId)
          break;
        PgSqlRelationalIndex index = new PgSqlRelationalIndex(Container, reader, this, false);
        list.Add(index);
      }
      while (reader.Read());
    }
    #endregion CreateSchemaIndexes

    private void CopyIndexes(PgSqlView targetView) {
      targetView.Indexes.Clear();
      foreach (DbIndex index in (CollectionBase)Indexes) {
        // Each copy is a new PgSqlRelationalIndex owned by the target view, and copying Filled
        // keeps the target's fill state equal to the source's.
        DbIndex newIndex = new PgSqlRelationalIndex(Container, index.Name, targetView);
        index.CopyTo(newIndex, true);
        targetView.Indexes.Add(newIndex);
      }
      targetView.Indexes.Filled = Indexes.Filled;
    }

    private void LoadSchemaDefinition(IDataReader reader, IAsyncOperation asyncOperation) {
      StringBuilder sb = null;
      // Joins the text pieces of consecutive rows for this ObjectId; encrypted views contribute
      // nothing, and with no non-empty pieces the definition stays unchanged.
      do {
        if (asyncOperation != null && asyncOperation.CancelRequested)
          throw new OperationCanceledException();
        if (reader.GetInt32(reader.GetOrdinal("object_id")) != ObjectId)
          break;
        if (!isEncrypted) {
          string definitionPart = (string)reader["text"];
          if (!string.IsNullOrEmpty(definitionPart)) {
            if (sb == null)
              sb = new StringBuilder(definitionPart.Length);
            sb.Append(definitionPart);
          }
        }
      }
      while (reader.Read());
      if (sb != null)
        SetSourceText(sb.ToString());
    }

    private void Columns_ColumnsChanged(object sender, EventArgs e) {
      // Empties the definition on any column change, except during native loads.
      ClearDefinitionPart();
    }

    /// <summary>
    /// Gets or sets a value indicating whether the view is encrypted. An encrypted view cannot be seen within any PostgreSQL utilities.
    /// </summary>
    [Browsable(false)]
    public bool IsEncrypted {
      get { return isEncrypted; }
      set {
        isEncrypted = value;
        // Changing the flag outside a native load empties the definition.
        ClearDefinitionPart();
      }
    }

    /// <summary>
    /// Gets the sequential id assigned to this view.
    /// </summary>
    [Browsable(false)]
    public short SubObjectId {
      // Always zero for a view.
      get { return 0; }
    }

    public void SetSourceText(string sourceText) {
      // DefinitionText and Sql both show this text afterwards.
      definition = sourceText;
      this.Sql = definition;
    }
  }
}
