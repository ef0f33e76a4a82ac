/*
 * Downloads satellite imagery and elevation tiles over HTTP for a (north, south, east, west)
 * bounding box and returns each response body as a MemoryStream. One HttpClient, built in the
 * static constructor with a configured timeout, serves every request. DownloadElevationTiles turns
 * the box edges into tile numbers at the given zoom and fetches each tile through
 * DownloadElevationTile, awaiting one before starting the next. Any response other than 200
 * becomes an exception; a 404 on an elevation tile is reported as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dallatix.TerrainGeneration
{
    internal static class WebUtility
    {

        /// <summary>
        /// Runs once before the class is first used, so the timeout is in place before any request
        /// goes out.
        /// </summary>
        static WebUtility()
        {
            client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(Configurations.WebRequestTimeoutInSeconds);
        }

        static HttpClient client;

        /// <param name="boundingBox">(North, South, East, West)</param>
        /// <exception cref="ApplicationException"></exception>
        internal static async Task<MemoryStream> DownloadSatelliteImagery((double, double, double, double) boundingBox)
        {
            // The coordinates are formatted with the invariant culture, so the query values use '.'
            // as the decimal point on every machine.
            var uri = CommonUtility.CreateGetRequestURI(Configurations.BaseEndPoint + Configurations.SatelliteImageryResource, new Dictionary<string, string>
            {
                { "north", boundingBox.Item1.ToString(CultureInfo.InvariantCulture) },
                { "south", boundingBox.Item2.ToString(CultureInfo.InvariantCulture) },
                { "east", boundingBox.Item3.ToString(CultureInfo.InvariantCulture) },
                { "west", boundingBox.Item4.ToString(CultureInfo.InvariantCulture) },
            });

            var response = await client.GetAsync(uri);
            // Only 200 counts as success; any other code, including other 2xx codes, throws.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new ApplicationException("Failed to download satellite imagery due to temporary or permanent changes to data source. " +
                    "Retrying your query may help; if not, please contact Dallatix support to investigate issue.");
            }
            // After the copy, the stream's position is at its end, so a caller must rewind before
            // reading it; MemoryStream.WriteTo ignores the position.
            var satelliteImagery = new MemoryStream();
            await response.Content.CopyToAsync(satelliteImagery);
            return satelliteImagery;
        }


        /// <param name="x">Tile x number</param>
        /// <param name="y">Tile y number</param>
        /// <param name="zoomLevel">Zoom level</param>
        /// <returns>Memory stream of png image</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ApplicationException"></exception>
        private static async Task<MemoryStream> DownloadElevationTile(int x, int y, int zoomLevel)
        {

            var uri = CommonUtility.CreateGetRequestURI(Configurations.BaseEndPoint + Configurations.ElevationTileResource, new Dictionary<string, string>
            {
                { "zoom", zoomLevel.ToString() },
                { "x", x.ToString() },
                { "y", y.ToString() },
            });

            var response = await client.GetAsync(uri);

            // The 404 check comes before the general non-OK check, so missing data is reported as
            // a problem with the chosen area rather than as a service failure.
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new ArgumentException("Elevation data not found for selected area. Please pick areas close to land (e.g. not deep in ocean)");

            if (response.StatusCode != HttpStatusCode.OK)
                throw new ApplicationException("Failed to download elevation data due to temporary or permanent changes to data source. " +
                    "Retrying your query may help; if not, please contact Dallatix support to investigate issue.");

            var elevationTile = new MemoryStream();
            await response.Content.CopyToAsync(elevationTile);
            return elevationTile;

        }

        internal static async Task<MemoryStream[,]> DownloadElevationTiles((double, double, double, double) boundingBox, int zoomLevel)
        {

            // West and north give the first column and row, and east and south give the last.
            // Floor maps a fractional tile coordinate to the index of the tile that contains it.
            var startXTile = (int)Math.Floor(CommonUtility.GetXTile(boundingBox.Item4, zoomLevel));
            var startYTile = (int)Math.Floor(CommonUtility.GetYTile(boundingBox.Item1, zoomLevel));
            var endXTile = (int)Math.Floor(CommonUtility.GetXTile(boundingBox.Item3, zoomLevel));
            var endYTile = (int)Math.Floor(CommonUtility.GetYTile(boundingBox.Item2, zoomLevel));


            // Both ends are inclusive, hence the +1; for example, columns 5 through 7 give 3
            // tiles.
            var numTilesXDimension = endXTile - startXTile + 1;
            var numTilesYDimension = endYTile - startYTile + 1;

            // Indexed [column, row] relative to the start tile; the offsets are added back when
            // each tile is requested.
            var tiles = new MemoryStream[numTilesXDimension, numTilesYDimension];

            // If any tile throws, the whole method fails and none of the tiles already downloaded
            // are returned.
            for (int xTile = 0; xTile < numTilesXDimension; xTile++)
            {
                for (int yTile = 0; yTile < numTilesYDimension; yTile++)
                {
                    var elevationTile = await DownloadElevationTile(startXTile + xTile, startYTile + yTile, zoomLevel);
                    tiles[xTile, yTile] = elevationTile;
                }
            }

            return tiles;
        }
    }
}
