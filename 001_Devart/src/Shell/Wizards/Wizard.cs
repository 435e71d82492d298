using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Devart.Shell
{
  /// <summary>
  /// What a wizard page sees of its wizard.
  /// </summary>
  public interface IWizard
  {
    IIocContainer Container { get; }

    IWin32Window Window { get; }
  }
}

namespace Devart.Shell.Wizards
{
  /// <summary>
  /// A wizard: a header with the page's caption and description, the pages in the order they are
  /// registered, and Back, Next, Finish and Cancel. Finish saves every page, asks IsWizardValid and
  /// then runs Execute.
  /// </summary>
  public class Wizard : Form, IWizard
  {
    private sealed class PageInfo
    {
      public Type Type;
      public string Id, Caption, Description, HelpKeyword;
      public WizardPage Page;
    }

    private readonly List<PageInfo> pages = new List<PageInfo>();
    private readonly Label captionLabel = new Label { Dock = DockStyle.Top, Height = 22, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
    private readonly Label descriptionLabel = new Label { Dock = DockStyle.Top, Height = 30 };
    private readonly Panel pageHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
    private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
    protected readonly Button btBack = new Button { Text = "< &Back" };
    protected readonly Button btNext = new Button { Text = "&Next >" };
    protected readonly Button btFinish = new Button { Text = "&Finish" };
    protected readonly Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
    private int current = -1;

    public Wizard(IIocContainer container)
    {
      Container = container;
      MinimalSizeCorrection = Point.Empty;
      StartPosition = FormStartPosition.CenterParent;
      Size = new Size(720, 560);
      MinimizeBox = false;
      ShowInTaskbar = false;
      buttons.Controls.AddRange(new Control[] { btCancel, btFinish, btNext, btBack });
      Controls.Add(pageHost);
      Controls.Add(descriptionLabel);
      Controls.Add(captionLabel);
      Controls.Add(buttons);
      CancelButton = btCancel;
      btBack.Click += delegate { ShowPage(current - 1); };
      btNext.Click += delegate { if (SavePage()) ShowPage(current + 1); };
      btFinish.Click += delegate { Finish(); };
    }

    public IIocContainer Container { get; private set; }

    public IWin32Window Window
    {
      get { return this; }
    }

    /// <summary>
    /// Added to the wizard's minimum size when it is shown.
    /// </summary>
    public Point MinimalSizeCorrection { get; set; }

    protected virtual string WizardCaption
    {
      get { return Text; }
    }

    public WizardPage CurrentPage
    {
      get { return current < 0 ? null : pages[current].Page; }
    }

    protected void RegisterPage(Type pageType, string id, string caption, string description, string helpKeyword)
    {
      pages.Add(new PageInfo { Type = pageType, Id = id, Caption = caption, Description = description, HelpKeyword = helpKeyword });
    }

    protected virtual void RegisterPages()
    {
    }

    /// <summary>
    /// Makes the page of a registered type; the page gets this wizard.
    /// </summary>
    protected virtual WizardPage CreatePage(Type pageType)
    {
      return (WizardPage)Activator.CreateInstance(pageType, new object[] { this });
    }

    public WizardPage GetPage(string pageId)
    {
      PageInfo info = pages.FirstOrDefault(p => p.Id == pageId);
      return info == null ? null : EnsurePage(info);
    }

    private WizardPage EnsurePage(PageInfo info)
    {
      if (info.Page == null)
      {
        info.Page = CreatePage(info.Type);
        info.Page.Dock = DockStyle.Fill;
        info.Page.Visible = false;
        pageHost.Controls.Add(info.Page);
      }
      return info.Page;
    }

    protected virtual bool IsPageValid(string pageId)
    {
      PageInfo info = pages.FirstOrDefault(p => p.Id == pageId);
      return info != null && (info.Page == null || info.Page.IsValid);
    }

    protected virtual bool IsWizardValid()
    {
      return pages.All(p => IsPageValid(p.Id));
    }

    /// <summary>
    /// Does the wizard's work after Finish; false keeps the wizard open.
    /// </summary>
    protected virtual bool Execute()
    {
      return true;
    }

    /// <summary>
    /// The pages follow each other as registered; called when a page's state changes which pages
    /// can be reached.
    /// </summary>
    public void ChangeSequence()
    {
      UpdateButtons();
    }

    protected override void OnLoad(EventArgs e)
    {
      Text = WizardCaption;
      if (pages.Count == 0)
        RegisterPages();
      MinimumSize = new Size(600 + MinimalSizeCorrection.X, 450 + MinimalSizeCorrection.Y);
      base.OnLoad(e);
      ShowPage(0);
    }

    public void ShowPage(int index)
    {
      if (index < 0 || index >= pages.Count)
        return;
      if (current >= 0)
        pages[current].Page.Visible = false;
      current = index;
      PageInfo info = pages[index];
      bool reload = info.Page != null;
      WizardPage page = EnsurePage(info);
      captionLabel.Text = info.Caption;
      descriptionLabel.Text = info.Description;
      page.LoadState(reload);
      page.Visible = true;
      UpdateButtons();
    }

    private bool SavePage()
    {
      WizardPage page = CurrentPage;
      if (page == null)
        return true;
      page.SaveState();
      return IsPageValid(pages[current].Id);
    }

    protected void UpdateButtons()
    {
      btBack.Enabled = current > 0;
      btNext.Enabled = current < pages.Count - 1;
    }

    /// <summary>
    /// Saves the pages shown, checks the wizard and runs it.
    /// </summary>
    public bool Finish()
    {
      if (!SavePage())
        return false;
      if (!IsWizardValid())
        return false;
      Cursor = Cursors.WaitCursor;
      try
      {
        if (!Execute())
          return false;
      }
      catch (Exception e)
      {
        ServiceManager.HandleException(this, e);
        return false;
      }
      finally
      {
        Cursor = Cursors.Default;
      }
      DialogResult = DialogResult.OK;
      if (!Modal)
        Close();
      return true;
    }
  }

  /// <summary>
  /// A page of a wizard. LoadState fills the controls from the wizard's data each time the page is
  /// shown (reload is true after the first time); SaveState writes them back.
  /// </summary>
  public class WizardPage : UserControl
  {
    public WizardPage(IWizard wizard)
    {
      Wizard = wizard;
    }

    public IWizard Wizard { get; private set; }

    public virtual bool IsValid
    {
      get { return true; }
    }

    public void LoadState(bool reload)
    {
      LoadStateInternal(reload);
    }

    protected virtual void LoadStateInternal(bool reload)
    {
    }

    public virtual void SaveState()
    {
    }
  }
}
