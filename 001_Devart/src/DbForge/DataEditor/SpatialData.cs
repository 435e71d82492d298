using System.Collections.Generic;
using System.Windows.Media;

namespace Devart.DbForge
{
  /// <summary>
  /// Turns a provider's geometric value into shapes the spatial viewer draws.
  /// </summary>
  public interface ISpatialDataConverter
  {
    IEnumerable<GeometryPresentation> ToGeometryPresentations(object value);
  }

  /// <summary>
  /// One shape to draw, with the WKT kind (POINT, LINESTRING, POLYGON ...) it stands for.
  /// </summary>
  public class GeometryPresentation
  {
    public GeometryPresentation(string wktKind, Geometry geometry)
    {
      WktKind = wktKind;
      Geometry = geometry;
    }

    public string WktKind { get; private set; }

    public Geometry Geometry { get; private set; }
  }
}
