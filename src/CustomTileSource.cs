/*
 * Maps each tileset choice to a tile URL template and a packaged preview image, and turns a
 * template into a concrete tile URI for the map control. Enum values are keyed by their
 * Description text, so lookups coming from the UI pass through EnumStringConverter.
 * GetTileByZoomLevel fills the level, X, Y, subdomain and token placeholders in the instance's
 * tilesetURL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using DevExpress.Xpf.Map;

namespace Dallatix.TerrainGeneration
{
    public class CustomTileSource : MapTileSourceBase
    {
        public enum eTilesets
        {
            [Description("Roads")]
            ROADS_TILESET,
            [Description("Satellite & Roads")]
            SATELLITE_ROADS_TILESET,
            [Description("Outdoors")]
            OUTDOORS_TILESET,
            [Description("Satellite")]
            SATELLITE_TILESET,
        }

        /// <summary>
        /// Keys are Description texts such as "Satellite &amp; Roads", not enum names; values are
        /// pack URIs under imageFolder.
        /// </summary>
        public static Dictionary<string, string> tileSetToPreviewImage = new Dictionary<string, string>()
        {
            { EnumStringConverter.ConvertToString(eTilesets.ROADS_TILESET), $"{imageFolder}roads.png" },
            { EnumStringConverter.ConvertToString(eTilesets.SATELLITE_ROADS_TILESET), $"{imageFolder}satelliteroads.png" },
            { EnumStringConverter.ConvertToString(eTilesets.OUTDOORS_TILESET), $"{imageFolder}outdoors.png" },
            { EnumStringConverter.ConvertToString(eTilesets.SATELLITE_TILESET), $"{imageFolder}satellite.png" },
        };

        public static string GetImagePath(eTilesets item) =>
            GetImagePath(EnumStringConverter.ConvertToString(item));

        public static string GetImagePath(string enum_description)
        {
            // Null, empty or unknown descriptions give string.Empty, which TilesetImageConverter
            // then fails to parse as an absolute URI.
            if (string.IsNullOrEmpty(enum_description) || !(tileSetToPreviewImage.TryGetValue(enum_description, out string path)))
            {
                return string.Empty;
            }
            return path;
        }

        public static string GetTilesetURL(eTilesets id = DEFAULT_TILESET)
        {
            switch (id)
            {
                case eTilesets.ROADS_TILESET:
                    return roads_tileset;
                case eTilesets.OUTDOORS_TILESET:
                    return outdoors_tileset;
                case eTilesets.SATELLITE_ROADS_TILESET:
                    return satellite_roads_tileset;
                case eTilesets.SATELLITE_TILESET:
                    return satellite_tileset;
                // Values outside the four named members fall back to the satellite and roads
                // template.
                default:
                    return satellite_roads_tileset;
            }
        }

        public static string GetTilesetTitle(eTilesets id)
        {
            // Returns the Description text, e.g. "Outdoors" for OUTDOORS_TILESET.
            return EnumStringConverter.ConvertToString(id, typeof(eTilesets));
        }

        public static string satellite_tileset = "https://api.mapbox.com/v4/mapbox.satellite/{tileLevel}/{tileX}/{tileY}.png?access_token={testToken}";
        public static string satellite_roads_tileset = "https://api.mapbox.com/styles/v1/dallatix/ckuzzf00h1b8r15pm7f6r6d60/tiles/256/{tileLevel}/{tileX}/{tileY}?access_token={testToken}";
        public static string outdoors_tileset = "https://api.mapbox.com/styles/v1/dallatix/ckuzzfaob0b1z14pdhc4a8chz/tiles/256/{tileLevel}/{tileX}/{tileY}?access_token={testToken}";
        public static string roads_tileset = "https://{subdomain}.tile.openstreetmap.org/{tileLevel}/{tileX}/{tileY}.png";

        public const eTilesets DEFAULT_TILESET = eTilesets.ROADS_TILESET;
        private const string testToken = "YOUR_MAPBOX_ACCESS_TOKEN";
        /// <summary>
        /// Uses this class's maxZoomLevel of 20, not the 15 in Configurations: 2^20 * 256 =
        /// 268,435,456 pixels a side, which still fits in an int.
        /// </summary>
        private static int imageWidth = (int)Math.Pow(2, maxZoomLevel) * tileSize;
        private static int imageHeight = (int)Math.Pow(2, maxZoomLevel) * tileSize;

        private const string imageFolder = "pack://application:,,,/Dallatix.TerrainGeneration;Component/images/";
        /// <summary>
        /// A template with {tileLevel}, {tileX} and {tileY} placeholders, and optionally
        /// {subdomain} and {testToken}.
        /// </summary>
        public string tilesetURL { get; set; }
        public const int maxZoomLevel = 20;
        public const int tileSize = 256;
        /// <summary>
        /// Only matters for templates containing {subdomain}; other templates ignore the choice.
        /// </summary>
        private static string[] subdomains = new string[] { "a", "b", "c" };


        public CustomTileSource(string tilesetURL_) : base(imageWidth, imageHeight, tileSize, tileSize)
        {
            tilesetURL = tilesetURL_;
        }

        public override Uri GetTileByZoomLevel(int zoomLevel, long tilePositionX, long tilePositionY)
        {
            // Invariant culture keeps the numbers as plain digits; e.g. zoom 3 and tile (5, 2)
            // turn {tileLevel}/{tileX}/{tileY} into 3/5/2. The subdomain index comes from the base
            // class's GetSubdomainIndex.
            string originalPath = tilesetURL
                .Replace("{tileX}", tilePositionX.ToString(CultureInfo.InvariantCulture))
                .Replace("{tileY}", tilePositionY.ToString(CultureInfo.InvariantCulture))
                .Replace("{tileLevel}", zoomLevel.ToString(CultureInfo.InvariantCulture))
                .Replace("{subdomain}", subdomains[GetSubdomainIndex(subdomains.Length)]);

            // Templates without a token placeholder, such as the OpenStreetMap one, are used as
            // they are.
            if (originalPath.Contains("{testToken}"))
            {
                return new Uri(originalPath.Replace("{testToken}", testToken));
            }

            return new Uri(originalPath);
        }
    }
}
