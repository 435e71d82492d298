/*
 * Handles renaming and editing of database objects. It builds and runs alter scripts, checks for
 * foreign-key support keys, asks whether to create foreign-key indexes, and makes default names
 * for columns, keys, constraints and indexes. A rename can run directly through Rename or through
 * a comparison-service alter script. It can also run as a dependency-aware refactor:
 * GetRefactorScript starts an asynchronous dependency search, then blocks on a modal preview form
 * whose phases are moved on by event handlers until the script is generated or executed. Each
 * refactor run overwrites the connection, script getters, entries, script, first error, worker and
 * executor fields, so runs on one instance must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using Devart.Common;
using Devart.Shell;
using Devart.Common.DataProviders;
using Devart.DbForge;
using Devart.Data;
using Devart.DbForge.Compare;
using Devart.DbForge.Utils;
using Devart.Shell.Common;
using Devart.Shell.Common.AsyncOperation;

namespace Devart.DbForge.DbObjects
{
	/// <summary>
	/// Provides basic implementation of IEdit interface for preparing and executing Alter script
	/// </summary>
	public class DbObjectEditHelper : IDbObjectEditHelper, IErrorProvider
	{
        /// <summary>
        /// Both dependencies are created in the constructor and read through Value when an alter
        /// script or minimal synchronization options are needed.
        /// </summary>
        private IIocDependency<IComparisonService> comparisonService;
        private IIocDependency<IDbObjectScriptGenerationHelper> scriptGenerationHelper;
        private IIocContainer container;
        private ISchemaObjectNameConverter schemaObjectNameConverter;

        /// <summary>
        /// Maps an object type string to the base word used in generated names. It is filled in the
        /// constructor and read by GetDefaultName, which throws for a database object whose type is
        /// not a key here.
        /// </summary>
        private Dictionary<string, string> defaultObjectNamesByType;

        /// <summary>
        /// Exists only while GetRefactorScript's dialog is shown and is set back to null
        /// afterwards; the asynchronous handlers check it or close it to end the dialog.
        /// </summary>
        private ObjectRefactorPreviewForm previewForm;
        /// <summary>
        /// Created on first access through RefactoredScriptDocument and then reused by every later
        /// refactor run of this instance to show scripts and errors.
        /// </summary>
        private ISqlDocument refactoredScriptDocument;
        /// <summary>
        /// First error reported through AddError during refactor script execution.
        /// GetRefactorScript resets it to null; a non-null value marks the run as failed and is
        /// where FocusError navigates.
        /// </summary>
        private IError error;
        /// <summary>
        /// Connection of the object being refactored, taken in GetRefactorScript and used to run
        /// the script and to update the object manager afterwards.
        /// </summary>
        private IDataConnectionSupport connection;
        /// <summary>
        /// Optional per-object script getters passed to GetRefactorScript. When null, the generated
        /// script goes through ProcessScript both for joining and for execution.
        /// </summary>
        private IDictionary<IDbObject, GetScriptAction> scriptGetters;
        private string script;
        /// <summary>
        /// Resolved only when the "DbObjectRefactoring" feature is available; the refactor members
        /// call it without a null check.
        /// </summary>
        private IDbObjectRefactor refactorService;
        /// <summary>
        /// Background worker that runs the refactor script; previewForm_CancelRefactor cancels it
        /// if one has been created.
        /// </summary>
        private BackgroundWorker worker;
        private IList<IDbObjectRefactorEntry> entries;
        private IAsyncSqlOperation sqlExecutor;

        /// <summary>
        /// The base helper reports false; derived helpers can override it.
        /// </summary>
        public virtual bool CustomSaveSourceObjects
        {
            get { return false; }
        }

        public DbObjectEditHelper(IIocContainer container)
        {
            this.container = container;
            // Refactoring support depends on a global feature flag checked once here. RenameObject
            // checks the same flag again before it offers refactoring.
            if (ServiceManager.Features.IsAvailable("DbObjectRefactoring"))
            {
                refactorService = container.Resolve<IDbObjectRefactor>();
            }

            comparisonService = container.CreateDependency<IComparisonService>();
            scriptGenerationHelper = container.CreateDependency<IDbObjectScriptGenerationHelper>();
            // "Primary" is not an object type string checked by FindSubDbObject's table lookups as
            // a name; GetDefaultName reaches it by passing the string "Primary" for a primary
            // unique key, which gives "PK".
            DefaultObjectNamesByType = new Dictionary<string, string>();
            DefaultObjectNamesByType.Add("Column", "column");
            DefaultObjectNamesByType.Add("ForeignKey", "FK");
            DefaultObjectNamesByType.Add("Primary", "PK");
            DefaultObjectNamesByType.Add("UniqueKey", "KEY");
            DefaultObjectNamesByType.Add("CheckConstraint", "CK");
            DefaultObjectNamesByType.Add("DefaultConstraint", "DC");
            DefaultObjectNamesByType.Add("Index", "IDX");
        }

        #region Rename

        /// <summary>
        /// Resolves the name converter on first use and caches it. GenerateName uses it only when
        /// validation options are supplied.
        /// </summary>
        protected ISchemaObjectNameConverter NameConverter
        {
            get
            {
                if (schemaObjectNameConverter == null)
                {
                    schemaObjectNameConverter = Container.Resolve<ISchemaObjectNameConverter>();
                }
                return schemaObjectNameConverter;
            }
        }

        protected Dictionary<string, string> DefaultObjectNamesByType
        {
            get { return defaultObjectNamesByType; }
            private set { defaultObjectNamesByType = value; }
        }

        /// <summary>
        /// When a derived helper returns true, RenameObjectSimply builds and runs an alter script
        /// from a renamed clone instead of calling the object's own Rename.
        /// </summary>
        virtual protected bool UseComparisonServiceForSimpleRenaming
        {
            get { return false; }
        }

        protected IIocContainer Container
        {
            get { return container; }
        }

        /// <summary>
        /// Joins name parts in GenerateName. For example, "FK", "Orders" and "CustomerId" become
        /// "FK_Orders_CustomerId".
        /// </summary>
        protected const string NamePartsSeparator = "_";

        /// <summary>
        /// Renames the database object.
        /// </summary>
        /// <param name="dbObject">The database object.</param>
        /// <param name="newName">The new name.</param>
        /// <param name="askRefactoring">Specifies whether to ask about necessity of refactoring</param>
        /// <param name="allDatabases">Specifies whether to rename objects in all databases</param>
        public void RenameObject(IDbObject dbObject, string newName, bool askRefactoring, bool allDatabases)
        {
            var nameConverter = Container.Resolve<ISchemaObjectNameConverter>();

            // The duplicate check runs on the name as the user typed it, before validation adds
            // quotes. A clash throws before any prompt is shown.
            CheckForExistingColumnOrIndex(dbObject, newName, nameConverter);

            // The validated name is quoted here for the confirmation text. Each branch below
            // strips the quotes with ClearQuotes before the actual rename.
            newName = nameConverter.Validate(newName, ValidateOptions.AlwaysDoubleQuoted | ValidateOptions.AcceptQuotedString);

            bool renameObject = false;
            if (ServiceManager.Features.IsAvailable("DbObjectRefactoring"))
            {
                // Refactoring is offered only when the server reports the property and the object
                // itself supports refactoring; otherwise the flow falls through to the plain
                // yes/no question.
                if (((IPropertyProvider)dbObject.ServerInformation).IsPropertySupported("SupportsDbObjectRefactoring") && (dbObject as DbObject).SupportsRefactoring)
                {
                    string strQuestion = string.Format(CultureInfo.CurrentCulture, DbStringsRes.RenameObjectRefactor,
                        dbObject.Name, newName, DbStringsRes.RenameButtonText.Replace("&", string.Empty), DbStringsRes.RefactorButtonText.Replace("&", string.Empty), GlossaryRes.CancelButton.Replace("&", string.Empty));

                    // Starts at 1, the Refactor button, so when askRefactoring is false the
                    // refactor path is taken without a prompt. The dialog buttons are 0 Rename, 1
                    // Refactor and 2 Cancel, with 0 as the default and 2 as the cancel choice.
                    int result = 1;

                    if (askRefactoring)
                    {
                        result = ServiceManager.Messages.ShowMessage((IWin32Window)null, strQuestion, Application.SafeTopLevelCaptionFormat, DbHelpKeywords.DbRefactoringAskRenameDbEditorDialog,
                            new String[] { DbStringsRes.RenameButtonText, DbStringsRes.RefactorButtonText, GlossaryRes.CancelButton }, 0, 2, MessageIcon.Question);
                    }

                    if (result == 0)
                    {
                        renameObject = true;
                    }
                    else if (result == 1)
                    {
                        // The wait indicator covers only validation and describing; it is stopped
                        // before the refactor dialog opens.
                        ServiceManager.Wait.Start();

                        try
                        {
                            dbObject.CheckObjectValid();

                            // Describe object only to check if it has renaming
                            IDbObjectDescriber describer = container.Resolve<IDbObjectDescriber>();
                            describer.ForceRefresh = false;
                            describer.DescribeSingleObject(dbObject);
                        }
                        finally
                        {
                            ServiceManager.Wait.Stop();
                        }

                        newName = nameConverter.ClearQuotes(newName);
                        // Passing null as the local object makes the refactor service find
                        // dependents by the new name. An OperationCanceledException thrown from
                        // here skips ClearColumnIndexOldName.
                        GetRefactorScript(dbObject, null, newName, true, true, allDatabases);
                        ClearColumnIndexOldName(dbObject);
                        return;
                    }
                    else
                    {
                        // Cancel returns without renaming anything and without asking the plain
                        // question.
                        return;
                    }
                }
            }

            // When Rename was chosen in the dialog the question is skipped. When refactoring is
            // unavailable, the user must confirm the simple rename here.
            if (renameObject || ServiceManager.Messages.AskQuestion((IWin32Window)null, string.Format(DbStringsRes.RenameObject, dbObject.Name, newName)))
            {
                newName = nameConverter.ClearQuotes(newName);
                RenameObjectSimply(dbObject, newName);
            }
        }

        /// <summary>
        /// OldName is what DbObjectCollectionHasRenamedObjects uses to find the pre-rename column
        /// or index. It is emptied after a refactor rename so the stored old name is no longer used
        /// for that lookup.
        /// </summary>
        private static void ClearColumnIndexOldName(IDbObject dbObject)
        {
            DbColumn columnObject = dbObject as DbColumn;
            if (columnObject != null)
            {
                columnObject.OldName = string.Empty;
                return;
            }

            DbIndex indexObject = dbObject as DbIndex;
            if (indexObject != null)
            {
                indexObject.OldName = string.Empty;
            }
        }

        /// <summary>
        /// Only "Column" and "Index" types are checked, and the owner is cast to IDbTable. Any
        /// existing column or index whose name compares equal to the new one throws a
        /// MessageException, and nothing is renamed.
        /// </summary>
        private void CheckForExistingColumnOrIndex(IDbObject dbObject, string newName, ISchemaObjectNameConverter nameConverter)
        {
            string type = dbObject.ObjectType;
            if (type == "Column")
            {
                foreach (IDbColumn obj in ((IDbTable)dbObject.OwnerObject).Columns)
                {
                    if (nameConverter.Compare(newName, obj.Name, ValidateOptions.AlwaysDoubleQuoted | ValidateOptions.AcceptQuotedString | ValidateOptions.AsMaximum) == 0)
                    {
                        throw new MessageException(string.Format(DbErrorsRes.DbColumnEditorForm_ColumnExists, newName));
                    }
                }
            }
            else if (type == "Index")
            {
                foreach (IDbIndex obj in ((IDbTable)dbObject.OwnerObject).Indexes)
                {
                    if (nameConverter.Compare(newName, obj.Name, ValidateOptions.AlwaysDoubleQuoted | ValidateOptions.AcceptQuotedString | ValidateOptions.AsMaximum) == 0)
                    {
                        throw new MessageException(string.Format(DbErrorsRes.DbColumnEditorForm_IndexExists, newName));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the refactor rename dialog modally; its result is not used here.
        /// </summary>
        public void RenameObjectWithRefactoring(IDbObject dbObject)
        {
            var objectRefactorRenameForm = new ObjectRefactorRenameForm(container, dbObject);
            objectRefactorRenameForm.ShowDialog();
        }

        /// <summary>
        /// Renames without dependency handling. On any failure the error is written to the SQL log
        /// and rethrown, so callers still see the exception.
        /// </summary>
        protected virtual void RenameObjectSimply(IDbObject dbObject, string newName)
        {
            string oldName = dbObject.Name;
            try
            {
                if (comparisonService != null && this.UseComparisonServiceForSimpleRenaming)
                {
                    IDbObject srcObject = null;
                    // srcObject receives the renamed clone, whose FullName is passed below as the
                    // new full name. An empty script means there is nothing to change, so the
                    // method returns without executing or printing the rename message.
                    string script = GetRenamingAlterTableScript(dbObject, newName, out srcObject);

                    if (string.IsNullOrEmpty(script))
                        return;

                    IDataConnectionSupport connection = dbObject.ConnectionSupport;
                    QueryHelper.ExecuteScript(connection, script);
                    // The old full name is read after the script has run but before Name changes,
                    // so the object manager gets both the new and the old full names.
                    string oldFullName = dbObject.FullName;
                    dbObject.Name = newName;
                    connection.DbObjectManager.RenameObject(dbObject, srcObject.FullName, oldFullName);

                    // for schema items (table, view) ModifyObject must be called for object, for others - for their owner
                    if (dbObject.OwnerObject == null)
                        connection.DbObjectManager.ModifyObject(dbObject);
                    else
                        connection.DbObjectManager.ModifyObject(dbObject.OwnerObject);
                }
                else
                    dbObject.Rename(newName);
                // The success message is printed only after the rename succeeds, for both the
                // script path and the Rename path.
                ServiceManager.Output.OutputString("General", string.Format(CultureInfo.CurrentCulture, DbStringsRes.ObjectRenamed, oldName, newName),
                    ServiceManager.Output.ActivePane != "SqlLog");
            }
            catch (Exception e)
            {
                QueryHelper.OutputTextToSqlLog(OutputMessageType.Error, string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorGeneral, e.Message), false, dbObject.ServerInformation);
                throw;
            }
        }

        #endregion

        #region Post

        /// <summary>
        /// Gets the post script.
        /// </summary>
        /// <param name="isEdit">Determines whether object is going to be edited or going to be created</param>
        /// <param name="ownerDbObject">The owner db object.</param>
        /// <param name="dbObject">The db object.</param>
        /// <param name="localOwnerDbObject">The local owner db object.</param>
        /// <param name="localDbObject">The local db object.</param>
        /// <param name="options">The options.</param>
        ///
        public string GetPostScript(bool isEdit, DbObject ownerDbObject, DbObject dbObject, DbObject localOwnerDbObject, DbObject localDbObject, ISchemaComparisonOptions options)
        {
            string text = string.Empty;
            ServiceManager.Wait.Start();
            try
            {
                bool nested = (ownerDbObject != null);

                if (isEdit || nested)
                {
                    text = nested ? GetAlterScript(localOwnerDbObject, ownerDbObject, options) : GetAlterScript(localDbObject, dbObject, options);
                }
                else
                {
                    text = GetAlterScript(localDbObject, null, options);
                }
            }
            finally
            {
                ServiceManager.Wait.Stop();
            }
            return text;
        }

        public bool Post(bool isEdit, DbObject ownerDbObject, DbObject dbObject, DbObject localOwnerDbObject, DbObject localDbObject, ISchemaComparisonOptions options)
        {
            // Runs the script against the local owner when an owner exists, otherwise against the
            // local object. Returns false when no script was produced.
            return Post(GetPostScript(isEdit, ownerDbObject, dbObject, localOwnerDbObject, localDbObject, options), (ownerDbObject != null) ? localOwnerDbObject : localDbObject);
        }

        public virtual string GenerateScriptHeader(IDataConnectionSupport connectionSupport, ScriptHeaderExtensions scriptHeaderExtensions = 0)
        {
            // Only the UsingStatements flag of scriptHeaderExtensions affects the header; it is
            // reduced to a boolean.
            return DbForgeUtils.GenerateScriptHeader(connectionSupport, (scriptHeaderExtensions & ScriptHeaderExtensions.UsingStatements) == ScriptHeaderExtensions.UsingStatements);
        }

        public bool Post(string text, IDbObject editDbObject)
        {
            // An empty or null script is treated as no change: nothing is executed or logged and
            // false is returned.
            if (string.IsNullOrEmpty(text))
                return false;
            ServiceManager.Wait.Start();
            try
            {
                try
                {
                    DbForgeUtils.AddSqlToOutput(editDbObject.ConnectionSupport, editDbObject);
                    QueryHelper.ExecuteScript(editDbObject.ConnectionSupport, text);
                    return true;
                }
                catch(Exception e)
                {
                    // On failure the error goes to the SQL log and is rethrown. The finally block
                    // below still logs the "saving done" message after it.
                    QueryHelper.OutputTextToSqlLog(OutputMessageType.Error, string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorGeneral, e.Message), false, editDbObject.ServerInformation);
                    throw;
                }
                finally
                {
                    QueryHelper.OutputTextToSqlLog(OutputMessageType.Message, string.Format(CultureInfo.CurrentCulture, DbStringsRes.DbObjectDocument_SavingObjectDone, editDbObject.FullName), false, editDbObject.ServerInformation);
                }
            }
            finally
            {
                ServiceManager.Wait.Stop();
            }
        }

		public bool CheckNeedRebuild(DbForge.IDbObject dbObject, DbForge.IDbObject localDbObject, ISchemaComparisonOptions options)
		{
            // A missing object on either side means there is nothing to compare, so no rebuild is
            // reported.
            if (dbObject == null || localDbObject == null) return false;

            // The comparer comes from the container of the object's own provider rather than this
            // helper's container. The result is true only when a difference exists and its rebuild
            // type is Alter.
            IDbDifference diff = ServiceManager.GetContainer(dbObject.ConnectionSupport.Provider).Resolve<IComparisonService>().Container.Resolve<ISchemaComparer>().
                GetDifference(localDbObject, dbObject, options);
			return (diff != null) && (diff.RebuildType == RebuildType.Alter);
		}

		/// <summary>
		/// Asks the check need rebuild.
		/// </summary>
		public void AskCheckNeedRebuild()
		{
			// Buttons are 0 Continue and 1 Cancel. Choosing Cancel throws
			// OperationCanceledException so the caller stops; Continue returns normally.
			if (ServiceManager.Messages.ShowMessage((IWin32Window)null,
				DbEditorsSR.SettingsLostWarning,
				Application.SafeTopLevelCaptionFormat,
				new string[]
				{
					SR.Continue,
					GlossaryRes.CancelButton
				}, 0, 1, MessageIcon.Warning) == 1)
			{
				throw new OperationCanceledException();
			}
		}

		private string GetAlterScript(DbObject oldDbObject, DbObject newDbObject, ISchemaComparisonOptions options)
		{
			// Without a comparison service, the older object produces its own alter text for the
			// newer one.
			if (comparisonService == null)
				return oldDbObject.GetAlterText(newDbObject);

			return comparisonService.Value.GetAlterScript(oldDbObject, newDbObject, options, true, false, true);
		}

		/// <summary>
		/// Checks if we need to generate an unique key which references the given foreign key.
		/// </summary>
		/// <param name="localForeignKey">The local foreign key.</param>
		/// <param name="refTable">The reference table.</param>
		/// <returns>True or false</returns>
		public bool NeedToGenerateReferencedKey(IDbForeignKey localForeignKey, IDbTable refTable)
		{
            // When the server does not support the "SupportsUniqueIndexesForFK" property,
            // unique-key constraints are searched; otherwise unique indexes are searched.
            bool useCompatibilityWithMySQL = !((IPropertyProvider)refTable.ServerInformation).IsPropertySupported("SupportsUniqueIndexesForFK");

            DbTable refDbTable = (DbTable)refTable;

            bool discoveredKeyExists = false;

            if (refDbTable.PrimaryKey != null && SetEquals(refDbTable.PrimaryKey.Columns, localForeignKey.ReferencedColumns))
                discoveredKeyExists = true;

            if (!discoveredKeyExists)
            {
                if (useCompatibilityWithMySQL)
                {
                    foreach (object o in refTable.Constraints)
                    {
                        IDbConstraint cnst = o as IDbConstraint;
                        if (cnst != null && cnst.Type == "UniqueKey" && SetEquals((DbObjectCollection)cnst.Columns, localForeignKey.ReferencedColumns))
                        {
                            discoveredKeyExists = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < refTable.Indexes.Count; i++)
                    {
                        DbIndex index = refDbTable.Indexes[i];
                        if (index.Unique && SetEquals(index.Columns, localForeignKey.ReferencedColumns))
                        {
                            discoveredKeyExists = true;
                            break;
                        }
                    }
                }
            }

            return !discoveredKeyExists;
		}

        /// <summary>
        /// Despite the name, order matters: the counts must match and each local name must be found
        /// at the same position in iCol. For example, local ("A", "B") against a collection ("B",
        /// "A") fails because IndexOf("A") is 1, not 0.
        /// </summary>
        private static bool SetEquals(DbObjectCollection iCol, IList<string> localCol)
        {
            if (localCol.Count != iCol.Count)
            {
                return false;
            }

            for (int i = 0; i < localCol.Count; i++)
                if (iCol.IndexOf(localCol[i]) != i)
                    return false;

            return true;

        }

		/// <summary>
		/// Generates the name of the referenced unique key.
		/// </summary>
		/// <param name="localForeignKey">The local foreign key.</param>
		/// <param name="refTable">The reference table.</param>
		/// <returns>The name of the referenced unique key</returns>
		public string GenerateReferencedUniqueKeyName(IDbForeignKey localForeignKey, IDbTable refTable)
		{
            // For table "Orders" with one referenced column "Id" this gives "UK_Orders_Id". With
            // several columns it stays "UK_Orders". The result is then passed through
            // DbObjectCollection.GetDefaultObjectName with the table's indexes.
            string uniqueKeyName = "UK_" + refTable.Name;
            if (localForeignKey.ReferencedColumns.Count == 1)
                uniqueKeyName = uniqueKeyName + "_" + localForeignKey.ReferencedColumns[0];
			uniqueKeyName = DbObjectCollection.GetDefaultObjectName(refTable.Indexes, true, uniqueKeyName);
			return uniqueKeyName;
		}

        /// <summary>
        /// Overload without a "Yes to all" button; the confirm-all result is thrown away.
        /// </summary>
        public bool ConfirmForeignKeyIndexCreation(IDbForeignKey foreignKey)
        {
            bool confirmAllIndexes;

	        return ConfirmForeignKeyIndexCreation(foreignKey, false, out confirmAllIndexes);
        }

		public bool ConfirmForeignKeyIndexCreation(IDbForeignKey foreignKey, bool yesToAllOption, out bool confirmAllIndexes)
		{
		    confirmAllIndexes = false;

            // When the user has chosen not to be asked, the stored answer is returned without a
            // prompt and confirmAllIndexes stays false.
            bool dontAskAgain = !(bool)ServiceManager.Options.GetValue("DbEditor", "AskCreateForeignKeyIndex");
			bool canCreateNewIndex;
            if (dontAskAgain)
                canCreateNewIndex = (bool)ServiceManager.Options.GetValue("DbEditor", "CanCreateForeignKeyIndex");
            else
            {
                // Builds "database.schema", leaving out empty parts, for the message. The table
                // name is passed to the format separately.
                System.Text.StringBuilder referencedTableName = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(foreignKey.ReferencedTableDatabase))
                    referencedTableName.Append(foreignKey.ReferencedTableDatabase);
				if (!string.IsNullOrEmpty(foreignKey.ReferencedTableSchema))
				{
					if (referencedTableName.Length > 0)
					{
						referencedTableName.Append('.');
					}
					referencedTableName.Append(foreignKey.ReferencedTableSchema);
				}

			    string msg = string.Format(CultureInfo.CurrentCulture, DbEditorsSR.AskCreateUk, foreignKey.Name, referencedTableName.ToString(), foreignKey.ReferencedTableName);

                // "No" is always the last button and serves as the cancel choice, so any other
                // result means creation is allowed. With yesToAllOption, index 1 is "Yes to all":
                // choosing it sets both results to true, while choosing index 2 gives false.
                string[] buttons = yesToAllOption ?
                    new string[] { GlossaryRes.YesButton, GlossaryRes.YesToAllButton, GlossaryRes.NoButton } :
                    new string[] { GlossaryRes.YesButton, GlossaryRes.NoButton };
                int result = ServiceManager.Messages.ShowMessage((IWin32Window)null, msg, String.Empty,
					DbHelpKeywords.CreateNewIndexMessage, buttons, 0 /*Default Button(YES)*/, buttons.Length - 1 /*Cancel Button (NO)*/, MessageIcon.Question, StringsRes.DoNotShowMessageAgain, ref dontAskAgain);
                canCreateNewIndex = (result != buttons.Length - 1);
                confirmAllIndexes = yesToAllOption && (result == 1);

                // The "don't ask again" choice is saved only when the user agreed. After a "No",
                // the prompt still appears next time, while the answer itself is always stored.
                if (canCreateNewIndex)
                    ServiceManager.Options.SetValue("DbEditor", "AskCreateForeignKeyIndex", !dontAskAgain);
                ServiceManager.Options.SetValue("DbEditor", "CanCreateForeignKeyIndex", canCreateNewIndex);
            }

			return canCreateNewIndex;
		}

		public virtual string GetAlterTableScript(IDbTable sourceTable, IDbObject targetTable, ISchemaComparisonOptions options)
		{
			// Null options are replaced by minimal synchronization options from the script
			// generation helper.
			if (options == null)
			{
				options = scriptGenerationHelper.Value.CreateMinimalSynchronizationOptions();
			}
			return comparisonService.Value.GetAlterScript(sourceTable, targetTable, options, true, false, true);
		}

		/// <summary>
		/// Finds a child of a table by type and name. Constraint kinds are looked up in Constraints
		/// and indexes in Indexes. A non-table owner or an unlisted type throws
		/// NotImplementedException with the names in the message.
		/// </summary>
		public virtual IDbObject FindSubDbObject(IDbObject ownerDbObject, string objectType, string name)
		{
			IDbTable table = ownerDbObject as IDbTable;
			if (table != null)
			{
				switch (objectType)
				{
					case "Column":
						return table.Columns[name];

					case "ForeignKey":
					case "Primary":
					case "UniqueKey":
					case "CheckConstraint":
					case "DefaultConstraint":
						return table.Constraints[table.Constraints.IndexOf(name)];

					case "Index":
						return table.Indexes[table.Indexes.IndexOf(name)];
				}
			}
			throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Can't find '{0}'({1}) in '{2}'({3})",
				name, objectType, ownerDbObject.Name, ownerDbObject.ObjectType));
		}

		private string GetRenamingAlterTableScript(DbForge.IDbObject source, string newName, out IDbObject renamedObject)
		{
            // Throws when the comparison service dependency is missing.
            Guard.ArgumentNotNull(comparisonService, "Comparison service");

			IDbObject objCopy = null;
			IDbObject sourceObject = null;
			IDbObject targetObject = null;
			// A top-level object is cloned whole, and the renamed clone is compared with the
			// original. A child is renamed inside a clone of its owner, which is found by the
			// child's current name, so the comparison and the script are at the owner's (table's)
			// level.
			if (source.OwnerObject == null)
			{
				objCopy = source.CloneTo(null);
				sourceObject = objCopy;
				targetObject = source;
			}
			else
			{
				objCopy = FindSubDbObject(source.OwnerObject.CloneTo(null), source.ObjectType, source.Name);
				sourceObject = objCopy.OwnerObject;
				targetObject = source.OwnerObject;
			}

			objCopy.Name = newName;
			// The renamed clone's system-named flag is cleared, since its name is now given
			// explicitly.
			IDbSystemNamedObject sysObj = objCopy as IDbSystemNamedObject;
			if ((sysObj != null) && sysObj.IsSystemNamed)
				sysObj.IsSystemNamed = false;

			// The out value is the renamed clone itself, even when the comparison runs on its
			// owner.
			renamedObject = objCopy;
			return comparisonService.Value.GetAlterScript(sourceObject,
				targetObject, scriptGenerationHelper.Value.CreateMinimalSynchronizationOptions(), true, false, true);
		}

        #endregion

        #region Names generation

        /// <summary>
        /// Generated names, including any numeric indexer, are trimmed to this length; derived
        /// helpers can change it.
        /// </summary>
        virtual protected int GeneratedNameMaxLength
        {
            get { return 30; }
        }

        /// <summary>
        /// Rebuilds the name without a collection, indexer or validation, then accepts the current
        /// name if it equals that prefix (ignoring case) or is the prefix followed by an integer.
        /// For an index on table T with single column C the prefix is "IDX_T_C": "IDX_T_C2" passes,
        /// "IDX_T_Cx" does not.
        /// </summary>
        public bool IsNameAutoGenerated(object objectToCheck)
        {
            var currentName = GetCollectionItemName(objectToCheck);
            var prefix = GenerateName(GetDefaultName(objectToCheck),
                                      null, AppendIndexerOptions.None, null,
                                      GetPrefixes(objectToCheck), GetSuffixes(objectToCheck));
            if (!currentName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                return false;

            int i = 0;
            return prefix.Length == currentName.Length || int.TryParse(currentName.Substring(prefix.Length), out i);
        }
        
        /// <summary>
        /// Checks whether if name generation is allowed for specified object
        /// We do not allow to autogenerate name for already created objects
        /// </summary>        
        ///
        public virtual bool AllowAutogenerateName(object objectToCheck)
        {
            Guard.ArgumentNotNull(objectToCheck, "objectToCheck");
            var dbObject = objectToCheck as IDbObject;
            if (dbObject != null)
                return dbObject.IsNotCreated;
            throw new ArgumentException(string.Format("Unable to check name generation for '{0}'", objectToCheck.GetType()));
        }

        /// <summary>
        /// The object is taken out of the collection first, so its own current name does not count
        /// as a clash. Validation uses GetDefaultNameConvertorOptions, which is null in the base
        /// helper, so no validation happens there.
        /// </summary>
        public string GenerateName(IDbObject dbObject, IList collection = null, AppendIndexerOptions options = AppendIndexerOptions.AlwaysAppendDistinctIndexer)
        {
            Guard.ArgumentNotNull(dbObject, "dbObject");
            return GenerateName(GetDefaultName(dbObject), GetCollectionWithoutCurrent(dbObject, collection), options, GetDefaultNameConvertorOptions(),
                                GetPrefixes(dbObject), GetSuffixes(dbObject));
        }

        /// <summary>
        /// Same as the IDbObject overload but accepts any object, such as a type string. Prefixes
        /// and suffixes are empty for values that are not database objects.
        /// </summary>
        public string GenerateName(Object targetObject, IList collection = null, AppendIndexerOptions options = AppendIndexerOptions.AlwaysAppendDistinctIndexer)
        {
            Guard.ArgumentNotNull(targetObject, "targetObject");
            return GenerateName(GetDefaultName(targetObject), GetCollectionWithoutCurrent(targetObject, collection),
                                options, GetDefaultNameConvertorOptions(),
                                GetPrefixes(targetObject), GetSuffixes(targetObject));
        }

        /// <summary>
        /// A unique index gives "UK" and a primary unique key gives the "Primary" entry ("PK"). Any
        /// other database object is looked up by its ObjectType, and a missing key throws
        /// KeyNotFoundException. A string that is a key gives its entry, and anything else gives an
        /// empty string.
        /// </summary>
        public virtual string GetDefaultName(Object item)
        {
            var ditem = item as IDbObject;
            if (ditem != null)
            {
                if ((item as IDbObject).ObjectType == "Index" && ((IDbIndex)item).Unique)
                    return "UK";

                var uk = item as DbUniqueKey;
                if (uk != null && uk.IsPrimary)
                    return GetDefaultName("Primary");

                return DefaultObjectNamesByType[((IDbObject)item).ObjectType];
            }
            string ditemAsString = item as string;
            if (ditemAsString != null && DefaultObjectNamesByType.ContainsKey(ditemAsString))
                return DefaultObjectNamesByType[ditemAsString];
            return String.Empty;
        }

        /// <summary>
        /// Null tells GenerateName to skip NameConverter.Validate.
        /// </summary>
        virtual protected ValidateOptions? GetDefaultNameConvertorOptions()
        {
            return null;
        }

        /// <summary>
        /// A null or empty collection yields an empty list, so no name counts as taken.
        /// </summary>
        protected List<string> GetCollectionItemNames(IList collection)
        {
            if (collection == null || collection.Count == 0)
                return new List<string>();
            return collection.Cast<object>().Select(GetCollectionItemName).ToList();
        }

        /// <summary>
        /// Items that are not database objects must be strings; other types fail the cast.
        /// </summary>
        virtual protected string GetCollectionItemName(object item)
        {
            var dbItem = item as IDbObject;
            if (dbItem != null)
                return dbItem.Name;
            return (string)item;
        }

        virtual protected string[] GetPrefixes(object value)
        {
            return new string[0];
        }

        /// <summary>
        /// Indexes and constraints get their owner name plus, for a single column, that column's
        /// name. Check constraints never get a column name. Other database objects, such as
        /// columns, get no suffixes, so a new column is named "column" plus an indexer.
        /// </summary>
        virtual protected string[] GetSuffixes(object value)
        {
            var dbItem = value as IDbObject;
            if (dbItem == null)
                return new string[0];

            var result = new List<string>();
            // The owner's name comes from OwnerObject when present, otherwise from the Owner
            // string.
            var ownerName = dbItem.OwnerObject == null ? dbItem.Owner : dbItem.OwnerObject.Name;
            var indexItem = dbItem as IDbIndex;
            if (indexItem != null)
            {
                result.Add(ownerName);
                if (indexItem.Columns.Count == 1)
                    result.Add(indexItem.Columns[0].Name);
                return result.ToArray();
            }
            var constraint = dbItem as IDbConstraint;
            if (constraint != null)
            {
                result.Add(ownerName);
                if (constraint.Columns.Count == 1 && constraint.Type != "CheckConstraint")
                    result.Add(constraint.Columns[0].Name);
                return result.ToArray();
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns only the numeric suffix. None gives "". AlwaysAppendFirstIndexer starts at "1",
        /// and the distinct mode starts with no number. Each clash (ignoring case) moves to 2 from
        /// no number, or adds one. For base "IDX_T_C" and existing names "IDX_T_C" and "idx_t_c2",
        /// the distinct mode tries "", then "2", and returns "3".
        /// </summary>
        private string GenerateIndexerName(string stringCasedTo = null, IEnumerable<string> itemNames = null, AppendIndexerOptions options = AppendIndexerOptions.AlwaysAppendDistinctIndexer)
        {
            if (options == AppendIndexerOptions.None)
                return string.Empty;

            int? i = options == AppendIndexerOptions.AlwaysAppendFirstIndexer ? 1 : (int?)null;
            var indexer = i != null ? Convert.ToString(i.Value) : string.Empty;
            if (itemNames == null || itemNames.Count() == 0)
                return indexer;

            var existsItem = false;
            do
            {
                // Truncation is redone for each candidate, so a longer indexer shortens the base,
                // matching how GenerateName builds the final name.
                var newItemName = GetMaxLengthStringCasedTo(stringCasedTo, indexer) + indexer;
                existsItem = itemNames.Any(item => string.Equals(item, newItemName, StringComparison.InvariantCultureIgnoreCase));
                if (existsItem)
                {
                    i = i == null ? 2 : i + 1;
                    indexer = Convert.ToString(i);
                }
            } while (existsItem);

            return indexer;
        }

        /// <summary>
        /// Joins prefixes, the default name and suffixes with underscores, skipping an empty
        /// default name. It then trims the result and appends the clash-avoiding indexer.
        /// Validation runs last, after trimming.
        /// </summary>
        private string GenerateName(string defaultName, IList collection = null, AppendIndexerOptions options = AppendIndexerOptions.AlwaysAppendDistinctIndexer,
            ValidateOptions? validateOptions = null, string[] prefixes = null, string[] suffixes = null)
        {
            var nameParts = new List<string>();
            if (prefixes != null && prefixes.Length > 0)
                nameParts.AddRange(prefixes);
            if (!string.IsNullOrEmpty(defaultName))
                nameParts.Add(defaultName);
            if(suffixes != null && suffixes.Length > 0)
                nameParts.AddRange(suffixes);

            var itemNames = GetCollectionItemNames(collection);
            var result = string.Join(NamePartsSeparator, nameParts);
            string indexer =  GenerateIndexerName(result, itemNames, options);
            result =  GetMaxLengthStringCasedTo(result, indexer) + indexer;
            if (validateOptions != null)
                result = NameConverter.Validate(result, validateOptions.Value);
            return result;
        }

        private IList GetCollectionWithoutCurrent(Object currentItem, IList collection)
        {
            var result = new List<object>();
            if (collection == null || collection.Count == 0)
                return result;
            // The first element decides the mode. A string collection is filtered by name,
            // ignoring case; otherwise items are dropped only if they are the same reference as
            // the current item.
            if (collection[0] is string)
            {
                var currentName = GetCollectionItemName(currentItem);
                result.AddRange(collection.Cast<string>().Where(existingItem =>
                    !string.Equals(existingItem, currentName, StringComparison.InvariantCultureIgnoreCase)));
                return result;
            }
            
            foreach (var item in collection)
            {
                if (currentItem != item)
                    result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Cuts the end of the base so base plus indexer fits GeneratedNameMaxLength. For example,
        /// a 32-character base with indexer "2" and a maximum of 30 has 3 extra characters, keeps
        /// 29 and gives 30 in total.
        /// </summary>
        private string GetMaxLengthStringCasedTo(string stringCasedTo, string indexer)
        {
            int extraCharactersCount = (stringCasedTo.Length + indexer.Length) - GeneratedNameMaxLength;
            return extraCharactersCount <= 0 ? stringCasedTo : stringCasedTo.Remove(stringCasedTo.Length - extraCharactersCount);
        }
        #endregion

        #region Refactoring

        /// <summary>
        /// Set from the dependency search result and replaced by the preview form's entries when
        /// the user applies the refactor; the completion handler renames each entry's object.
        /// </summary>
        protected IList<IDbObjectRefactorEntry> Entries
        {
            get { return entries; }
            set { entries = value; }
        }

        protected IAsyncSqlOperation SqlExecutor
        {
            get { return sqlExecutor; }
            set { sqlExecutor = value; }
        }

        /// <summary>
        /// Created on first access as a "Code" document with a generated moniker. AddError attaches
        /// its errors to this document.
        /// </summary>
        ISqlDocument RefactoredScriptDocument
        {
            get
            {
                if (refactoredScriptDocument == null)
                {
                    refactoredScriptDocument = (ISqlDocument)ServiceManager.Documents.CreateDocument(DocumentUtils.GenerateSqlMoniker("REFACTOR_SCRIPT", "Code"), "Code");
                }
                return refactoredScriptDocument;
            }
        }

		/// <summary>
		/// Returns true only when the server supports refactoring, some rename is detected, the
		/// objects are not both new, and the user picks Yes. No returns false and Cancel throws
		/// OperationCanceledException. Any other dialog result falls through to false.
		/// </summary>
		public bool AskRefactorDependentObjects(IDbObject ownerDbObject, IDbObject ownerLocalDbObject)
		{
			if (((IPropertyProvider)ownerDbObject.ServerInformation).IsPropertySupported("SupportsDbObjectRefactoring") && GetRefactorRenamedObjects(
				ownerDbObject, ownerLocalDbObject, null, ServiceManager.GetContainer(ownerDbObject.ConnectionSupport.Provider).Resolve<ISchemaObjectNameConverter>()))
			{
				if (ownerDbObject.ObjectState == DbObjectState.New && ownerLocalDbObject.ObjectState == DbObjectState.New)
				{
					return false;
				}
                switch (ServiceManager.Messages.ShowMessage((IWin32Window)null, DbEditorsSR.EditorRefactorQuestion, Application.SafeTopLevelCaptionFormat,
                    DbHelpKeywords.DbRefactoringAskRenameDbExplorerDialog, new string[] { GlossaryRes.YesButton, GlossaryRes.NoButton, GlossaryRes.CancelButton }, 0, 2, MessageIcon.Question))
                {
                    case 0:
                        return true;

                    case 1:
                        return false;

                    case 2:
                        throw new OperationCanceledException();
				}
			}
			return false;
		}

		/// <summary>
		/// With a null collection this is a quick check that returns at the first rename found.
		/// With a collection, every rename is recorded as original object to local object. For a
		/// table, its columns and indexes are also scanned; other types stop after their own name.
		/// </summary>
		public bool GetRefactorRenamedObjects(IDbObject dbObject, IDbObject localObject, IDictionary<IDbObject, object> collection, ISchemaObjectNameConverter nameConverter)
		{
			var renamed = (dbObject as DbObject).SupportsRefactoring && nameConverter.Compare(dbObject.Name, localObject.Name,
					ValidateOptions.AlwaysDoubleQuoted | ValidateOptions.AcceptQuotedString | ValidateOptions.AsMaximum) != 0;
			if (renamed && (collection != null))
				collection[dbObject] = localObject;

			if ((renamed && (collection == null)) || (dbObject.ObjectType != "Table"))
				return renamed;

		    DbTable comparedObj = (DbTable)dbObject;
		    DbTable localObj = (DbTable)localObject;

            renamed |= DbObjectCollectionHasRenamedObjects(comparedObj.Columns, localObj.Columns, collection, nameConverter);
			if ((renamed && (collection == null)))
				return renamed;
            renamed |= DbObjectCollectionHasRenamedObjects(comparedObj.Indexes, localObj.Indexes, collection, nameConverter);

			return renamed;
		}

		/// <summary>
		/// For each created, refactor-capable local item, its original is found in iCol by OldName.
		/// Only columns and indexes carry one; other items look up null. A rename is counted when
		/// the found item's name differs, and with a null collection the method returns at the
		/// first rename.
		/// </summary>
		static private bool DbObjectCollectionHasRenamedObjects(DbObjectCollection iCol, DbObjectCollection localCol, IDictionary<IDbObject, object> collection, ISchemaObjectNameConverter nameConverter)
		{
		    bool bRenamed = false;

		    foreach (DbObject localObj in localCol)
			{
                if (!localObj.IsNotCreated && localObj.SupportsRefactoring)
                {
                    string oldObjectName = null;
                    var col = localObj as DbColumn;
                    if (col != null)
                    {
                        oldObjectName = col.OldName;
                    }
                    else
                    {
                        var index = localObj as DbIndex;
                        if (index != null)
                        {
                            oldObjectName = index.OldName;
                        }
                    }

                    int idx = iCol.IndexOf(oldObjectName);
                    DbObject iObj = idx == -1 ? null : iCol[idx];

                    if (iObj != null && nameConverter.Compare(iObj.Name, localObj.Name, ValidateOptions.AlwaysDoubleQuoted | ValidateOptions.AcceptQuotedString | ValidateOptions.AsMaximum) != 0)
                    {
                        bRenamed = true;

                        if (collection != null)
                        {
                            collection[iObj] = localObj;
                        }
                        else
                            return true;
                    }
                }
			}

			return bRenamed;
		}

        /// <summary>
        /// The GetEntriesDone handler is attached before the search starts, and the method then
        /// blocks on the preview form's modal dialog. The asynchronous handlers move the form
        /// through dependency, generation and execution phases and close it. Each handler removes
        /// itself when it fires.
        /// </summary>
        public string GetRefactorScript(IDbObject dbObject, IDbObject localDbObject, string newName, bool allowChangeScriptAction, bool visualizeForUpdate, bool allDatabases, IDictionary<IDbObject, GetScriptAction> scriptGetters = null)
        {
            if (dbObject == null)
                return string.Empty;

            string objFullName = dbObject.FullName;

            string outputLine = string.Format(CultureInfo.CurrentCulture, DbStringsRes.RenameWithRefactoringStart, objFullName, localDbObject == null ? newName : localDbObject.Name);
            ServiceManager.Output.OutputString("General", outputLine, false);

            // These fields carry per-run state into the event handlers that run after this method
            // starts the search.
            connection = dbObject.ConnectionSupport;
            this.scriptGetters = scriptGetters;

            refactorService.GetEntriesDone += new EventHandler<GetEntriesDoneEventArgs>(fkRefactor_GetEntriesDone);

            ServiceManager.Output.OutputString("General", DbStringsRes.RenameWithRefactoringGetDependentObjectsList, false);

            // Without a local object the dependents are found by the new name; with one they are
            // found by comparing the database object with the local copy.
            if (localDbObject == null)
            {
                refactorService.GetEntriesAsync(dbObject, newName, allDatabases);
            }
            else
            {
                refactorService.GetEntriesAsync(dbObject, localDbObject, allDatabases);
            }

            // Reset so that a previous run's executor or first error does not affect success
            // checks in this run.
            SqlExecutor = null;
            error = null;
            bool cancelled = false;

            previewForm = new ObjectRefactorPreviewForm(Container.ResolveDbLanguage(), allowChangeScriptAction, visualizeForUpdate);
            previewForm.Phase = RefactorPhase.DependencyCheck;
            previewForm.ApplyRefactor += new EventHandler(previewForm_ApplyRefactor);
            previewForm.CancelRefactor += new EventHandler(previewForm_CancelRefactor);

            try
            {
                previewForm.ShowDialog();
            }
            finally
            {
                previewForm.ApplyRefactor -= new EventHandler(previewForm_ApplyRefactor);
                previewForm.CancelRefactor -= new EventHandler(previewForm_CancelRefactor);
                // The phase is read before the form is disposed. Canceled, set by the
                // script-generation handler, makes the method throw after the "done" message is
                // printed.
                cancelled = previewForm.Phase == RefactorPhase.Canceled;
                previewForm.Dispose();
                previewForm = null;
            }

            outputLine = string.Format(CultureInfo.CurrentCulture, DbStringsRes.RenameWithRefactoringDone, objFullName);
            ServiceManager.Output.OutputString("General", outputLine, false);

			if (cancelled)
				throw new OperationCanceledException();

            // Returns the script stored by fkRefactor_GenerateScriptDone, which is formatted when
            // it was not executed.
            return script;
        }

        /// <summary>
        /// Puts the text into the refactor document's editor, opens and activates its window, and
        /// moves to the first recorded error if there is one.
        /// </summary>
        void FocusError(string text)
        {
            if (RefactoredScriptDocument == null)
                return;

            ((ITextEditor)RefactoredScriptDocument.Views["Code"].Control).Text = text;
            ServiceManager.Windows.CreateDocumentWindow(refactoredScriptDocument);
            ((IWindow)refactoredScriptDocument.Window).Activate();

            if (error != null)
                NavigateToError(error);
        }

		/// <summary>
		/// Cancels the background execution if a worker has been created, and any pending refactor
		/// service operation.
		/// </summary>
		void previewForm_CancelRefactor(object sender, EventArgs e)
		{
			if (worker != null)
			{
				worker.CancelAsync();
			}
			refactorService.CancelAsync();
		}

        /// <summary>
        /// Takes the entries as edited in the form and starts asynchronous script generation. For
        /// each entry, the matching script getter is looked up by the top-level object, meaning the
        /// owner for a child such as a column.
        /// </summary>
        void previewForm_ApplyRefactor(object sender, EventArgs e)
        {
            Entries = previewForm.Entries;

            previewForm.Phase = RefactorPhase.ScriptGeneration;
			refactorService.GenerateScriptDone += new EventHandler<GenerateScriptDoneEventArgs>(fkRefactor_GenerateScriptDone);

			if (scriptGetters != null)
			{
				foreach (IDbObjectRefactorEntry entry in Entries)
				{
					IDbObject o = entry.MainItem.RenamingOriginalObject.OwnerObject == null ? entry.MainItem.RenamingOriginalObject : entry.MainItem.RenamingOriginalObject.OwnerObject;
					entry.MainObjectScriptGetter = scriptGetters.ContainsKey(o) ? scriptGetters[o] : null;
				}
			}
			
			ServiceManager.Output.OutputString("General", DbStringsRes.RenameWithRefactoringGenScript, false);
			refactorService.GenerateScriptAsync(Entries);
        }

		/// <summary>
		/// Removes itself through the sender. An error is reported and marks the form Failed and
		/// closes it; a cancel only writes a message. On success the form receives the entries and
		/// moves to DependenciesReady. The form may be null if no dialog is open.
		/// </summary>
		void fkRefactor_GetEntriesDone(object sender, GetEntriesDoneEventArgs e)
		{
			((IDbObjectRefactor)sender).GetEntriesDone -= new EventHandler<GetEntriesDoneEventArgs>(fkRefactor_GetEntriesDone);
			if (e.Error != null)
			{
				ServiceManager.HandleException(sender, e.Error);
				if (previewForm != null)
				{
					previewForm.Phase = RefactorPhase.Failed;
					previewForm.Close();
				}
			}
			else if (e.Cancelled)
			{
                ServiceManager.Output.OutputString("General", DbErrorsRes.RefactorAborted, true);
			}
			else
			{
				Entries = e.Entries;
                if (previewForm != null)
                {
                    previewForm.Entries = Entries;
                    previewForm.Phase = RefactorPhase.DependenciesReady;
                }
			}
		}

		private void fkRefactor_GenerateScriptDone(object sender, GenerateScriptDoneEventArgs e)
		{
			// An error or a cancel closes the form; Canceled makes GetRefactorScript throw
			// OperationCanceledException.
			refactorService.GenerateScriptDone -= new EventHandler<GenerateScriptDoneEventArgs>(fkRefactor_GenerateScriptDone);

			if (e.Error != null)
			{
				ServiceManager.HandleException(this, e.Error);
				previewForm.Phase = RefactorPhase.Failed;
				previewForm.Close();
			}
			else if (e.Cancelled)
			{
				ServiceManager.Output.OutputString("General", DbErrorsRes.RefactorAborted, true);
				previewForm.Phase = RefactorPhase.Canceled;
				previewForm.Close();
			}
			else
			{
				script = e.Script;
				var builder = new StringBuilder();
				// Without script getters, each piece from ProcessScript is appended with an empty
				// line between pieces; a piece that already starts with a newline gets just one
				// line break. The base ProcessScript passes the script once, so it stays
				// unchanged.
				if (scriptGetters == null)
				{
					ProcessScript(e.Script, workingScript =>
					{
						if (builder.Length > 0)
						{
							builder.AppendLine();
							if (!workingScript.StartsWith(Environment.NewLine, StringComparison.CurrentCultureIgnoreCase))
								builder.AppendLine();
						}
						builder.Append(workingScript);
					});
					script = builder.ToString();
				}

				if (previewForm.ExecuteScript)
				{
					previewForm.Phase = RefactorPhase.ScriptExecution;
					// The executor reports errors back through AddError on this helper, does not
					// show its own messages, and stops at the first error.
					SqlExecutor = Container.Resolve<ISqlExecutor>();
					SqlExecutor.ConnectionSupport = connection;
					SqlExecutor.ErrorProvider = this;
					((IPropertyProvider)SqlExecutor).SetProperty("ShowErrorMessages", false);
					((IPropertyProvider)SqlExecutor).SetProperty("PropertyStopOnError", true);
					SqlExecutor.Moniker = "moniker";

					worker = new BackgroundWorker();
					worker.WorkerSupportsCancellation = true;
					// Each ProcessScript piece runs as a separate executor run in order. With
					// script getters the whole script runs once. SqlExecutor.Sql ends up holding
					// the last text run, which the failure path shows.
					worker.DoWork += (tempSender, tempArgs) =>
					{
						if (scriptGetters == null)
						{
							ProcessScript(e.Script, tempScript =>
							{
								SqlExecutor.Sql = tempScript;
								((Devart.Shell.Common.AsyncOperation.AsyncOperation)SqlExecutor).Start(true);
							});
							return;
						}
						SqlExecutor.Sql = script;
						((Devart.Shell.Common.AsyncOperation.AsyncOperation)SqlExecutor).Start(true);
					};
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(sqlExecutor_ExecuteCompleted);
					ServiceManager.Output.OutputString("General", DbStringsRes.RenameWithRefactoringRunScript, false);
					worker.RunWorkerAsync(script);
					// Returns while the dialog stays open; sqlExecutor_ExecuteCompleted closes it
					// when execution ends.
					return;
				}

				// When the script is not executed, the form closes as Completed, and the script is
				// formatted before it is stored and optionally shown with a header.
				previewForm.Phase = RefactorPhase.Completed;
				previewForm.Close();

				ICodeFormatter formatter = Container.ResolveDbLanguage().CreateFormatter();
				script = formatter.FormatText(script);

				if (previewForm.ShowScript)
				{
					FocusError(GenerateScriptHeader(connection, ScriptHeaderExtensions.All) + Environment.NewLine + script);
				}
			}
		}


		/// <summary>
		/// The base helper hands over the whole script once. Overrides may call the delegate
		/// several times to split the script into separately executed parts.
		/// </summary>
		protected virtual void ProcessScript(string script, Action<string> executionDelegate)
		{
			executionDelegate(script);
		}

        void sqlExecutor_ExecuteCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On cancellation, an executor that has not finished is cancelled as well.
            if ((e.Cancelled) && (!SqlExecutor.IsDone))
            {
                SqlExecutor.Cancel();
            }

            if (previewForm != null)
            {
                // Success requires both no error reported through AddError and no exception from
                // the worker.
                previewForm.Phase = (error == null && e.Error == null) ? RefactorPhase.Completed : RefactorPhase.Failed;
                previewForm.Close();
            }
            if (error == null && e.Error == null)
            {
                var manager = connection.DbObjectManager;

                foreach (IDbObjectRefactorEntry entry in Entries)
                {
                    IDbObject obj = entry.MainItem.RenamingOriginalObject;

                    string oldFullName = obj.FullName;

                    // The new name comes from the entry's unvalidated text with quotes removed.
                    // The old full name was read first, so the object manager can move the object
                    // from its old name to its new one.
                    obj.Name = ServiceManager.GetContainer(obj.ConnectionSupport.Provider).Resolve<ISchemaObjectNameConverter>().ClearQuotes(entry.MainItem.RenameWithNotValidatedText);

                    // A NotExistedException for one entry skips that entry's cache update and goes
                    // on with the rest.
                    try
                    {
                        obj.CheckObjectValid();

                        manager.RenameObject(obj, obj.FullName, oldFullName);

                        manager.ModifyObject(obj, true);

                        IDbObject ownerObj = obj.OwnerObject;
                        if (ownerObj != null)
                        {
                            ownerObj.ConnectionSupport.DbObjectManager.ModifyObject(ownerObj);
                        }
                    }
                    catch (NotExistedException)
                    {
                    }
                }
            }
            else
            {
                // Shows the last SQL text given to the executor in the refactor document. Only
                // worker exceptions derived from SystemException are passed to the global handler.
                FocusError(GenerateScriptHeader(connection, ScriptHeaderExtensions.All) + Environment.NewLine + SqlExecutor.Sql);

                if (e != null && e.Error != null)
                {
                    if(e.Error is SystemException)
                        ServiceManager.HandleException(this, e.Error);
                }
            }

            // The executor is disposed and cleared on both outcomes, so each run resolves a new
            // one.
            SqlExecutor.TryDispose();
            SqlExecutor = null;
        }


        #endregion

        #region Error handling

        /// <summary>
        /// The error is tied to the refactor document and its moniker rather than the moniker
        /// argument, and value must be a TextSpan. Every error goes to the error list, but only the
        /// first is kept for navigation and for the failure check.
        /// </summary>
        public IError AddError(ErrorCategory category, string description, string moniker, object value)
		{
			IError newError = new Error((IErrorProvider)RefactoredScriptDocument, category, description, RefactoredScriptDocument.Moniker, (TextSpan)value);
			ServiceManager.ErrorList.Add(newError);
			if (error == null)
				error = newError;
			return newError;
		}

        /// <summary>
        /// Navigation is possible once the refactor document exists; the error argument is not
        /// checked.
        /// </summary>
        public bool CanNavigate(IError error)
        {
            return refactoredScriptDocument != null;
        }

        public void NavigateToError(IError error)
        {
            ((IErrorProvider)RefactoredScriptDocument).NavigateToError(error);
        }

        /// <summary>
        /// Nothing is kept per error, so removal needs no action.
        /// </summary>
        public void OnRemoveError(IError error) { }

		#endregion
    }
}
