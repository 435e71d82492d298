using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Reading and writing of the numbers in the text forms of the geometric types.
  /// </summary>
  internal static class PgSqlGeometry
  {
    private static readonly char[] Separators = { '(', ')', '[', ']', '{', '}', '<', '>', ',', ' ' };

    /// <summary>Returns the numbers of a geometric text form in order; count, when not -1, must match.</summary>
    internal static double[] ParseNumbers(string value, int count)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      string[] parts = value.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
      if ((count >= 0 && parts.Length != count) || (count < 0 && parts.Length % 2 != 0))
        throw new FormatException("Invalid geometric value: " + value);
      double[] result = new double[parts.Length];
      for (int i = 0; i < parts.Length; i++)
        result[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
      return result;
    }

    internal static PgSqlPoint[] ToPoints(double[] numbers)
    {
      PgSqlPoint[] points = new PgSqlPoint[numbers.Length / 2];
      for (int i = 0; i < points.Length; i++)
        points[i] = new PgSqlPoint(numbers[2 * i], numbers[2 * i + 1]);
      return points;
    }

    internal static string Format(double value)
    {
      return value.ToString("R", CultureInfo.InvariantCulture);
    }

    internal static string FormatPoints(PgSqlPoint[] points)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < points.Length; i++)
      {
        if (i > 0)
          sb.Append(',');
        sb.Append(points[i].ToString());
      }
      return sb.ToString();
    }

    internal static bool PointsEqual(PgSqlPoint[] left, PgSqlPoint[] right)
    {
      if (left.Length != right.Length)
        return false;
      for (int i = 0; i < left.Length; i++)
        if (!left[i].Equals(right[i]))
          return false;
      return true;
    }
  }

  /// <summary>A point, text form "(x,y)".</summary>
  [Serializable]
  public struct PgSqlPoint : INullable
  {
    private double x;
    private double y;
    private bool notNull;

    public static readonly PgSqlPoint Null = new PgSqlPoint();

    public PgSqlPoint(double x, double y)
    {
      this.x = x;
      this.y = y;
      notNull = true;
    }

    public double X { get { return x; } }

    public double Y { get { return y; } }

    public bool IsNull { get { return !notNull; } }

    public static PgSqlPoint Parse(string value)
    {
      double[] n = PgSqlGeometry.ParseNumbers(value, 2);
      return new PgSqlPoint(n[0], n[1]);
    }

    public override string ToString()
    {
      return IsNull ? string.Empty : "(" + PgSqlGeometry.Format(x) + "," + PgSqlGeometry.Format(y) + ")";
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlPoint && ((PgSqlPoint)obj).notNull == notNull && ((PgSqlPoint)obj).x.Equals(x) && ((PgSqlPoint)obj).y.Equals(y);
    }

    public override int GetHashCode()
    {
      return x.GetHashCode() ^ (y.GetHashCode() * 31);
    }
  }

  /// <summary>An infinite line Ax + By + C = 0, text form "{A,B,C}".</summary>
  [Serializable]
  public struct PgSqlLine : INullable
  {
    private double a;
    private double b;
    private double c;
    private bool notNull;

    public static readonly PgSqlLine Null = new PgSqlLine();

    public PgSqlLine(double a, double b, double c)
    {
      this.a = a;
      this.b = b;
      this.c = c;
      notNull = true;
    }

    public double A { get { return a; } }

    public double B { get { return b; } }

    public double C { get { return c; } }

    public bool IsNull { get { return !notNull; } }

    public static PgSqlLine Parse(string value)
    {
      double[] n = PgSqlGeometry.ParseNumbers(value, 3);
      return new PgSqlLine(n[0], n[1], n[2]);
    }

    public override string ToString()
    {
      return IsNull ? string.Empty : "{" + PgSqlGeometry.Format(a) + "," + PgSqlGeometry.Format(b) + "," + PgSqlGeometry.Format(c) + "}";
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlLine && ((PgSqlLine)obj).notNull == notNull && ((PgSqlLine)obj).a.Equals(a) && ((PgSqlLine)obj).b.Equals(b) && ((PgSqlLine)obj).c.Equals(c);
    }

    public override int GetHashCode()
    {
      return a.GetHashCode() ^ (b.GetHashCode() * 31) ^ (c.GetHashCode() * 17);
    }
  }

  /// <summary>A line segment, text form "[(x1,y1),(x2,y2)]".</summary>
  [Serializable]
  public struct PgSqlLSeg : INullable
  {
    private PgSqlPoint start;
    private PgSqlPoint end;

    public static readonly PgSqlLSeg Null = new PgSqlLSeg();

    public PgSqlLSeg(double x1, double y1, double x2, double y2)
    {
      start = new PgSqlPoint(x1, y1);
      end = new PgSqlPoint(x2, y2);
    }

    public PgSqlPoint StartPoint { get { return start; } }

    public PgSqlPoint EndPoint { get { return end; } }

    public bool IsNull { get { return start.IsNull; } }

    public static PgSqlLSeg Parse(string value)
    {
      double[] n = PgSqlGeometry.ParseNumbers(value, 4);
      return new PgSqlLSeg(n[0], n[1], n[2], n[3]);
    }

    public override string ToString()
    {
      return IsNull ? string.Empty : "[" + start.ToString() + "," + end.ToString() + "]";
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlLSeg && ((PgSqlLSeg)obj).start.Equals(start) && ((PgSqlLSeg)obj).end.Equals(end);
    }

    public override int GetHashCode()
    {
      return start.GetHashCode() ^ (end.GetHashCode() * 31);
    }
  }

  /// <summary>A box; the server stores and sends the upper right corner first: "(x2,y2),(x1,y1)".</summary>
  [Serializable]
  public struct PgSqlBox : INullable
  {
    private PgSqlPoint lowerLeft;
    private PgSqlPoint upperRight;

    public static readonly PgSqlBox Null = new PgSqlBox();

    /// <summary>Creates a box from any two opposite corners.</summary>
    public PgSqlBox(double x1, double y1, double x2, double y2)
    {
      lowerLeft = new PgSqlPoint(Math.Min(x1, x2), Math.Min(y1, y2));
      upperRight = new PgSqlPoint(Math.Max(x1, x2), Math.Max(y1, y2));
    }

    public PgSqlPoint LowerLeft { get { return lowerLeft; } }

    public PgSqlPoint UpperRight { get { return upperRight; } }

    public bool IsNull { get { return lowerLeft.IsNull; } }

    public static PgSqlBox Parse(string value)
    {
      double[] n = PgSqlGeometry.ParseNumbers(value, 4);
      return new PgSqlBox(n[0], n[1], n[2], n[3]);
    }

    public override string ToString()
    {
      return IsNull ? string.Empty : upperRight.ToString() + "," + lowerLeft.ToString();
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlBox && ((PgSqlBox)obj).lowerLeft.Equals(lowerLeft) && ((PgSqlBox)obj).upperRight.Equals(upperRight);
    }

    public override int GetHashCode()
    {
      return lowerLeft.GetHashCode() ^ (upperRight.GetHashCode() * 31);
    }
  }

  /// <summary>A circle, text form "&lt;(x,y),r&gt;".</summary>
  [Serializable]
  public struct PgSqlCircle : INullable
  {
    private PgSqlPoint center;
    private double radius;

    public static readonly PgSqlCircle Null = new PgSqlCircle();

    public PgSqlCircle(double x, double y, double radius)
    {
      center = new PgSqlPoint(x, y);
      this.radius = radius;
    }

    public PgSqlPoint Center { get { return center; } }

    public double Radius { get { return radius; } }

    public bool IsNull { get { return center.IsNull; } }

    public static PgSqlCircle Parse(string value)
    {
      double[] n = PgSqlGeometry.ParseNumbers(value, 3);
      return new PgSqlCircle(n[0], n[1], n[2]);
    }

    public override string ToString()
    {
      return IsNull ? string.Empty : "<" + center.ToString() + "," + PgSqlGeometry.Format(radius) + ">";
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlCircle && ((PgSqlCircle)obj).center.Equals(center) && ((PgSqlCircle)obj).radius.Equals(radius);
    }

    public override int GetHashCode()
    {
      return center.GetHashCode() ^ radius.GetHashCode();
    }
  }

  /// <summary>A path; text form "[(x1,y1),...]" when open and "((x1,y1),...)" when closed.</summary>
  [Serializable]
  public struct PgSqlPath : INullable
  {
    private PgSqlPoint[] points;
    private bool isClosed;

    public static readonly PgSqlPath Null = new PgSqlPath();

    public PgSqlPath(bool isClosedPath, PgSqlPoint[] points)
    {
      if (points == null)
        throw new ArgumentNullException("points");
      isClosed = isClosedPath;
      this.points = points;
    }

    public PgSqlPoint[] Points { get { return points; } }

    public bool IsClosedPath { get { return isClosed; } }

    public bool IsNull { get { return points == null; } }

    public static PgSqlPath Parse(string value)
    {
      double[] n = PgSqlGeometry.ParseNumbers(value, -1);
      return new PgSqlPath(!value.TrimStart().StartsWith("["), PgSqlGeometry.ToPoints(n));
    }

    public override string ToString()
    {
      if (IsNull)
        return string.Empty;
      string body = PgSqlGeometry.FormatPoints(points);
      return isClosed ? "(" + body + ")" : "[" + body + "]";
    }

    public override bool Equals(object obj)
    {
      if (!(obj is PgSqlPath))
        return false;
      PgSqlPath other = (PgSqlPath)obj;
      if (IsNull || other.IsNull)
        return IsNull == other.IsNull;
      return isClosed == other.isClosed && PgSqlGeometry.PointsEqual(points, other.points);
    }

    public override int GetHashCode()
    {
      return IsNull ? 0 : points.Length ^ (isClosed ? 1 : 0);
    }
  }

  /// <summary>A polygon, text form "((x1,y1),...)".</summary>
  [Serializable]
  public struct PgSqlPolygon : INullable
  {
    private PgSqlPoint[] points;

    public static readonly PgSqlPolygon Null = new PgSqlPolygon();

    public PgSqlPolygon(PgSqlPoint[] points)
    {
      if (points == null)
        throw new ArgumentNullException("points");
      this.points = points;
    }

    public PgSqlPoint[] Points { get { return points; } }

    public bool IsNull { get { return points == null; } }

    public static PgSqlPolygon Parse(string value)
    {
      return new PgSqlPolygon(PgSqlGeometry.ToPoints(PgSqlGeometry.ParseNumbers(value, -1)));
    }

    public override string ToString()
    {
      return IsNull ? string.Empty : "(" + PgSqlGeometry.FormatPoints(points) + ")";
    }

    public override bool Equals(object obj)
    {
      if (!(obj is PgSqlPolygon))
        return false;
      PgSqlPolygon other = (PgSqlPolygon)obj;
      if (IsNull || other.IsNull)
        return IsNull == other.IsNull;
      return PgSqlGeometry.PointsEqual(points, other.points);
    }

    public override int GetHashCode()
    {
      return IsNull ? 0 : points.Length;
    }
  }
}
