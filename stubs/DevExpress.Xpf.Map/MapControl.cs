// Stand-in for the DevExpress WPF map control, its layers and data providers: only the members
// that Dallatix.TerrainGeneration calls. It draws nothing, downloads no tiles and sends no search
// request.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Map;

namespace DevExpress.Xpf.Map
{
    public enum NavigationElementHorizontalAlignment
    {
        Left,
        Right
    }

    public enum NavigationElementVerticalAlignment
    {
        Top
    }

    public class CoordinatesPanelOptions
    {
        public bool Visible { get; set; }
        public NavigationElementHorizontalAlignment HorizontalAlignment { get; set; }
    }

    public class ZoomTrackbarOptions
    {
        public NavigationElementHorizontalAlignment HorizontalAlignment { get; set; }
        public NavigationElementVerticalAlignment VerticalAlignment { get; set; }
    }

    public class ScalePanelOptions
    {
        public bool Visible { get; set; }
    }

    public class ScrollButtonsOptions
    {
        public bool Visible { get; set; }
    }

    public class MapControl : Control
    {
        public List<LayerBase> Layers { get; } = new List<LayerBase>();
        public double MinZoomLevel { get; set; }
        public double MaxZoomLevel { get; set; }
        public double ZoomLevel { get; set; }
        public CoordPoint CenterPoint { get; set; }
        public GeoMapCoordinateSystem CoordinateSystem { get; set; }
        public MapEditor MapEditor { get; set; }
        public CoordinatesPanelOptions CoordinatesPanelOptions { get; set; }
        public ZoomTrackbarOptions ZoomTrackbarOptions { get; set; }
        public ScalePanelOptions ScalePanelOptions { get; set; }
        public ScrollButtonsOptions ScrollButtonsOptions { get; set; }
    }

    public abstract class LayerBase
    {
        /// <summary>
        /// The stand-in keeps no view, so the point is read in a world 256 pixels wide (zoom 0)
        /// and converted by the inverse Web Mercator projection.
        /// </summary>
        public GeoPoint ScreenToGeoPoint(Point point)
        {
            double longitude = point.X / 256 * 360 - 180;
            double latitude = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * point.Y / 256))) * 180 / Math.PI;
            return new GeoPoint(latitude, longitude);
        }
    }

    public class ImageLayer : LayerBase
    {
        public MapDataProviderBase DataProvider { get; set; }
    }

    public class VectorLayer : LayerBase
    {
        public MapItemStorage Data { get; set; }
        public List<MapItem> SelectedItems { get; } = new List<MapItem>();
    }

    public class InformationLayer : LayerBase
    {
        public OsmSearchDataProvider DataProvider { get; set; }

        // The stand-in sends no search, so there are no results to clear.
        public void ClearResults()
        {
        }
    }

    public class SearchCompletedEventArgs : EventArgs
    {
    }

    public class OsmSearchDataProvider
    {
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;
    }

    public class MapItemStorage
    {
        public ObservableCollection<MapItem> Items { get; } = new ObservableCollection<MapItem>();
    }

    public abstract class MapTileSourceBase
    {
        private int subdomainRequests;

        /// <summary>
        /// The image and tile sizes are discarded here, whereas in DevExpress they define the tile
        /// grid the source serves.
        /// </summary>
        protected MapTileSourceBase(int imageWidth, int imageHeight, int tileWidth, int tileHeight)
        {
        }

        public abstract Uri GetTileByZoomLevel(int zoomLevel, long tilePositionX, long tilePositionY);

        // Takes each subdomain in turn, always an index in [0, count).
        protected int GetSubdomainIndex(int count) => subdomainRequests++ % count;
    }

    public class MapWebRequestEventArgs : EventArgs
    {
        public string UserAgent { get; set; }
    }

    public abstract class MapDataProviderBase : MapDependencyObject
    {
        public abstract ProjectionBase Projection { get; }
        public MapTileSourceBase TileSource { get; private set; }
        /// <summary>
        /// Nothing in this stub raises WebRequest, SearchCompleted, MapItemEdited or the mouse
        /// events. The DevExpress control raises them around its web requests, searches, edits and
        /// pointer movement.
        /// </summary>
        public event EventHandler<MapWebRequestEventArgs> WebRequest;

        protected void SetTileSource(MapTileSourceBase tileSource)
        {
            TileSource = tileSource;
        }

        protected abstract MapDependencyObject CreateObject();
        public abstract Size GetMapSizeInPixels(double zoomLevel);
    }

    public class MapEditorPanelOptions
    {
        public bool Visible { get; set; }
    }

    public enum MapItemTransform
    {
        Move
    }

    public class MapEditorTransformMode
    {
        public MapItemTransform Transform { get; set; }
    }

    public class MapItemEditedEventArgs : EventArgs
    {
        public IList<MapItem> Items { get; set; }
    }

    public class MapEditor
    {
        public MapEditorPanelOptions EditorPanelOptions { get; set; }
        public MapEditorTransformMode Mode { get; set; }
        public ObservableCollection<MapItem> ActiveItems { get; set; }
        public event EventHandler<MapItemEditedEventArgs> MapItemEdited;
    }
}
