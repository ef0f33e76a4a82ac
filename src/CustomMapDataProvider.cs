/*
 * Supplies the map control with spherical Mercator tiles from a CustomTileSource built for one
 * tileset URL template.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Map;

namespace Dallatix.TerrainGeneration
{
    public class CustomMapDataProvider : MapDataProviderBase
    {
        private readonly SphericalMercatorProjection projection = new SphericalMercatorProjection();
        public override ProjectionBase Projection => projection;
        public CustomMapDataProvider(string tilesetURL)
        {
            SetTileSource(new CustomTileSource(tilesetURL));
        }
        /// <summary>
        /// Copies made by the framework use the default tileset URL, not this instance's.
        /// </summary>
        protected override MapDependencyObject CreateObject() => new CustomMapDataProvider(CustomTileSource.GetTilesetURL());
        /// <summary>
        /// The world is square: zoom 2 gives 4 * 256 = 1024 pixels a side.
        /// </summary>
        public override Size GetMapSizeInPixels(double zoomLevel) => new Size(Math.Pow(2, zoomLevel) * CustomTileSource.tileSize, Math.Pow(2, zoomLevel) * CustomTileSource.tileSize);
    }
}
