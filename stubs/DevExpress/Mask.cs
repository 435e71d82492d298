// Stand-in for DevExpress.XtraEditors.Mask and DevExpress.Data.Mask (DevExpress WinForms, a commercial
// library that can't be had here): the edit mask of a text editor and the manager that turns the typed
// text into the edit value.
using System;
using System.Globalization;

namespace DevExpress.XtraEditors.Mask
{
  public class MaskProperties
  {
    private string editMask = string.Empty;

    public string EditMask
    {
      get { return editMask; }
      set { editMask = value ?? string.Empty; }
    }
  }
}

namespace DevExpress.Data.Mask
{
  public abstract class MaskManager
  {
    /// <summary>
    /// The edit value for the text typed in the mask box.
    /// </summary>
    public abstract object GetEditValue(string text);
  }

  /// <summary>
  /// Reads a date-time typed in the mask's format; empty text gives null when nulls are allowed.
  /// </summary>
  public class DateTimeMaskManager : MaskManager
  {
    public DateTimeMaskManager(string mask, bool isOperatorMask, CultureInfo culture, bool allowNull)
    {
      Mask = mask;
      Culture = culture;
      AllowNull = allowNull;
    }

    protected string Mask { get; private set; }

    protected CultureInfo Culture { get; private set; }

    protected bool AllowNull { get; private set; }

    public override object GetEditValue(string text)
    {
      if (string.IsNullOrWhiteSpace(text) && AllowNull)
        return null;
      return DateTime.ParseExact(text.Trim(), Mask, Culture, DateTimeStyles.AllowWhiteSpaces);
    }
  }
}
