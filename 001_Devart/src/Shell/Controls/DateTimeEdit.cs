using System;
using System.Globalization;
using DevExpress.Data.Mask;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Date-time item whose display format and edit mask are an option's value: the option
  /// FormatOptionName of the option group FormatOptionGroupName.
  /// </summary>
  public class RepositoryItemDateTimeEdit : RepositoryItemDateEdit, IProviderValueConverter
  {
    internal static readonly EditorClassInfo DateTimeEditInfo = new EditorClassInfo("DateTimeEdit",
      typeof(DateTimeEdit), typeof(RepositoryItemDateTimeEdit), typeof(DateEditViewInfo), new ButtonEditPainter(), true, null);

    private string formatOptionGroupName;
    private string formatOptionName;

    public string FormatOptionGroupName
    {
      get { return formatOptionGroupName; }
      set
      {
        formatOptionGroupName = value;
        ApplyFormatOption();
      }
    }

    public string FormatOptionName
    {
      get { return formatOptionName; }
      set
      {
        formatOptionName = value;
        ApplyFormatOption();
      }
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return DateTimeEditInfo; }
    }

    /// <summary>
    /// The editor's DateTime as it is; providers with their own date-time type override this.
    /// </summary>
    public virtual object ConvertToProviderValue(object value)
    {
      return value;
    }

    private void ApplyFormatOption()
    {
      if (string.IsNullOrEmpty(formatOptionGroupName) || string.IsNullOrEmpty(formatOptionName))
        return;
      IOptionsService options = ServiceManager.Options;
      IOptionGroup group = options == null ? null : options.GetOptionGroup(formatOptionGroupName);
      if (group == null)
        return;
      string format = group.GetValue<string>(formatOptionName);
      DisplayFormat.FormatString = format;
      Mask.EditMask = format;
    }
  }

  public class DateTimeEdit : DateEdit
  {
    public new RepositoryItemDateTimeEdit Properties
    {
      get { return (RepositoryItemDateTimeEdit)base.Properties; }
    }

    protected override EditorClassInfo EditorClassInfo
    {
      get { return RepositoryItemDateTimeEdit.DateTimeEditInfo; }
    }
  }

  /// <summary>
  /// Date-time mask that reads the text in the mask's format and, when it doesn't match, as any
  /// date-time the culture understands (so a value typed with fewer fraction digits still reads).
  /// </summary>
  public class CustomMaskManager : DateTimeMaskManager
  {
    public CustomMaskManager(string mask, bool isOperatorMask, CultureInfo culture, bool allowNull)
      : base(mask, isOperatorMask, culture, allowNull)
    {
    }

    public override object GetEditValue(string text)
    {
      DateTime value;
      if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrEmpty(Mask)
        && DateTime.TryParseExact(text.Trim(), Mask, Culture, DateTimeStyles.AllowWhiteSpaces, out value))
        return value;
      if (string.IsNullOrWhiteSpace(text) && AllowNull)
        return null;
      return DateTime.Parse(text, Culture, DateTimeStyles.AllowWhiteSpaces);
    }
  }
}
