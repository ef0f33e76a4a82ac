using System;
using System.Drawing;

namespace Dallatix.TerrainGeneration
{
    /// <summary>
    /// These are independent of CustomTileSource's constants: this maxZoomLevel (15) caps elevation
    /// tiles, while CustomTileSource.maxZoomLevel (20) sizes the map view.
    /// </summary>
    internal static class Configurations
    {
        // The Mapbox API specifies 60 degrees latitude as the upper bound
        internal const double maxLatitude = 60;

        // The user's selected area must lie within these bounds
        internal const double maxAreaInKMSquared = 20;
        /// <summary>
        /// Area bounds are in square kilometres, dimension bounds in kilometres.
        /// </summary>
        internal const double minAreaInKMSquared = 0.1;
        internal const double minWidthHeight = 0.1;
        internal const double maxDimensionInKM = 10;

        // Our terrain generation tool imports elevation data from Mapbox's Terrain v2 tileset, which has a maximum zoom level of 15
        internal const int maxZoomLevel = 15;

        // Each tile retrieved from our API is 256x256 pixels
        internal const int TileDimension = 256;

        // Our API gateway's endpoint, unless the environment variable TERRAIN_API_ENDPOINT names another
        internal static readonly string BaseEndPoint = Environment.GetEnvironmentVariable("TERRAIN_API_ENDPOINT") ?? "https://terrain-api.example/prod/";

        // Names of resources added off the back of the API's endpoint
        internal const string SatelliteImageryResource = "/satellite_imagery";
        internal const string ElevationTileResource = "/elevation_tile";

        /// <summary>
        /// Seconds, not milliseconds.
        /// </summary>
        internal const int WebRequestTimeoutInSeconds = 30;

        // A function to convert pixel RGB values into elevation, based off Mapbox's scheme: https://docs.mapbox.com/help/troubleshooting/access-elevation-data/
        internal static Func<Color, double> PixelDecoder = CommonUtility.GetElevationFromMapBoxPixel;
    }
}
