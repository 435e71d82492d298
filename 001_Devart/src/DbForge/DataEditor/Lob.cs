using System;
using System.Globalization;
using System.Text;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge
{
  /// <summary>
  /// The forms the LOB viewer shows a value in.
  /// </summary>
  public enum LobFormat
  {
    Text,
    Binary,
    BitArray,
    Geometry
  }

  /// <summary>
  /// One LOB value for the LOB viewer, with the format detected for it. Providers derive to tag
  /// their own types.
  /// </summary>
  public class Lob
  {
    private readonly bool isBinary;
    private Encoding encoding = Encoding.UTF8;

    public Lob(bool isBinary)
    {
      this.isBinary = isBinary;
    }

    public bool IsBinary
    {
      get { return isBinary; }
    }

    public virtual Guid Provider
    {
      get { return Guid.Empty; }
    }

    public Encoding Encoding
    {
      get { return encoding; }
      set { encoding = value ?? Encoding.UTF8; }
    }

    /// <summary>
    /// The stored value as SetValue left it.
    /// </summary>
    public object Content { get; private set; }

    public LobFormat DetectedFormat { get; protected set; }

    /// <summary>
    /// Loads a value (the editor's edit value) into the holder.
    /// </summary>
    public object Value
    {
      get { return Content; }
      set { SetValue(value); }
    }

    /// <summary>
    /// Stores the value; bytes count as binary, anything else as text.
    /// </summary>
    protected virtual void SetValue(object value)
    {
      Content = value;
      DetectedFormat = value is byte[] ? LobFormat.Binary : LobFormat.Text;
    }

    /// <summary>
    /// The content as bytes for Binary, else as text (bytes decoded with Encoding); null for a
    /// null value.
    /// </summary>
    public virtual object GetFormattedValue(LobFormat format)
    {
      if (MiscUtils.IsNull(Content))
        return null;
      byte[] bytes = Content as byte[];
      if (format == LobFormat.Binary)
        return bytes ?? encoding.GetBytes(Convert.ToString(Content, CultureInfo.InvariantCulture));
      return bytes != null ? encoding.GetString(bytes) : Convert.ToString(Content, CultureInfo.CurrentCulture);
    }
  }
}
