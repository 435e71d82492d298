using System.Collections.Generic;

namespace Devart.DbForge
{
  /// <summary>
  /// Data format entries a provider adds to the data editor's format options.
  /// </summary>
  public interface IAdditionalDataFormats
  {
    IList<DataTypeFormatInfo> GetAdditionalDataFormats();
  }

  /// <summary>
  /// One entry of the format options: a data type, the option that stores its format, the formats
  /// offered and the one chosen.
  /// </summary>
  public class DataTypeFormatInfo
  {
    private readonly List<FormatInfo> availableFormats = new List<FormatInfo>();

    public DataTypeFormatInfo(string name, string optionName)
    {
      Name = name;
      OptionName = optionName;
    }

    public string Name { get; private set; }

    public string OptionName { get; private set; }

    public string DefaultFormat { get; set; }

    public string SelectedFormat { get; set; }

    public List<FormatInfo> AvailableFormats
    {
      get { return availableFormats; }
    }
  }

  /// <summary>
  /// A format string and the text that describes it to the user.
  /// </summary>
  public class FormatInfo
  {
    public FormatInfo(string format, string description)
    {
      Format = format;
      Description = description;
    }

    public string Format { get; private set; }

    public string Description { get; private set; }
  }
}
