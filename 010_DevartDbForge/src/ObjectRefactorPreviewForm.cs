/*
 * Previews a rename refactoring of database objects and lets the user choose which occurrences to
 * change before applying it. Assigning Entries sorts the entries and their dependencies, then
 * builds a tree with one root per renamed object, a child per dependent object and a leaf per
 * matching text line. It also hides the wait panel that the constructor showed. Check-state
 * changes set PerformRenaming on the tagged items and queue them in toUpdateResultsList. Selecting
 * a node shows the dependent object's text with markers. Apply raises ApplyRefactor, and closing
 * may raise CancelRefactor depending on the Phase value the caller sets.
 */
using System;
using System.Collections.Generic;
using Devart.Shell.Controls;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using Devart.Shell.Common;
using DevExpress.XtraGrid;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraBars.Localization;
using DevExpress.XtraTreeList;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using System.Globalization;
using Devart.Shell;
using DevExpress.XtraTreeList.Nodes;
using Wintellect.PowerCollections;
using Devart.DbForge.Utils;
using Devart.Shell.Plugins;
using Devart.Shell.Resources;
using Devart.DbForge.Data;
using Devart.Shell.Interfaces;
using Devart.Shell.Properties;
using Devart.DbForge.Action;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Resources;

namespace Devart.DbForge
{
	/// <summary>
	/// Orders items by dependent object full name (current culture, case-insensitive), then by the
	/// Top and then the Left of the text span. For example, two items in the same object at (Top 3,
	/// Left 10) and (Top 3, Left 2) sort with the second first. Equal positions return 0.
	/// </summary>
	internal class ObjectRefactorItemComparer: IComparer<IDbObjectRefactorItem>
	{
		public int Compare(IDbObjectRefactorItem a, IDbObjectRefactorItem b)
		{
			int result = string.Compare(a.DependentObject.FullName, b.DependentObject.FullName, StringComparison.CurrentCultureIgnoreCase);
			if (result != 0) return result;
			if (a.Address.TextSpan.Top < b.Address.TextSpan.Top) return -1;
			if (a.Address.TextSpan.Top > b.Address.TextSpan.Top) return 1;
			if (a.Address.TextSpan.Left < b.Address.TextSpan.Left) return -1;
			if (a.Address.TextSpan.Left > b.Address.TextSpan.Left) return 1;
			return 0;
		}
	}

	public class ObjectRefactorPreviewForm : RenamePreviewForm
	{
		/// <summary>
		/// Image index used for every leaf node that shows a matching text line.
		/// </summary>
		private const int DependencyImageIndex = 48;

		private IList<IDbObjectRefactorEntry> listEntries;
		/// <summary>
		/// Items whose text markers were created for the last selection, kept so those markers can
		/// be deleted when the selection changes.
		/// </summary>
		private List<IDbObjectRefactorItem> listMarkers;
		/// <summary>
		/// Item currently shown in the preview editor; reselecting it skips the marker rebuild.
		/// </summary>
		private IDbObjectRefactorItem lastSelectedMarker;
		private CheckEdit chkDoNotExecuteScript;
		private WaitControl waitControl;
		private PanelControl pnWait;
		/// <summary>
		/// The constructor sets this to Completed, so closing does not prompt until the caller
		/// assigns another phase.
		/// </summary>
		private RefactorPhase phase = RefactorPhase.None;

		/// <summary>
		/// Occurs when Apply button is clicked.
		/// </summary>
		public event EventHandler ApplyRefactor;

		/// <summary>
		/// Occurs when preview window is closed.
		/// </summary>
		public event EventHandler CancelRefactor;

		/// <summary>
		/// Initializes a new instance of the ObjectRefactorPreviewForm class.
		/// </summary>
		public ObjectRefactorPreviewForm(IDbLanguageService languageService,
			bool allowChangeScriptAction, bool visualizeForUpdate)
			: base(languageService, true)
		{
			// InitializeForm creates the check box, wait control and wait panel, so it must run
			// before LoadStrings and the lines below use them.
			InitializeForm();
			LoadStrings();
			// The wait panel fills the form and is brought to the front so it covers the base
			// form's controls.
			pnWait.BringToFront();
			chkDoNotExecuteScript.Visible = allowChangeScriptAction;
			// When changing the script action is not allowed, the box is hidden and checked, so
			// ExecuteScript returns false and only a script is produced.
			chkDoNotExecuteScript.Checked = !allowChangeScriptAction;
			if (!visualizeForUpdate)
				btApply.Text = DbEditorsSR.GenerateRefactorScript;

			phase = RefactorPhase.Completed;
			// Keeps the wait panel up and Apply disabled until Entries is assigned.
			ShowWaitBox(true);
		}

