// Stand-in for the DevExpress map's coordinate types: only the members that
// Dallatix.TerrainGeneration calls. It computes what the control reads back and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Map
{
    public abstract class CoordPoint
    {
        public abstract double GetX();
        public abstract double GetY();
    }

    public interface ISupportCoordPoints
    {
        IList<CoordPoint> Points { get; }
    }
}

namespace DevExpress.Xpf.Map
{
    using DevExpress.Map;

    public class GeoPoint : CoordPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override double GetX() => Longitude;
        public override double GetY() => Latitude;

        // "latitude, longitude": the control parses this text back into a GeoPoint.
        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public class MapDependencyObject : DependencyObject
    {
    }

    public abstract class ProjectionBase
    {
    }

    public class SphericalMercatorProjection : ProjectionBase
    {
    }

    public enum CircularScrollingMode
    {
        TilesAndVectorItems
    }

    public class GeoMapCoordinateSystem
    {
        public CircularScrollingMode CircularScrollingMode { get; set; }
    }

    public abstract class MapItem
    {
        public event System.Windows.Input.MouseEventHandler MouseEnter;
        public event System.Windows.Input.MouseEventHandler MouseLeave;
        public bool IsHitTestVisible { get; set; } = true;
    }

    public class MapLine : MapItem
    {
        public CoordPoint Point1 { get; set; }
        public CoordPoint Point2 { get; set; }
        public System.Windows.Media.Brush Stroke { get; set; }
    }

    public enum MapDotShapeKind
    {
        Circle
    }

    public class MapDot : MapItem
    {
        public CoordPoint Location { get; set; }
        public double Size { get; set; }
        public System.Windows.Media.Brush Fill { get; set; }
        public MapDotShapeKind ShapeKind { get; set; }

        public CoordPoint GetCenter() => Location;
    }

    /// <summary>
    /// Width and Height are in km, with 111.12 km per degree of latitude and that times the cosine
    /// of the centre's latitude per degree of longitude. Points run clockwise from the top-left
    /// corner, so Points[2] is the bottom-right one.
    /// </summary>
    public class MapRectangle : MapItem, ISupportCoordPoints
    {
        private const double DegreeLatitudeToKM = 111.12;

        private MapRectangle(double north, double south, double east, double west)
        {
            Points = new List<CoordPoint>
            {
                new GeoPoint(north, west),
                new GeoPoint(north, east),
                new GeoPoint(south, east),
                new GeoPoint(south, west),
            };
            Height = DegreeLatitudeToKM * (north - south);
            Width = KMPerDegreeLongitude((north + south) / 2) * (east - west);
        }

        public double Width { get; }
        public double Height { get; }
        public System.Windows.Media.Brush Fill { get; set; }
        public IList<CoordPoint> Points { get; }

        public CoordPoint GetCenter() =>
            new GeoPoint((Points[0].GetY() + Points[2].GetY()) / 2, (Points[0].GetX() + Points[2].GetX()) / 2);

        private static double KMPerDegreeLongitude(double latitude) => DegreeLatitudeToKM * Math.Cos(Math.PI * latitude / 180);

        public static MapRectangle CreateByCenter(GeoMapCoordinateSystem coordinateSystem, CoordPoint center, double width, double height)
        {
            double halfLatitude = height / 2 / DegreeLatitudeToKM;
            // The coordinateSystem argument is ignored here, and width and height are always taken
            // as km in geographic degrees. For example, a height of 2.2224 km gives 0.01 degrees
            // on each side of the centre. DevExpress instead converts by the coordinate system
            // passed in.
            double halfLongitude = width / 2 / KMPerDegreeLongitude(center.GetY());
            return new MapRectangle(center.GetY() + halfLatitude, center.GetY() - halfLatitude, center.GetX() + halfLongitude, center.GetX() - halfLongitude);
        }

        public static MapRectangle FromLeftTopRightBottom(GeoMapCoordinateSystem coordinateSystem, CoordPoint leftTop, CoordPoint rightBottom) =>
            new MapRectangle(leftTop.GetY(), rightBottom.GetY(), rightBottom.GetX(), leftTop.GetX());
    }
}
