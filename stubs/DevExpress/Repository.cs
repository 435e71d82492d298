// Stand-in for DevExpress.XtraEditors.Repository (DevExpress WinForms, a commercial library that can't
// be had here): the repository items that describe a grid column's editor, with the members the
// program calls.
using System;
using System.ComponentModel;
using System.Globalization;
using DevExpress.Utils;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;

namespace DevExpress.XtraEditors.Repository
{
  public class RepositoryItem : Component
  {
    internal static readonly EditorClassInfo BaseEditInfo = new EditorClassInfo("BaseEdit", typeof(BaseEdit), typeof(RepositoryItem), null, null, false, null);
    private readonly FormatInfo displayFormat = new FormatInfo();
    private string nullText = string.Empty;

    public string NullText
    {
      get { return nullText; }
      set { nullText = value ?? string.Empty; }
    }

    public FormatInfo DisplayFormat
    {
      get { return displayFormat; }
    }

    public bool ReadOnly { get; set; }

    public virtual bool Editable
    {
      get { return !ReadOnly; }
    }

    public virtual string EditorTypeName
    {
      get { return EditorClassInfo.Name; }
    }

    protected virtual EditorClassInfo EditorClassInfo
    {
      get { return BaseEditInfo; }
    }

    public virtual bool IsNullValue(object value)
    {
      return value == null || value is DBNull;
    }

    public virtual string GetDisplayText(object editValue)
    {
      return GetDisplayText(DisplayFormat, editValue);
    }

    public virtual string GetDisplayText(FormatInfo format, object editValue)
    {
      if (IsNullValue(editValue))
        return NullText;
      IFormattable formattable = editValue as IFormattable;
      if (formattable != null && format != null && format.FormatString.Length > 0)
        return formattable.ToString(format.FormatString, CultureInfo.CurrentCulture);
      return Convert.ToString(editValue, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// A new editor of this item's editor class, showing this item's settings.
    /// </summary>
    public BaseEdit CreateEditor()
    {
      BaseEdit editor = (BaseEdit)Activator.CreateInstance(EditorClassInfo.EditorType, true);
      editor.SetProperties(this);
      return editor;
    }
  }

  public class RepositoryItemTextEdit : RepositoryItem
  {
    internal static readonly EditorClassInfo TextEditInfo = new EditorClassInfo("TextEdit", typeof(TextEdit), typeof(RepositoryItemTextEdit), null, null, true, null);
    private readonly MaskProperties mask = new MaskProperties();

    public MaskProperties Mask
    {
      get { return mask; }
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return TextEditInfo; }
    }
  }

  public class RepositoryItemMemoEdit : RepositoryItemTextEdit
  {
    internal static readonly EditorClassInfo MemoEditInfo = new EditorClassInfo("MemoEdit", typeof(MemoEdit), typeof(RepositoryItemMemoEdit), null, null, true, null);

    protected override EditorClassInfo EditorClassInfo
    {
      get { return MemoEditInfo; }
    }
  }

  public class RepositoryItemButtonEdit : RepositoryItemTextEdit
  {
    internal static readonly EditorClassInfo ButtonEditInfo = new EditorClassInfo("ButtonEdit", typeof(ButtonEdit), typeof(RepositoryItemButtonEdit), null, null, true, null);

    protected override EditorClassInfo EditorClassInfo
    {
      get { return ButtonEditInfo; }
    }
  }

  public class RepositoryItemDateEdit : RepositoryItemButtonEdit
  {
    internal static readonly EditorClassInfo DateEditInfo = new EditorClassInfo("DateEdit", typeof(DateEdit), typeof(RepositoryItemDateEdit), null, null, true, null);

    protected override EditorClassInfo EditorClassInfo
    {
      get { return DateEditInfo; }
    }
  }

  public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
  {
    internal static readonly EditorClassInfo SpinEditInfo = new EditorClassInfo("SpinEdit", typeof(SpinEdit), typeof(RepositoryItemSpinEdit), null, null, true, null);

    protected override EditorClassInfo EditorClassInfo
    {
      get { return SpinEditInfo; }
    }
  }

  public class RepositoryItemCheckEdit : RepositoryItem
  {
    /// <summary>
    /// The editor's width follows its caption.
    /// </summary>
    public bool AutoWidth { get; set; }

    internal static readonly EditorClassInfo CheckEditInfo = new EditorClassInfo("CheckEdit", typeof(CheckEdit), typeof(RepositoryItemCheckEdit), null, null, true, null);

    protected override EditorClassInfo EditorClassInfo
    {
      get { return CheckEditInfo; }
    }
  }
}