		protected override string HelpKeyword
		{
			get { return DbHelpKeywords.DbRefactoringPreviewDialog; }
		}

		/// <summary>
		/// Gets and sets current form phase.
		/// </summary>
		public RefactorPhase Phase
		{
			get { return phase; }
			set { phase = value; }
		}

		/// <summary>
		/// Gets flag indicating whether entries should be executed or only script will be displayed.
		/// </summary>
		public bool ExecuteScript
		{
			// Inverse of the check box: checked means generate the script without updating the
			// database.
			get { return !chkDoNotExecuteScript.Checked; }
		}

		/// <summary>
		/// Gets check box for displaying of refactor script.
		/// </summary>
		public bool ShowScript
		{
			// Reports the check box visibility, which the constructor sets from
			// allowChangeScriptAction.
			get { return chkDoNotExecuteScript.Visible; }
		}

		/// <summary>
		/// Gets or sets list of refactor entries.
		/// </summary>
		public IList<IDbObjectRefactorEntry> Entries
		{
			get { return listEntries; }
			set
			{
				// Assigning the same list reference again does nothing, so the sort and the tree
				// rebuild are skipped.
				if (listEntries == value) return;
				listEntries = value;
				// Sorts the caller's list itself by renamed object full name, so the roots appear
				// alphabetically and the caller sees the new order.
				Algorithms.SortInPlace(listEntries, delegate(IDbObjectRefactorEntry a, IDbObjectRefactorEntry b)
				{
					return string.Compare(a.MainItem.RenamingOriginalObject.FullName,
						b.MainItem.RenamingOriginalObject.FullName, StringComparison.CurrentCultureIgnoreCase);
				});
				
				foreach (var entry in listEntries)
				{
					// Dependencies are sorted in place as well, so lines in the tree follow object
					// name and text position.
					Algorithms.SortInPlace<IDbObjectRefactorItem>(entry.Dependencies, new ObjectRefactorItemComparer());
				}
				// Fills the tree and selects the first item, then hides the wait panel and enables
				// Apply.
				UpdateTreeList();
				SelectFirstItem();
				ShowWaitBox(false);

				// update labels
				var text = new StringBuilder();
				text.Append(DbEditorsRes.ObjectRefactorPreviewForm_lbPreview_Text);
				text.Append(" ");
				for (var i = 0; i < listEntries.Count; i++)
				{
					IDbObjectRefactorEntry entry = listEntries[i];
					text.AppendFormat(CultureInfo.CurrentCulture, DbEditorsSR.RenameTo, entry.MainItem.OriginalText, entry.MainItem.RenameWithNotValidatedText);
					text.Append(i < listEntries.Count - 1 ? ", " : ".");
				}
				lbRename.Text = text.ToString();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Finished or failed runs close without a prompt.
			if (phase == RefactorPhase.Completed || phase == RefactorPhase.Failed)
				return;

			// Once dependencies are ready, the form closes without a prompt and without raising
			// CancelRefactor; only the phase is marked Canceled.
			if (phase == RefactorPhase.DependenciesReady)
			{
				phase = RefactorPhase.Canceled;
				return;
			}

			string msg = DbEditorsSR.AskObjectRefactorAbort;
			// During script execution the prompt also warns that the database may be left in an
			// indeterminate state.
			if (phase == RefactorPhase.ScriptExecution)
				msg += Environment.NewLine + DbEditorsSR.DbIndeterminateState;

			// Button index 1 is Cancel, which keeps the form open; choosing Abort marks the phase
			// Canceled and raises CancelRefactor.
			if (ServiceManager.Messages.ShowMessage(this, msg, Application.SafeTopLevelCaptionFormat,
				new string[] { GlossaryRes.AbortButton, GlossaryRes.CancelButton }, 1, 1, MessageIcon.Question) == 1)
			{
				e.Cancel = true;
				return;
			}
			phase = RefactorPhase.Canceled;
			if (CancelRefactor != null)
				CancelRefactor(this, EventArgs.Empty);
		}

		protected override void NodeCheckStateChanged(TreeListNode node)
		{
			// For an entry node only the main item's flag changes. An item node's flag changes and
			// the item is queued for a result update. Object nodes are ignored.
			var entry = node.Tag as IDbObjectRefactorEntry;
			if (entry != null)
			{
				entry.MainItem.PerformRenaming = node.CheckState != CheckState.Unchecked;
				return;
			}
			var item = node.Tag as IDbObjectRefactorItem;
			if (item != null)
			{
				item.PerformRenaming = node.CheckState != CheckState.Unchecked;
				toUpdateResultsList.Add(item);
			}
		}

		#region TreeList updating
		/// <summary>
		/// Updates tree list.
		/// </summary>
		private void UpdateTreeList()
		{
			// Only clears check marks; the nodes are created below by CreateTreeListNode.
			tlChanges.UncheckAll();

			// filling tree list
			foreach(IDbObjectRefactorEntry entry in listEntries)
			{
				IDbObject renamingObject = entry.MainItem.RenamingOriginalObject;
				// Root node for each entry, tagged with the entry itself.
				TreeListNode mainNode = CreateTreeListNode(renamingObject.Name, entry, GetImageIndex(renamingObject), null);
				// The schema of a nested object comes from its owner object, otherwise from its
				// own Owner.
				string renamingObjectSchema = renamingObject.OwnerObject == null ? renamingObject.Owner : renamingObject.OwnerObject.Owner;

				foreach (IDbObjectRefactorItem item in entry.Dependencies)
				{
					IDbObject dependentObject = item.DependentObject;
					// Several dependencies in the same object share one object node, which is
					// found among the root's direct children.
					TreeListNode objectNode = FindNodeByTag(mainNode.Nodes, dependentObject);
					if (objectNode == null)
					{
						// The schemas are compared with quotes and trim symbols ignored. A
						// dependent object in another schema is labelled with its FullName,
						// otherwise with its Name.
						bool differentSchemas = languageService.NameConverter.Compare(renamingObjectSchema,
							dependentObject.OwnerObject == null ? dependentObject.Owner : dependentObject.OwnerObject.Owner,
							ValidateOptions.DoNotQuote | ValidateOptions.UnQuoted | ValidateOptions.TrimSymbols) != 0;
						
						objectNode = CreateTreeListNode(differentSchemas ? dependentObject.FullName : dependentObject.Name,
							dependentObject, GetImageIndex(dependentObject), mainNode);
					}
					// Leaf node for the dependency, labelled with its matching text line and
					// tagged with the item.
					CreateTreeListNode(item.MatchTextLine, item, DependencyImageIndex, objectNode);
				}

				// by default, we apply refactoring to parent and its' childs
				if (entry.Dependencies.Count > 0)
					tlChanges.CheckAll();
			}
		}

		/// <summary>
		/// Updates node text and check state.
		/// </summary>
		protected override void UpdateChildrenCheckState(TreeListNode node)
		{
			// For entry nodes, the main item and all its siblings take the node's check state and
			// are queued for a result update. Children are forced to match only when the node is
			// fully checked or unchecked. An indeterminate state leaves them as they are. Other
			// nodes use the base handling.
			var entry = node.Tag as IDbObjectRefactorEntry;
			if (entry != null)
			{
				entry.MainItem.PerformRenaming = node.CheckState != CheckState.Unchecked;
				toUpdateResultsList.Add(entry.MainItem);
				foreach (IDbObjectRefactorItem item in entry.Siblings)
				{
					toUpdateResultsList.Add(item);
					item.PerformRenaming = entry.MainItem.PerformRenaming;
				}
				if (node.CheckState != CheckState.Indeterminate)
					UpdateChildren(node);
			}
			else
			{
				base.UpdateChildrenCheckState(node);
			}
		}

		/// <summary>
		/// Recursively copies the node's check state to every descendant. A tagged item's
		/// PerformRenaming becomes true only for a fully Checked state.
		/// </summary>
		private void UpdateChildren(TreeListNode node)
		{
			foreach (TreeListNode childNode in node.Nodes)
			{
				childNode.CheckState = node.CheckState;
				var item = childNode.Tag as IDbObjectRefactorItem;
				if (item != null)
					item.PerformRenaming = node.CheckState == CheckState.Checked;
				UpdateChildren(childNode);
			}
		}
		#endregion

		/// <summary>
		/// Loads strings from resources.
		/// </summary>
		private void LoadStrings()
		{
			chkDoNotExecuteScript.Text = DbEditorsRes.ObjectRefactorPreviewForm_chkDoNotExecuteScript_Text;
		}

		protected override void Apply()
		{
			// The wait text changes to the executing message only when the database will be
			// updated; otherwise it keeps the preparing text set in InitializeForm.
			base.Apply();
			if (ExecuteScript)
				waitControl.Description = DbEditorsSR.RefactoringExecuting;
			// The wait panel and the disabled Apply button are set before ApplyRefactor is raised,
			// so the handler runs with the form already locked.
			ShowWaitBox(true);

			if (ApplyRefactor != null)
				ApplyRefactor(this, EventArgs.Empty);
		}

		protected override void AfterSelect(TreeListNode node)
		{
			base.AfterSelect(node);
			// Resolves the clicked node to the node that carries an entry or item. Object nodes
			// and untagged nodes resolve to their first child.
			TreeListNode formTag = node;
			// Walks down the first children until a node tagged with an entry or item is found.
			// Every untagged or object node is assumed to have at least one child.
			while (formTag.Tag == null || formTag.Tag is IDbObject)
			{
				formTag = formTag.Nodes[0];
			}
			// An entry node resolves to its main item, and any other resolved node must be tagged
			// with an item.
			IDbObjectRefactorItem selectedItem = null;
			var entry = formTag.Tag as IDbObjectRefactorEntry;
			if (entry != null)
			{
				selectedItem = entry.MainItem;
			}
			else
			{
				selectedItem = (IDbObjectRefactorItem)formTag.Tag;
			}
			ShowItemToRenameInSpread(selectedItem);
			// node selected from grid not by mouse
			if (node == formTag)
			{
				NavigateToResult(selectedItem);
			}
		}

		/// <summary>
		/// While an entry node is focused, the marker at the main item's address shows
		/// RenameWithText; every other marker uses the base text.
		/// </summary>
		protected override string GetTextForMarker(IRefactorItem item)
		{
			var focusedEntry = tlChanges.FocusedNode.Tag as IDbObjectRefactorEntry;
			if (focusedEntry != null)
			{
				if (item.Address == focusedEntry.MainItem.Address)
					return focusedEntry.MainItem.RenameWithText;
			}
			return base.GetTextForMarker(item);
		}

		protected override void AdjustControls()
		{
			// The wait control is recentred on layout, resize and handle creation so it stays in
			// the middle as the form size changes.
			AdjustWaitPosition();
			base.AdjustControls();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			AdjustWaitPosition();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			AdjustWaitPosition();
		}

		/// <summary>
		/// Searches top child nodes of given parent for a node with an assigned idbobject.
		/// </summary>
		/// <param name="nodes">Nodes to search</param>
		/// <param name="findObject">The object.</param>
		/// <returns>Found node.</returns>
		private TreeListNode FindNodeByTag(TreeListNodes nodes, IDbObject findObject)
		{
			// Looks only at direct children and compares by reference. It matches object nodes, or
			// entry nodes whose renamed object is the given object, and returns null when nothing
			// matches.
			foreach (TreeListNode node in nodes)
			{
				if ((node.Tag is IDbObject && node.Tag == findObject)
					|| (node.Tag is IDbObjectRefactorEntry && ((IDbObjectRefactorEntry)node.Tag).MainItem.RenamingOriginalObject == findObject))
					return node;
			}
			return null;
		}

		private void AdjustWaitPosition()
		{
			if (waitControl == null) return;
			// The control's bottom edge sits at the vertical centre, and it is centred
			// horizontally. For example, a 500×400 form with a 200×60 control gives left 150 and
			// top 140.
			int top = Height/2 - waitControl.Height;
			int left = Width/2 - waitControl.Width/2;
			waitControl.Location = new Point(left, top);
		}

		/// <summary>
		/// Gets image index for the specified idbobject.
		/// </summary>
		/// <param name="dbObject">Object</param>
		/// <returns>Image index</returns>
		private int GetImageIndex(IDbObject dbObject)
		{
			// The image comes from the node factory of the object's connection support, chosen by
			// object type.
			return dbObject.ConnectionSupport.DbObjectNodeFactory.GetNodeImageIndex(dbObject.ObjectType);
		}

		/// <summary>
		/// Shows wait box.
		/// </summary>
		/// <param name="show">Show wait box</param>
		private void ShowWaitBox(bool show)
		{
			// The wait panel and the Apply button are mutually exclusive: Apply is enabled only
			// while the panel is hidden.
			pnWait.Visible = show;
			btApply.Enabled = !show;
		}

		/// <summary>
		/// Clears markers for the select item.
		/// </summary>
		/// <param name="item">The item.</param>
		private void ClearMarkers(IDbObjectRefactorEntry item)
		{
			// Empties the preview editor and drops the marker list.
			previewEditor.Text = string.Empty;
			listMarkers = null;
		}

		/// <summary>
		/// Shows item to rename in editors.
		/// </summary>
		/// <param name="selectedItem">Selected item.</param>
		private void ShowItemToRenameInSpread(IDbObjectRefactorItem selectedItem)
		{
			// Reselecting the same item leaves the editor and its markers untouched.
			if (lastSelectedMarker == selectedItem)
				return;
			currentResult = null;
			// remove old markers
			foreach (IDbObjectRefactorEntry item in Entries)
			{
				// If the last selection was an entry's main item, the list is rebuilt from that
				// entry's dependencies, main item and siblings so all their markers are removed.
				// Otherwise the list from the last call is used.
				if (lastSelectedMarker == item.MainItem)
				{
					listMarkers = new List<IDbObjectRefactorItem>(item.Dependencies);
					listMarkers.Add(lastSelectedMarker);
					listMarkers.AddRange(item.Siblings);
				}
			}

			if (listMarkers != null)
			{
				foreach (IRefactorItem item in listMarkers)
				{
					if (item.TextMarker != null)
					{
						item.TextMarker.Delete();
						item.TextMarker = null;
					}
				}
			}
			lastSelectedMarker = selectedItem;
			// update markers
			listMarkers = new List<IDbObjectRefactorItem>();

			//find refactor group
			var mainNode = FindNodeByTag(tlChanges.Nodes, selectedItem.RenamingOriginalObject);
			// No object node under the root means the selection is the renamed object itself. Its
			// markers are then the main item and its siblings; otherwise they are every item
			// listed under the dependent object's node.
			TreeListNode objectNode = FindNodeByTag(mainNode.Nodes, selectedItem.DependentObject);

			if (objectNode == null)
			{
				var entry = (IDbObjectRefactorEntry)mainNode.Tag;
				listMarkers.Add(entry.MainItem);
				listMarkers.AddRange(entry.Siblings);
			}
			else
			{
				foreach (TreeListNode node in objectNode.Nodes)
				{
					listMarkers.Add((IDbObjectRefactorItem)node.Tag);
				}
			}

			listMarkers.Reverse();
			// The editor text is replaced with the dependent object's text before the markers are
			// created on it.
			previewEditor.Text = selectedItem.DependentObjectText;
			UpdateCurrentListMarkers(
				listMarkers.ConvertAll<IRefactorItem>(
					delegate(IDbObjectRefactorItem it) { return it; }
					)
				);
		}
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeForm()
		{
			// Only these three controls are created here; the tree, label and buttons configured
			// below come from the base form.
			this.chkDoNotExecuteScript = new DevExpress.XtraEditors.CheckEdit();
			this.waitControl = new WaitControl();
			this.pnWait = new DevExpress.XtraEditors.PanelControl();

			this.SuspendLayout();
			// tlChanges
			//
			this.tlChanges.OptionsSelection.MultiSelect = false;
			// Long rename summaries are cut with an ellipsis and the label grows vertically.
			this.lbRename.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
			this.lbRename.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.lbRename.Size = new Size(499, 13);
			//
			// chkDoNotExecuteScript
			//
			this.chkDoNotExecuteScript.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.chkDoNotExecuteScript.Location = new System.Drawing.Point(3, 542);
			this.chkDoNotExecuteScript.Name = "chkDoNotExecuteScript";
			this.chkDoNotExecuteScript.Properties.AutoWidth = true;
			this.chkDoNotExecuteScript.Size = new System.Drawing.Size(150, 23);
			this.chkDoNotExecuteScript.TabIndex = 5;
			// Replaced by the resource text in LoadStrings.
			this.chkDoNotExecuteScript.Text = "&Generate script without updating database";
			// 
			// waitControl
			// 
			this.waitControl.AutoSize = true;
			this.waitControl.Caption = CommonServicesSR.PleaseWait;
			this.waitControl.Description = DbEditorsSR.RefactoringPrepare;
			this.waitControl.BorderStyle = BorderStyle.None;
			this.waitControl.Name = "waitControl";
			//
			// pnWait
			//
			this.pnWait.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			// Docked to fill the whole form; the constructor brings it to the front so it hides
			// the tree while waiting.
			this.pnWait.Dock = DockStyle.Fill;
			this.pnWait.Location = new System.Drawing.Point(0, 0);
			this.pnWait.Name = "pnWait";
			this.pnWait.Visible = true;
			this.pnWait.Controls.Add(this.waitControl);
			//
			// btCancel
			//
			this.btCancel.Location = new System.Drawing.Point(415, 544);
			this.btCancel.Size = new System.Drawing.Size(85, 23);

			// btApply
			//
			this.btApply.Location = new System.Drawing.Point(315, 544);
			this.btApply.Size = new System.Drawing.Size(85, 23);

			//
			// tlpLayout
			//
			this.tlpLayout.Controls.Add(this.chkDoNotExecuteScript, 0, 1);
			//
			// ObjectRefactorPreviewForm
			//
			Controls.Add(this.pnWait);
			this.MinimumSize = new System.Drawing.Size(500, 280);

			this.ResumeLayout(false);
		}
		#endregion
	}
}
