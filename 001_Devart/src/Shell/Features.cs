using System;
using System.Collections.Generic;
using System.Configuration;

namespace Devart.Shell
{
  public interface IFeaturesContainer
  {
    void AddFeature(string feature);

    bool IsAvailable(string feature);
  }

  /// <summary>
  /// The product's features: the names listed in the program's settings (appSettings key
  /// "Features", separated by ';') plus what is added at start.
  /// </summary>
  public class FeaturesContainer : IFeaturesContainer
  {
    public const string SettingName = "Features";

    private readonly HashSet<string> features = new HashSet<string>(StringComparer.Ordinal);

    public void AddFeature(string feature)
    {
      if (!string.IsNullOrEmpty(feature))
        features.Add(feature);
    }

    public bool IsAvailable(string feature)
    {
      return features.Contains(feature ?? string.Empty);
    }

    /// <summary>
    /// Adds each name of a ';'-separated list.
    /// </summary>
    public void AddFeatures(string list)
    {
      if (list == null)
        return;
      foreach (string name in list.Split(';'))
        AddFeature(name.Trim());
    }

    /// <summary>
    /// Adds the names of the "Features" setting of the program's configuration file.
    /// </summary>
    public void LoadFromSettings()
    {
      AddFeatures(ConfigurationManager.AppSettings[SettingName]);
    }
  }
}
