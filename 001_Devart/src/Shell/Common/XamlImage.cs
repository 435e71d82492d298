using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Devart.Shell.Common
{
  /// <summary>
  /// Renders a XAML vector drawing into a bitmap through WPF (not available under Mono, where it
  /// throws).
  /// </summary>
  public static class XamlImage
  {
    /// <summary>
    /// Renders the drawing at its own size.
    /// </summary>
    public static Image Load(string xaml, bool transparent)
    {
      return Load(xaml, 0, 0, transparent);
    }

    /// <summary>
    /// Renders the drawing scaled to width x height (its own size when either is 0 or less); the
    /// background is white unless transparent.
    /// </summary>
    public static Image Load(string xaml, int width, int height, bool transparent)
    {
      FrameworkElement element = (FrameworkElement)XamlReader.Parse(xaml);
      element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
      System.Windows.Size size = element.DesiredSize;
      if (width <= 0 || height <= 0)
      {
        width = (int)System.Math.Ceiling(size.Width);
        height = (int)System.Math.Ceiling(size.Height);
      }
      element.Arrange(new Rect(size));

      DrawingVisual visual = new DrawingVisual();
      using (DrawingContext context = visual.RenderOpen())
      {
        if (!transparent)
          context.DrawRectangle(System.Windows.Media.Brushes.White, null, new Rect(0, 0, width, height));
        context.PushTransform(new ScaleTransform(size.Width > 0 ? width / size.Width : 1, size.Height > 0 ? height / size.Height : 1));
        context.DrawRectangle(new VisualBrush(element), null, new Rect(size));
        context.Pop();
      }
      RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
      bitmap.Render(visual);

      PngBitmapEncoder encoder = new PngBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      MemoryStream stream = new MemoryStream();
      encoder.Save(stream);
      stream.Position = 0;
      return Image.FromStream(stream);
    }
  }
}
