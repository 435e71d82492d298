namespace Devart.Shell.Controls
{
  /// <summary>
  /// A grid editor item that turns the value its editor produced into the provider's own type
  /// before the value is written to the data table.
  /// </summary>
  public interface IProviderValueConverter
  {
    object ConvertToProviderValue(object value);
  }
}
