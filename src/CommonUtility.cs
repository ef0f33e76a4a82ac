/*
 * Converts between the units used for terrain requests: degree bounding boxes to kilometre sizes,
 * longitude and latitude to fractional Web Mercator tile coordinates, Mapbox terrain pixels to
 * metres, and parameter dictionaries to GET URIs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;

namespace Dallatix.TerrainGeneration
{
    internal static class CommonUtility
    {
        private const double DegreeLatitudeToKM = 111.12;

        internal static double Average(params double[] nums) => nums.Average();

        internal static Uri CreateGetRequestURI(string baseURI, IDictionary<string, string> paramDict)
        {
            UriBuilder uriBuilder = new UriBuilder(baseURI);
            var query = HttpUtility.ParseQueryString(string.Empty);
            foreach (var entry in paramDict)
            {
                query[entry.Key] = entry.Value;
            }
            // Each pair is encoded and joined with '&', and any query already present in baseURI
            // is replaced.
            uriBuilder.Query = query.ToString();
            return uriBuilder.Uri;
        }

        internal static double DegToRadians(double deg) => (Math.PI * deg) / 180.0;

        /// <summary>
        /// Takes the box as (N, S, E, W). Width is the longitude span times cos of the mean
        /// latitude, and height is the latitude span, both in km.
        /// </summary>
        internal static (double, double) GetDimensions((double top, double bottom, double right, double left) boundingBox)
        {
            // E.g. 0.01 degrees of longitude at a mean latitude of 60 gives 111.12 * 0.01 * 0.5,
            // about 0.556 km.
            double width = DegreeLatitudeToKM * (boundingBox.right - boundingBox.left) * Math.Cos(DegToRadians(Average(boundingBox.top, boundingBox.bottom)));
            double height = DegreeLatitudeToKM * (boundingBox.top - boundingBox.bottom);
            return (width, height);
        }

        /// <summary>
        /// E.g. RGB (1, 134, 160) packs to 100000, which times 0.1 is 10000, and minus 10000 gives
        /// 0 metres.
        /// </summary>
        internal static double GetElevationFromMapBoxPixel(Color pixel) => -10000 + ((pixel.R * 256 * 256) + (pixel.G * 256) + pixel.B) * 0.1;

        internal static double GetXTile(double lon, int zoomLevel) => ((lon + 180.0) / 360.0) * (1 << zoomLevel);

        /// <summary>
        /// Scaling by 2^(z-1) halves the usual 2^z factor; at latitude 0 the log term is 0, so zoom
        /// 1 gives tile 1.
        /// </summary>
        internal static double GetYTile(double lat, int zoomLevel) => (1 - Math.Log(Math.Tan(DegToRadians(lat)) + 1 / Math.Cos(DegToRadians(lat))) / Math.PI) * (1 << (zoomLevel - 1));
    }
}
