/*
 * Rename dialog for a single database object. It shows the object's owner and its current name
 * with quoting removed, hides several base options, and adds a check box for searching
 * dependencies in all databases. The OK button stays disabled until the new name differs from the
 * old one, ignoring quotes and trim symbols. On apply, it asks the container's IDbObjectEditHelper
 * to rename the object.
 */
using Devart.DbForge.Utils;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Action;
using Devart.DbForge.DbObjects.Extensions;

using Devart.Shell.Controls;

using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Devart.DbForge.Data.PostgreSql.DataManager;
using Devart.Shell;
using Devart.Shell.Icons;
using Devart.Shell.ImageProviders;

using Devart.DbForge.Data;
using Devart.Shell.Commands;
using DevExpress.XtraEditors;

namespace Devart.DbForge
{
	public class ObjectRefactorRenameForm : RenameForm
	{
		#region  Member Variables

		DevExpress.XtraEditors.CheckEdit chkAllDatabases;
		
		private IDbObject dbObject;
		#endregion

		#region Contructors/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectRefactorRenameForm"/> class.
		/// </summary>
		public ObjectRefactorRenameForm(IIocContainer container, IDbObject dbObject) : base(container)
		{
			// InitializeForm creates the check box that LoadStrings then relabels, so the order
			// matters.
			InitializeForm();
			LoadStrings();
			this.dbObject = dbObject;
			edLocation.Text = this.dbObject.Owner;
			// The unquoted, trimmed name is both shown and stored as OldName, which
			// OnRenameTextChanged compares against.
			edRename.Text = this.Options.OldName = this.nameConverter.Validate(this.dbObject.Name, ValidateOptions.DoNotQuote | ValidateOptions.UnQuoted | ValidateOptions.TrimSymbols);
		}
		#endregion

		protected override string HelpKeyword
		{
			get { return DbHelpKeywords.DbRefactoringRenameDialog; }
		}
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeForm()
		{
			this.chkAllDatabases = new DevExpress.XtraEditors.CheckEdit();
			// chkAllDatabases
			//
			this.chkAllDatabases.Checked = false;
			this.chkAllDatabases.Location = new System.Drawing.Point(9, 90);
			this.chkAllDatabases.Name = "chkAllDatabases";
			this.chkAllDatabases.Properties.AutoWidth = true;
			this.chkAllDatabases.Text = "Search dependencies in &all databases";
			// Comment, overload, preview and string options from the base dialog do not apply to
			// this rename and are hidden.
			this.chkComments.Visible = false;
			this.chkOverloads.Visible = false;
			this.chkPreview.Visible = false;
			this.chkStrings.Visible = false;

			this.Controls.Add(this.chkAllDatabases);
			this.ClientSize = new System.Drawing.Size(395, 210);
			this.MinimumSize = new Size(395, 220);
			this.Size = new System.Drawing.Size(395, 190);
		}
		/// <summary>
		/// Loads strings from resource.
		/// </summary>
		private void LoadStrings()
		{
			this.chkAllDatabases.Text = DbEditorsRes.ObjectRefactorRenameForm_chkAllDatabases_Text;
		}

		#endregion

		protected override void OnApply()
		{
			base.OnApply();
			// The quotes are removed from the new name before renaming, and the check box decides
			// whether dependencies are searched in all databases.
			container.Resolve<IDbObjectEditHelper>().RenameObject(dbObject, nameConverter.ClearQuotes(edRename.Text), false, chkAllDatabases.Checked);
		}

		protected override void OnRenameTextChanged()
		{
			base.OnRenameTextChanged();
			// Keeps the base rule and also requires a real change, so a name that differs only by
			// quoting or trim symbols leaves OK disabled.
			btOk.Enabled = btOk.Enabled && nameConverter.Compare(Options.NewName, Options.OldName, ValidateOptions.DoNotQuote | ValidateOptions.UnQuoted | ValidateOptions.TrimSymbols) != 0;
		}
	}
}
