/*
 * Turns a PostgreSQL geometric value into drawable WPF geometries, each tagged with a shape name.
 * TryConvertValue is tried for point, line, segment, box, path, polygon and circle in that order,
 * and the first success decides the result. Most shapes give one presentation and a circle gives
 * three. A value matching no type gives null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.Shell;
using DevExpress.Utils;
using DevExpress.XtraEditors.Registrator;
using Math=System.Math;


namespace Spatial.Converters
{
    partial class PgSqlSpatialDataConverter : ISpatialDataConverter
    {
        #region ISpatialDataConverter Members

        public IEnumerable<GeometryPresentation> ToGeometryPresentations(object value)
        {
            PgSqlPoint point;
            if (TryConvertValue(value, out point))
            {
                // A point is drawn as a circle of radius 1 around it.
                return new[] { new GeometryPresentation("POINT", new EllipseGeometry(new Point(point.X, point.Y), 1, 1)) };
            }

            PgSqlLine line;
            if (TryConvertValue(value, out line))
            {
                // The line Ax+By+C=0 is drawn as a segment centred on its point nearest the origin,
                // reaching as far each way as that point's distance from the origin (at least 1).
                // For x+y-2=0 that is (2,0) to (0,2); horizontal, vertical and origin lines work too.
                double norm = Math.Sqrt(line.A * line.A + line.B * line.B);
                // For x+y-2=0 the reach is 2/√2 = √2, half of the drawn length.
                double reach = Math.Max(1, Math.Abs(line.C) / norm);
                // The foot is -C·(A,B)/(A²+B²); for x+y-2=0 it is (1,1).
                var foot = new Point(-line.A * line.C / (norm * norm), -line.B * line.C / (norm * norm));
                // (B,-A)/norm is a unit vector along the line, at right angles to the normal
                // (A,B). For x+y-2=0 it is about (0.707,-0.707), so the ends are (1,1) minus and
                // plus √2 times it: (0,2) and (2,0).
                var direction = new Vector(line.B / norm, -line.A / norm);
                return new[] { new GeometryPresentation("LINE", new LineGeometry(foot - reach * direction, foot + reach * direction)) };
            }

            PgSqlLSeg segment;
            if (TryConvertValue(value, out segment))
            {
                // A segment maps directly to a line between its two end points.
                return new[] { new GeometryPresentation("LINESTRING", new LineGeometry(new Point(segment.StartPoint.X, segment.StartPoint.Y), new Point(segment.EndPoint.X, segment.EndPoint.Y))) };
            }

            PgSqlBox box;
            PgSqlPath path;
            PgSqlPolygon polygon;
            PgSqlCircle circle;
            if (TryConvertValue(value, out box))
            {
                // The rectangle spans the two corners, LowerLeft.Y to UpperRight.Y upwards.
                return new[] { new GeometryPresentation("POLYGON", new RectangleGeometry(new Rect(new Point(box.LowerLeft.X, box.LowerLeft.Y),
                    new Point(box.UpperRight.X, box.UpperRight.Y)))) };
            }
            else if (TryConvertValue(value, out path) && path.Points.Length != 0)
            {
                // Each later point adds a straight segment. A closed path gets one more segment
                // back to the first point, so (0,0),(1,0),(1,1) gives two segments when open and
                // three when closed.
                var figure = new PathFigure();
                var startPoint = path.Points[0];
                figure.StartPoint = new Point(startPoint.X, startPoint.Y);
                for (int i = 1; i < path.Points.Length; i++)
                {
                    var point1 = path.Points[i];
                    figure.Segments.Add(new LineSegment(new Point(point1.X, point1.Y), true));
                }
                if (path.IsClosedPath)
                    figure.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));

                // Paths are tagged LINESTRING whether open or closed.
                return new[] { new GeometryPresentation("LINESTRING", new PathGeometry(new[] { figure })) };
            } 
            else if (TryConvertValue(value, out polygon) && polygon.Points.Length != 0)
            {
                var figure = new PathFigure();
                var startPoint = polygon.Points[0];
                figure.StartPoint = new Point(startPoint.X, startPoint.Y);
                for (int i = 1; i < polygon.Points.Length; i++)
                {
                    var point1 = polygon.Points[i];
                    figure.Segments.Add(new LineSegment(new Point(point1.X, point1.Y), true));
                }

                // A polygon is closed back to its first point in every case and is tagged
                // LINESTRING, like a path.
                figure.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));
               
             
                return new[] { new GeometryPresentation("LINESTRING", new PathGeometry(new[] { figure }))};
            }
            else if (TryConvertValue(value, out circle))
            {
                // A circle gives its outline plus two radius-1 markers, one at the centre and one
                // at the point one radius to its right. For centre (0,0) and radius 5 the markers
                // are at (0,0) and (5,0).
                return new[] {new GeometryPresentation("CIRCULARSTRING", new EllipseGeometry(new Point(circle.Center.X, circle.Center.Y),
                        circle.Radius, circle.Radius)),
                        new GeometryPresentation("POINT", new EllipseGeometry(new Point(circle.Center.X, circle.Center.Y), 1, 1)),
                        new GeometryPresentation("POINT", new EllipseGeometry(new Point(circle.Center.X + circle.Radius, circle.Center.Y), 1, 1)) };
            }
            // Reached when no conversion succeeded, or when a path or polygon was empty and no
            // later type matched.
            return null;
        }
        #endregion
    }
}
