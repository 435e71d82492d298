// Stand-in for the DevExpress.XtraEditors editor controls (DevExpress WinForms, a commercial library
// that can't be had here), written on WinForms: an editor shows its EditValue through its repository
// item and, for the text editors, reads back what is typed in its mask box.
using System;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Data.Mask;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
  public class BaseEdit : Control
  {
    private RepositoryItem properties;
    private object editValue;

    public BaseEdit()
    {
      properties = (RepositoryItem)Activator.CreateInstance(EditorClassInfo.RepositoryType, true);
    }

    protected virtual EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItem.BaseEditInfo; }
    }

    public RepositoryItem Properties
    {
      get { return properties; }
    }

    internal void SetProperties(RepositoryItem item)
    {
      properties = item;
      OnPropertiesChanged();
    }

    public event EventHandler EditValueChanged;

    public virtual object EditValue
    {
      get { return editValue; }
      set
      {
        editValue = value;
        OnEditValueChanged();
      }
    }

    protected virtual void OnEditValueChanged()
    {
      EventHandler handler = EditValueChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    protected virtual void OnPropertiesChanged()
    {
    }
  }

  /// <summary>
  /// The text box inside a text editor.
  /// </summary>
  public class MaskBox : TextBox
  {
    public object EditValue { get; private set; }

    public void SetEditValue(object editValue, string displayText, bool allowNullInput)
    {
      EditValue = editValue;
      Text = displayText ?? string.Empty;
    }
  }

  public class TextEdit : BaseEdit
  {
    private readonly MaskBox maskBox = new MaskBox();

    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemTextEdit.TextEditInfo; }
    }

    public TextEdit()
    {
      maskBox.Dock = DockStyle.Fill;
      maskBox.Validated += delegate { ApplyMaskBoxText(); };
      Controls.Add(maskBox);
      OnPropertiesChanged();
    }

    public new RepositoryItemTextEdit Properties
    {
      get { return (RepositoryItemTextEdit)base.Properties; }
    }

    public MaskBox MaskBox
    {
      get { return maskBox; }
    }

    public override object EditValue
    {
      get { return base.EditValue; }
      set
      {
        base.EditValue = value;
        UpdateMaskBoxDisplayText();
      }
    }

    protected override void OnPropertiesChanged()
    {
      if (maskBox != null)
        maskBox.ReadOnly = !Properties.Editable;
    }

    protected virtual void UpdateMaskBoxDisplayText()
    {
      if (MaskBox != null)
        MaskBox.SetEditValue(EditValue, Properties.GetDisplayText(EditValue), true);
    }

    protected virtual MaskManager CreateMaskManager(MaskProperties mask)
    {
      return null;
    }

    /// <summary>
    /// Takes what was typed in the mask box as the new edit value (read through the mask manager
    /// when the editor has one).
    /// </summary>
    public void ApplyMaskBoxText()
    {
      if (maskBox.ReadOnly)
        return;
      MaskManager manager = CreateMaskManager(Properties.Mask);
      EditValue = manager != null ? manager.GetEditValue(maskBox.Text) : maskBox.Text;
    }
  }

  public class MemoEdit : TextEdit
  {
    public MemoEdit()
    {
      MaskBox.Multiline = true;
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemMemoEdit.MemoEditInfo; }
    }
  }

  public class ButtonEdit : TextEdit
  {
    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemButtonEdit.ButtonEditInfo; }
    }
  }

  public class DateEdit : ButtonEdit
  {
    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemDateEdit.DateEditInfo; }
    }

    protected override MaskManager CreateMaskManager(MaskProperties mask)
    {
      return new DateTimeMaskManager(mask.EditMask, false, CultureInfo.CurrentCulture, true);
    }
  }

  public class SpinEdit : ButtonEdit
  {
    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemSpinEdit.SpinEditInfo; }
    }

    protected override MaskManager CreateMaskManager(MaskProperties mask)
    {
      return new NumericMaskManager();
    }

    private sealed class NumericMaskManager : MaskManager
    {
      public override object GetEditValue(string text)
      {
        return decimal.Parse(text, NumberStyles.Number, CultureInfo.CurrentCulture);
      }
    }
  }

  public class CheckEdit : BaseEdit
  {
    private readonly CheckBox checkBox = new CheckBox();

    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemCheckEdit.CheckEditInfo; }
    }

    public CheckEdit()
    {
      checkBox.Dock = DockStyle.Fill;
      checkBox.CheckedChanged += delegate { base.EditValue = checkBox.Checked; };
      Controls.Add(checkBox);
    }

    public new RepositoryItemCheckEdit Properties
    {
      get { return (RepositoryItemCheckEdit)base.Properties; }
    }

    public override string Text
    {
      get { return checkBox.Text; }
      set
      {
        checkBox.Text = value;
        if (Properties.AutoWidth)
          Width = checkBox.PreferredSize.Width;
      }
    }

    public bool Checked
    {
      get { return checkBox.Checked; }
      set { checkBox.Checked = value; }
    }

    public override object EditValue
    {
      get { return base.EditValue; }
      set
      {
        base.EditValue = value;
        checkBox.Checked = value is bool && (bool)value;
      }
    }
  }
}
