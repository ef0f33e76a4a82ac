/*
 * A WPF user control that lets the user pick a rectangular region on a DevExpress map and then
 * builds a terrain mesh for it. The constructor builds the map from a tile layer, a search layer
 * and a vector layer, which holds two latitude limit lines, the region rectangle and its three
 * dots. The user sets a center by typing it or by clicking the map. updateRect then rebuilds the
 * rectangle and its dots from the center text and the chosen or custom size, and postCreateRect
 * validates the result to enable generation. Dragging the rectangle or a corner writes coordinates
 * back into the bound properties and rebuilds once, with isUpdatingFromDotMove holding off the
 * change handlers meanwhile. generateButtonClick only raises createMeshButtonClickEvent, while the
 * public createMeshClick awaits TerrainGenerator for the current rectangle's corners and can
 * export the mesh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Size = System.Windows.Size;
using System.Linq.Expressions;
using DevExpress.Map;
using DevExpress.Xpf.Map;
using ListBox = System.Windows.Controls.ListBox;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using System;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using System.Diagnostics;
using System.Globalization;

namespace Dallatix.TerrainGeneration
{
    /// <summary>
    /// Interaction logic for TerrainGeneratorControl.xaml
    /// </summary>
    public partial class TerrainGeneratorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the flag that createMeshClick reads after generation to choose between exporting to
        /// a folder and showing a prompt.
        /// </summary>
        public void setExportToFileFlag(bool exportTerrainToFile)
        {
            exportToFile = exportTerrainToFile;
        }

        /// <summary>
        /// Created in the constructor only after InitializeComponent, so handlers that XAML loading
        /// can raise before then find it null.
        /// </summary>
        public MapControl map;
        public bool exportToFile;
        /// <summary>
        /// Replaced on each createMeshClick run, and it keeps the new mesh even when that mesh then
        /// fails its IsValid check.
        /// </summary>
        public TerrainMesh generatedMesh;
        /// <summary>
        /// Its MapItemStorage holds the two limit lines, rect and the three dots. updateRect
        /// removes only rect and the dots, so the lines stay for the life of the control.
        /// </summary>
        private VectorLayer rectLayer;
        InformationLayer infoLayer;
        /// <summary>
        /// Null until a valid center is first accepted. After that, each updateRect replaces it
        /// with a new instance.
        /// </summary>
        MapRectangle rect = null;
        ISupportCoordPoints rectCoordinateObject;
        /// <summary>
        /// Shared by the map and by every MapRectangle the control builds, so widths and heights
        /// are measured in the same system the map displays.
        /// </summary>
        GeoMapCoordinateSystem coordinateSystem = null;

        /// <summary>
        /// Set by browseFolder when the dialog returns OK and then passed to ExportToObj. It keeps
        /// its value between runs.
        /// </summary>
        private string folderPath;

        /// <summary>
        /// coordinate_set_MouseLeftButtonUp acts only on SET_CENTER. The other two values lead to
        /// no coordinate change there.
        /// </summary>
        private enum eCoordinateSet
        {
            SET_CENTER,
            SET_TOP_LEFT,
            SET_BOTTOM_RIGHT
        };

        /// <summary>
        /// An enum type enumerating the possible region sizes the user can select.
        /// </summary>
        public enum eRegionSizes
        {
            /// <summary>
            /// The values run from 0 to 5 in declaration order. Enum.GetValues returns them in that
            /// order, so each name's index in regionSizeNames equals its enum value.
            /// </summary>
            [System.ComponentModel.Description("0.5 x 0.5")]
            SIZE_05X05 = 0,
            [System.ComponentModel.Description("1 x 1")]
            SIZE_1X1 = 1,
            [System.ComponentModel.Description("2 x 2")]
            SIZE_2X2 = 2,
            [System.ComponentModel.Description("3 x 3")]
            SIZE_3X3 = 3,
            [System.ComponentModel.Description("4 x 4")]
            SIZE_4X4 = 4,
            [System.ComponentModel.Description("Custom")]
            CUSTOM = 5
        }

        /// <summary>
        /// The constructor fills this with four tileset titles in a fixed order, before the
        /// bindings are created by InitializeComponent.
        /// </summary>
        public ObservableCollection<string> tilesetNames { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> regionSizeNames { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// A enum type which enumerates the region size selection that the user has selected in the UI.
        /// </summary>
        public CustomTileSource.eTilesets tilesetSelection { get; set; }

        /// <summary>
        /// Bound state that is false only between InitMapClick and either a map click or
        /// FinishMapClick.
        /// </summary>
        private bool isRegionInfoEnabled_ = true;

        /// <summary>
        /// True while a center pick is pending. It keeps the hover prompts from overwriting "Select
        /// a point on the map." and makes Escape or Enter cancel the pick.
        /// </summary>
        private bool isExpectingClickOnMap;
        private MapDot centerDot;
        private MapDot topLeftDot;
        private MapDot bottomRightDot;
        /// <summary>
        /// Set only by SetCenterCoordinateButton_Click after the center text passes
        /// isCoordinateValid. While it is false, updateRect removes the region and builds nothing.
        /// </summary>
        private bool centerCoordinateSet = false;
        /// <summary>
        /// Lies between the map's minimum of 2 and maximum of 15. updateRect only raises the zoom
        /// to this level, while ZoomRect and onSearchCompleted set it outright.
        /// </summary>
        private const double ZOOM_LEVEL = 13;
        /// <summary>
        /// Set by any mouse move with the left button held, such as a map pan. The next button
        /// release in pick mode is then taken as the end of a drag rather than a pick.
        /// </summary>
        private bool mouseDragDetected = false;
        // --------------------------------------------
        // Public variables that are bound to the UI
        // --------------------------------------------
        private string centerCoordinateText_;
        private string topLeftCoordinateText_;
        private string bottomRightCoordinateText_;
        private string textPrompt_;
        private bool isZoomEnabled_;
        private bool showDimensionsControls_ = true;
        private string generateButtonText_ = "Preview";
        private bool setCenterCoordinateButtonEnabled_;
        private bool setTopLeftCoordinateButtonEnabled_;
        private bool setBottomRightCoordinateButtonEnabled_;
        /// <summary>
        /// These two texts are parsed only when regionSizeSelection is CUSTOM. A corner drag writes
        /// them with three decimals.
        /// </summary>
        private string rectHeight_ = "4";
        private string rectWidth_ = "4";
        private string errorTextDimensions_;
        private string areaText_;
        /// <summary>
        /// The starting preset. The constructor replaces it when a model is passed in.
        /// </summary>
        private eRegionSizes regionSizeSelection_ = eRegionSizes.SIZE_1X1;
        private bool IsRegionSizeCustom_;
        private bool generateButtonIsEnabled_;
        private eCoordinateSet coordinateSetSelection;
        private bool isSelectingCenter_;

        public event PropertyChangedEventHandler PropertyChanged; // for automatically updating the UI when a value in the code changes, see https://stackoverflow.com/a/1316417

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so each setter below
        /// notifies its own name. The event is raised on every set, even when the value is
        /// unchanged.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        /// <summary>
        /// Maps a preset to its side length. For example, SIZE_2X2 gives 2 and CUSTOM gives 0. Any
        /// value outside the enum also falls to the default branch and gives 0.
        /// </summary>
        private static double GetRegionSizeVal(eRegionSizes size)
        {
            double retVal = 0;
            switch (size)
            {
                case eRegionSizes.SIZE_05X05:
                    retVal = 0.5;
                    break;
                case eRegionSizes.SIZE_1X1:
                    retVal = 1;
                    break;
                case eRegionSizes.SIZE_2X2:
                    retVal = 2;
                    break;
                case eRegionSizes.SIZE_3X3:
                    retVal = 3;
                    break;
                case eRegionSizes.SIZE_4X4:
                    retVal = 4;
                    break;
                case eRegionSizes.CUSTOM:
                default:
                    break;
            }
            return retVal;
        }

        private static string GetRegionSizeName(eRegionSizes size)
        {
            return EnumStringConverter.ConvertToString(size, typeof(eRegionSizes));
        }
        /// <summary>
        /// Each bound property below stores its value in the backing field and then raises
        /// PropertyChanged, which is the only way the bound UI learns of a change made in code.
        /// </summary>
        public string centerCoordinateText
        {
            get
            {
                return centerCoordinateText_;
            }
            set
            {
                centerCoordinateText_ = value;
                OnPropertyChanged();
            }
        }
        public string topLeftCoordinateText
        {
            get
            {
                return topLeftCoordinateText_;
            }
            set
            {
                topLeftCoordinateText_ = value;
                OnPropertyChanged();
            }
        }
        public string bottomRightCoordinateText
        {
            get
            {
                return bottomRightCoordinateText_;
            }
            set
            {
                bottomRightCoordinateText_ = value;
                OnPropertyChanged();
            }
        }
        public string textPrompt
        {
            get
            {
                return textPrompt_;
            }
            set
            {
                textPrompt_ = value;
                OnPropertyChanged();
            }
        }
        public bool isRegionInfoEnabled
        {
            get
            {
                return isRegionInfoEnabled_;
            }
            set
            {
                isRegionInfoEnabled_ = value;
                OnPropertyChanged();
            }
        }
        public bool isZoomEnabled
        {
            get
            {
                return isZoomEnabled_;
            }
            set
            {
                isZoomEnabled_ = value;
                OnPropertyChanged();
            }
        }
        public bool showDimensionsControls
        {
            get
            {
                return showDimensionsControls_;
            }
            set
            {
                showDimensionsControls_ = value;
                OnPropertyChanged();
            }
        }
        public string generateButtonText
        {
            get
            {
                return generateButtonText_;
            }
            set
            {
                generateButtonText_ = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The height text for a custom region. GetHeightWidthForRect parses it with the invariant
        /// culture, so only a decimal point, never a comma, counts as the separator.
        /// </summary>
        public string rectHeight
        {
            get
            {
                return rectHeight_;
            }
            set
            {
                rectHeight_ = value;
                OnPropertyChanged();
            }
        }
        public string rectWidth
        {
            get
            {
                return rectWidth_;
            }
            set
            {
                rectWidth_ = value;
                OnPropertyChanged();
            }
        }
        public bool setCenterCoordinateButtonEnabled
        {
            get
            {
                return setCenterCoordinateButtonEnabled_;
            }
            set
            {
                setCenterCoordinateButtonEnabled_ = value;
                OnPropertyChanged();
            }
        }
        public bool setTopLeftCoordinateButtonEnabled
        {
            get
            {
                return setTopLeftCoordinateButtonEnabled_;
            }
            set
            {
                setTopLeftCoordinateButtonEnabled_ = value;
                OnPropertyChanged();
            }
        }
        public bool setBottomRightCoordinateButtonEnabled
        {
            get
            {
                return setBottomRightCoordinateButtonEnabled_;
            }
            set
            {
                setBottomRightCoordinateButtonEnabled_ = value;
                OnPropertyChanged();
            }
        }
        public string errorTextDimensions
        {
            get
            {
                return errorTextDimensions_;
            }
            set
            {
                errorTextDimensions_ = value;
                OnPropertyChanged();
            }
        }
        public string areaText
        {
            get
            {
                return areaText_;
            }
            set
            {
                areaText_ = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Setting this only notifies the bindings. The rect is rebuilt by
        /// RegionSizeComboBox_SelectionChanged, which the bound combo box raises.
        /// </summary>
        public eRegionSizes regionSizeSelection
        {
            get { return regionSizeSelection_; }
            set
            {
                regionSizeSelection_ = value;
                OnPropertyChanged();
            }
        }
        public bool IsRegionSizeCustom
        {
            get { return IsRegionSizeCustom_; }
            set
            {
                IsRegionSizeCustom_ = value;
                OnPropertyChanged();
            }
        }
        public bool generateButtonIsEnabled
        {
            get
            {
                return generateButtonIsEnabled_;
            }
            set
            {
                generateButtonIsEnabled_ = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Enables the Set button that matches the edited coordinate box, choosing it by the box's
        /// XAML name.
        /// </summary>
        private void coordinateTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Only edits made while the box has keyboard focus count. Text that code writes while
            // the box lacks focus, for example after a drag, leaves the buttons as they are.
            if (tb.IsKeyboardFocused)
            {
                if (tb.Name == "topLeftCoordinate")
                {
                    setTopLeftCoordinateButtonEnabled = true;
                }
                else if (tb.Name == "bottomRightCoordinate")
                {
                    setBottomRightCoordinateButtonEnabled = true;
                }
                else if (tb.Name == "centerCoordinate")
                {
                    setCenterCoordinateButtonEnabled = true;
                }
            }
        }
        /// <summary>
        /// Raised by updateCoordinatesFromDots for the duration of its updates. While it is set,
        /// textChanged and RegionSizeComboBox_SelectionChanged skip their rebuild.
        /// </summary>
        bool isUpdatingFromDotMove = false;
        /// <summary>
        /// Rebuilds the region when a box it handles holds a parseable number. Partial input such
        /// as an empty box or a lone "." fails to parse, so the previous rect stays in place.
        /// </summary>
        private void textChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isUpdatingFromDotMove)
            {
                return;
            }
            double val;
            if (Double.TryParse((sender as TextBox).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                updateRect();
            }
        }

        /// <summary>
        /// Marks input as handled, which discards it, when the typed text contains any character
        /// other than a digit or a dot. For example, "5" passes while "-", "," or "e" are blocked.
        /// </summary>
        private void previewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = Regex.IsMatch(e.Text, "[^0-9.]+");
        }

        /// <summary>
        /// The translucent white fill marks a region that passed isRegionSizeValid, and the faint
        /// red fill marks one that failed. postCreateRect chooses between them.
        /// </summary>
        private readonly SolidColorBrush regionRectFillBrush = new SolidColorBrush(Color.FromArgb(185, 255, 255, 255));
        private readonly SolidColorBrush regionRectErrorBrush = new SolidColorBrush(Color.FromArgb(80, 255, 0, 0));
        private readonly SolidColorBrush dotFillBrush = new SolidColorBrush(Color.FromArgb(255, 26, 115, 232));
        // See Pixel Demo preview: https://demos.devexpress.com/MapDemo/Pixel/Preview

        /// <summary>
        /// Initializes the TerrainGeneratorControl.
        /// </summary>
        /// <param name="tgm">Content model containing layers.</param>
        public TerrainGeneratorControl(TerrainGeneratorModel tgm = null)
        {
            //tilesets
            foreach (eRegionSizes size in Enum.GetValues(typeof(eRegionSizes)))
            {
                // Names are added in enum order, one per region size including Custom.
                regionSizeNames.Add(GetRegionSizeName(size));
            }

            tilesetNames.Add(CustomTileSource.GetTilesetTitle(CustomTileSource.eTilesets.ROADS_TILESET));
            tilesetNames.Add(CustomTileSource.GetTilesetTitle(CustomTileSource.eTilesets.SATELLITE_ROADS_TILESET));
            tilesetNames.Add(CustomTileSource.GetTilesetTitle(CustomTileSource.eTilesets.OUTDOORS_TILESET));
            tilesetNames.Add(CustomTileSource.GetTilesetTitle(CustomTileSource.eTilesets.SATELLITE_TILESET));

            if (tgm != null) {
                // The model's sizes are formatted with the invariant culture so the texts parse
                // back with the same culture in GetHeightWidthForRect.
                rectHeight = tgm.rectHeight.ToString(CultureInfo.InvariantCulture);
                rectWidth = tgm.rectWidth.ToString(CultureInfo.InvariantCulture);

                // Both strings come from the same numeric formatting, so a preset is looked for
                // only when the stored height equals the stored width; otherwise CUSTOM is
                // selected. CUSTOM yields 0 from GetRegionSizeVal, so a stored size of 0 also
                // selects CUSTOM.
                if (rectHeight == rectWidth)
                {
                    bool foundsize = false;
                    foreach (eRegionSizes size in Enum.GetValues(typeof(eRegionSizes)))
                    {
                        // The loop does not break, but at most one preset matches a given value.
                        // For example, a stored height of 3 selects SIZE_3X3, and a height of 2.5
                        // leaves foundsize false.
                        if (tgm.rectHeight == GetRegionSizeVal(size))
                        {
                            regionSizeSelection = size;
                            foundsize = true;
                        }
                    }
                    if (!foundsize)
                    {
                        regionSizeSelection = eRegionSizes.CUSTOM;
                    }
                }
                else
                {
                    regionSizeSelection = eRegionSizes.CUSTOM;
                }
            }
            
            // The DataContext is set before InitializeComponent so the XAML bindings resolve
            // against this instance, with the lists and the selection already filled.
            DataContext = this;
            InitializeComponent();
            
            // The brush is used only when the application resource exists and is a
            // SolidColorBrush. Otherwise the XAML background is kept.
            if (Application.Current.Resources["ProgramThemeColor"] is SolidColorBrush newBG)
                this.Background = newBG;

            // Background tiles layer
            map = new MapControl();
            // The control starts on the roads tiles. This layer is added first, so it sits at
            // index 0, which coordinate_set_MouseLeftButtonUp uses for screen-to-geo conversion.
            ImageLayer imageLayer = GenerateImageLayer(CustomTileSource.GetTilesetURL(CustomTileSource.eTilesets.ROADS_TILESET));

            // See Custom Server demo for further explanation:
            // https://docs.devexpress.com/Win/401565/controls-and-libraries/map-control/examples/tile-layers/custom-server/
            map.Layers.Add(imageLayer);

            // The zoom is limited to levels 2 through 15 and starts fully zoomed out at 2.
            map.MinZoomLevel = 2;
            map.MaxZoomLevel = 15;
            map.ZoomLevel = 2;

            map.CoordinatesPanelOptions = new CoordinatesPanelOptions()
            {
                Visible = true,
                HorizontalAlignment = NavigationElementHorizontalAlignment.Right
            };
            map.ZoomTrackbarOptions = new ZoomTrackbarOptions
            {
                HorizontalAlignment = NavigationElementHorizontalAlignment.Left,
                VerticalAlignment = NavigationElementVerticalAlignment.Top
            };
            map.ScalePanelOptions = new ScalePanelOptions()
            {
                Visible = false
            };
            map.ScrollButtonsOptions = new ScrollButtonsOptions()
            {
                Visible = false
            };
            // A preview event is used so that mouse moves are seen even when the map itself
            // handles them while panning.
            map.PreviewMouseMove += Map_MouseMove;
            // Circular scrolling covers both tiles and vector items, so the rectangle and dots
            // wrap with the map when it scrolls past 180° longitude.
            coordinateSystem = new GeoMapCoordinateSystem() { CircularScrollingMode = CircularScrollingMode.TilesAndVectorItems };

            map.CoordinateSystem = coordinateSystem;

            //// Info layer used in geosearch
            infoLayer = new InformationLayer();
            // Geosearch results go to the information layer, and onSearchCompleted zooms in once a
            // search finishes.
            var dataProv = new OsmSearchDataProvider();
            dataProv.SearchCompleted += onSearchCompleted;
            infoLayer.DataProvider = dataProv;
            map.Layers.Add(infoLayer);

            // The layer is added to the map before its storage is assigned. updateRect and the
            // other helpers return or fail while Data is still null.
            rectLayer = new VectorLayer();

            map.Layers.Add(rectLayer);
            rectLayer.Data = new MapItemStorage();
            // Move mode lets the user drag the rectangle and the corner dots. The center dot
            // cannot be dragged because it is not hit-testable. MapItemEdited then reports each
            // finished move.
            map.MapEditor = new MapEditor
            {
                EditorPanelOptions = new MapEditorPanelOptions
                {
                    Visible = false,
                },
                Mode = new MapEditorTransformMode { Transform = MapItemTransform.Move },
                ActiveItems = new ObservableCollection<MapItem> { },
            };
            map.MapEditor.MapItemEdited += MapEditor_MapItemEdited;
            // Two red lines at the positive and negative maxLatitude span every longitude, marking
            // the band that isCoordinateValid accepts for the center.
            var northLimitLine = new MapLine()
            {
                Point1 = new GeoPoint(Configurations.maxLatitude, -180),
                Point2 = new GeoPoint(Configurations.maxLatitude, 180),
                Stroke = new SolidColorBrush { Color = Color.FromArgb(255, 255, 0, 0) }
            };
            (rectLayer.Data as MapItemStorage).Items.Add(northLimitLine);

            var southLimitLine = new MapLine()
            {
                Point1 = new GeoPoint(-Configurations.maxLatitude, -180),
                Point2 = new GeoPoint(-Configurations.maxLatitude, 180),
                Stroke = new SolidColorBrush { Color = Color.FromArgb(255, 255, 0, 0) }
            };
            (rectLayer.Data as MapItemStorage).Items.Add(southLimitLine);

            // The map can only be placed after InitializeComponent, because mainGrid comes from
            // the XAML. It spans five rows of the second column.
            mainGrid.Children.Add(map);
            Grid.SetRow(map, 0);
            Grid.SetRowSpan(map, 5);
            Grid.SetColumn(map, 1);
            map.Margin = new Thickness(0, 0, 5, 0);
        }

        /// <summary>
        /// Records only that a drag happened. coordinate_set_MouseLeftButtonUp and InitMapClick
        /// clear the flag.
        /// </summary>
        private void Map_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mouseDragDetected = true;
            }
        }

        /// <summary>
        /// Rebuilds from whichever tracked item appears first among the edited items, then returns.
        /// Edits to other items, such as the limit lines, are ignored.
        /// </summary>
        private void MapEditor_MapItemEdited(object sender, MapItemEditedEventArgs e)
        {
            foreach (var item in e.Items)
            {
                if (item == rect)
                {
                    updateCoordinatesFromRect();
                    return;
                }
                else if (item == topLeftDot || item == bottomRightDot)
                {
                    updateCoordinatesFromDots();
                    return;
                }
            }
        }

        /// <summary>
        /// Initializes event to get the local position of the mouse if pressed, indicating
        /// whether the user is selecting a region on the map.
        /// </summary>
        private void InitMapClick()
        {
            // Detached first, so a second click on Select Center before a pick leaves one of each.
            map.MouseLeftButtonUp -= coordinate_set_MouseLeftButtonUp;
            map.KeyDown -= mainGrid_KeyDown;
            map.MouseLeftButtonUp += coordinate_set_MouseLeftButtonUp;
            map.KeyDown += mainGrid_KeyDown;
            // Pick mode disables the region info panel and clears any earlier drag. Without that
            // reset, a pan done before the pick began would swallow the first real click.
            isExpectingClickOnMap = true;
            textPrompt = "Select a point on the map.";
            isRegionInfoEnabled = false;
            mouseDragDetected = false;
        }

        /// <summary>
        /// Finish by removing the map event.
        /// </summary>
        private void FinishMapClick()
        {
            // Restores the state that InitMapClick changed and unhooks both handlers. A key-down
            // cancel and a completed click both end here.
            textPrompt = string.Empty;
            isExpectingClickOnMap = false;
            isRegionInfoEnabled = true;
            isSelectingCenter = false;
            // The empty catch absorbs any exception from detaching, so the pick always ends with
            // the flags reset.
            try
            {
                map.MouseLeftButtonUp -= coordinate_set_MouseLeftButtonUp;
                map.KeyDown -= mainGrid_KeyDown;
            }
            catch { }
        }
        /// <summary>
        /// Ends a pick with a plain click. A release that ends a drag only clears the drag flag and
        /// keeps pick mode, so the next real click still counts.
        /// </summary>
        private void coordinate_set_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseDragDetected)
            {
                mouseDragDetected = false;
                return;
            }
            this.isRegionInfoEnabled = true;
            // Index 0 stays an ImageLayer because TilesetComboBox_SelectionChanged replaces that
            // layer in place.
            var pt = map.Layers[0].ScreenToGeoPoint(e.GetPosition(map));
            if (coordinateSetSelection == eCoordinateSet.SET_CENTER)
            {
                // The GeoPoint.ToString text must pass isCoordinateValid for the picked point to
                // become the center.
                centerCoordinateText = pt.ToString();
                // The handler ignores its arguments, so passing null runs the same validation and
                // rebuild that the Set button does.
                SetCenterCoordinateButton_Click(null, null);
            }
            FinishMapClick();
        }

        private void CenterSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // This writes the backing field, so no change notification is raised for the selection
            // starting. FinishMapClick clears it through the property.
            this.isSelectingCenter_ = true;
            this.coordinateSetSelection = eCoordinateSet.SET_CENTER;
            InitMapClick();
        }
        public bool isSelectingCenter
        {
            get { return isSelectingCenter_; }
            set
            {
                isSelectingCenter_ = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Accepts the center text and rebuilds the region around it. An invalid text clears
        /// centerCoordinateSet and disables generation, but the rect already shown is not removed
        /// here.
        /// </summary>
        private void SetCenterCoordinateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!isCoordinateValid(centerCoordinateText))
            {
                generateButtonIsEnabled = false;
                centerCoordinateSet = false;
                return;
            }
            centerCoordinateSet = true;
            updateRect();
            setCenterCoordinateButtonEnabled = false;
        }

        /// <summary>
        /// Reports the first problem found through errorTextDimensions and clears that text when
        /// the coordinate passes.
        /// </summary>
        private bool isCoordinateValid(string coordinate)
        {
            // The text must split on commas into exactly two parts. For example, "45.5, 10.2"
            // gives two parts, while "45,5, 10,2" gives four and is rejected.
            string[] split = coordinate.Split(new char[] { ',' });
            if (split.Length != 2)
            {
                setErrorText("Coordinate input not valid.");
                return false;
            }

            // Limit as defined here "https://osmlab.github.io/osm-deep-history/#/location/-115.67/56.65"

            double lat;
            double lon;
            bool isLatValid = double.TryParse(split[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat);
            bool isLonValid = double.TryParse(split[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
            if (!isLatValid || !isLonValid)
            {
                setErrorText("Coordinate input not valid.");
                return false;
            }
            // Only the latitude, the first value of the pair, is range-checked. It is compared
            // against ±60, the band drawn by the two red lines in the constructor.
            if (lat > Configurations.maxLatitude || lat < -Configurations.maxLatitude)
            {
                setErrorText("Region must be within 60°S to 60°N.");
                return false;
            }

            setErrorText("");
            return true;
        }
        /// <summary>
        /// Computes the area label and then checks the region with TerrainGenerator. Only an
        /// ArgumentException from that check turns into an error message, and other exceptions
        /// propagate to the caller.
        /// </summary>
        private bool isRegionSizeValid()
        {
            try
            {
                if (rect == null)
                {
                    return false;
                }

                // The area comes from the rectangle's own height and width. For example, a 2 by 2
                // region shows "Region Area (km^2): 4.00".
                double area = rect.Height * rect.Width;
                areaText = $"Region Area (km^2): {area:F2}";

                // Points 0 and 2 are taken as opposite corners. createMeshClick and updateRect use
                // the same pair.
                var pts = (rect as ISupportCoordPoints)?.Points;
                if (pts == null)
                {
                    return false;
                }
                // Only ArgumentException is reported as invalid. The zoom level matches the one
                // passed to GenerateTerrain.
                TerrainGenerator.ValidateInput(TerrainGenerator.ConvertToBoundingBox(pts[0].ToString(), pts[2].ToString()), Configurations.maxZoomLevel);
            }
            catch (ArgumentException e)
            {
                setErrorText(e.Message);
                return false;
            }
            setErrorText(string.Empty);
            return true;
        }
        private void setErrorText(string error)
        {
            errorTextDimensions = error;
        }

        /// <summary>
        /// Each call builds a new provider for the given tileset URL and sets the same user agent
        /// on every tile request it makes.
        /// </summary>
        private static ImageLayer GenerateImageLayer(string tilesetURL)
        {
            var imageLayer = new ImageLayer();
            var mapDataProvider = new CustomMapDataProvider(tilesetURL);
            imageLayer.DataProvider = mapDataProvider;

            mapDataProvider.WebRequest += (object sender, MapWebRequestEventArgs e) =>
            {
                e.UserAgent = "DevExpress OpenStreetMapProvider example";
            };
            return imageLayer;
        }

        /// <summary>
        /// With no subscriber, clicking the button does nothing.
        /// </summary>
        private void generateButtonClick(object sender, RoutedEventArgs e)
        {
            createMeshButtonClickEvent?.Invoke(sender, e);
        }

        public RoutedEventHandler createMeshButtonClickEvent; // Notify BEAMER of creating the mesh

        /// <summary>
        /// Builds a mesh for the current rect's corners, returns true on success and false after
        /// reporting any caught exception in a message box.
        /// </summary>
        public async Task<bool> createMeshClick(object sender, EventArgs e)
        {
            try
            {
                // The button stays disabled while generation runs. Success re-enables it, while a
                // failure leaves it disabled until updateRect runs again.
                generateButtonIsEnabled = false;
                this.textPrompt = " ";
                rectCoordinateObject = rect;
                var pts = rectCoordinateObject.Points;
                // This uses the same zoom level that isRegionSizeValid validated against.
                generatedMesh = await TerrainGenerator.GenerateTerrain(pts[0].ToString(), pts[2].ToString(), Configurations.maxZoomLevel);
                if (!generatedMesh.IsValid)
                {
                    throw new InvalidMeshException("Invalid terrain mesh");
                }

                // The folder is asked for only after a valid mesh exists. Cancelling the dialog
                // shows a failure message, but the method still returns true and re-enables the
                // button.
                if (exportToFile)
                {
                    if (browseFolder())
                    {
                        generatedMesh.ExportToObj(folderPath);
                    }
                    else
                    {
                        MessageBox.Show("Terrain Mesh save failed.");
                    }
                }
                else
                {
                    this.textPrompt = " Terrain mesh generated. ";
                }
                generateButtonIsEnabled = true;
                generateButtonText = "Update Preview";
                return true;
            }
            catch (ArgumentException error)
            {
                // The catches are checked in order, so each of the three specific exceptions gets
                // its own caption, and anything else falls to the final catch.
                MessageBox.Show(error.Message, "Invalid Input");
                return false;
            }
            catch (TimeoutException error)
            {
                MessageBox.Show(error.Message, "Internet Connection Error");
                return false;
            }
            catch (InvalidMeshException error)
            {
                MessageBox.Show(error.Message, "Invalid Mesh");
                return false;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Internal Program Error");
                return false;
            }
        }

        /// <summary>
        /// Runs after each geosearch completes and sets the zoom to the fixed level, whether that
        /// zooms in or out.
        /// </summary>
        private void onSearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            map.ZoomLevel = ZOOM_LEVEL;
        }

        /// <summary>
        /// Uses the Windows Forms folder dialog, disposed by the using block. Only an OK result
        /// stores a folder path.
        /// </summary>
        private bool browseFolder()
        {
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    folderPath = fbd.SelectedPath;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A event raised when the selection in the tileset combo box changes, re-renders the map
        /// with the relevant corresponding tile*
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TilesetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The bound tilesetSelection value chooses the URL. Only the first ImageLayer is
            // swapped, and the other layers and their items are left as they are.
            if (map != null)
            {
                var imageLayer = GenerateImageLayer(CustomTileSource.GetTilesetURL(tilesetSelection));
                for (int i = 0; i < map.Layers.Count; ++i)
                {
                    if (map.Layers[i] is ImageLayer)
                    {
                        map.Layers[i] = imageLayer;
                        return;
                    }
                }
            }
        }

        private void RegionSizeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A corner drag selects CUSTOM itself and rebuilds the rect once, at its own zoom, after
            // it has set the new size.
            if (!isUpdatingFromDotMove)
            {
                updateRect();
            }
            // This keeps the custom size inputs in step with the selection, including when a
            // corner drag switches it to CUSTOM.
            IsRegionSizeCustom = regionSizeSelection == eRegionSizes.CUSTOM;
        }

        /// <summary>
        /// Handles the event of the main grid when the escape or enter key is pressed for when the user is selecting a coordinate on the map.
        /// </summary>
        private void mainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Both keys cancel a pending pick without setting a point. Outside pick mode, Escape
            // clears the search results while the map holds focus.
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                if (this.isExpectingClickOnMap)
                {
                    FinishMapClick();
                    e.Handled = true;
                    return;
                }
                // Both keys are marked handled whenever the map has focus, so the map does not
                // process them further.
                if (map.IsKeyboardFocused || map.IsKeyboardFocusWithin)
                {
                    if (e.Key == Key.Escape)
                        infoLayer?.ClearResults();
                    e.Handled = true;
                }
            }
        }

        private void ZoomButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomRect();
        }

        /// <summary>
        /// A getter function for the undelying rect object being displayed on the map.
        /// If the region size should be set to a custom value, it will instead parse the height and width from the relevant textboxes.
        /// </summary>
        /// <param name="height">The height of the rect in km.</param>
        /// <param name="width">The width of the rect in km.</param>
        private void GetHeightWidthForRect(out double height, out double width)
        {
            // Both sides start at 1, so a selection outside the enum yields a 1 by 1 region.
            height = width = 1;
            switch (regionSizeSelection)
            {
                case eRegionSizes.SIZE_05X05:
                case eRegionSizes.SIZE_1X1:
                case eRegionSizes.SIZE_2X2:
                case eRegionSizes.SIZE_3X3:
                case eRegionSizes.SIZE_4X4:
                    {
                        double selectedRegionSize = GetRegionSizeVal(regionSizeSelection);
                        height = selectedRegionSize;
                        width = selectedRegionSize;
                        break;
                    }
                case eRegionSizes.CUSTOM:
                    {
                        // A failed TryParse sets that side to 0. The error text written below is
                        // then replaced by the validation that postCreateRect runs.
                        bool heightParsed = double.TryParse(this.rectHeight.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out height);
                        bool widthParsed = double.TryParse(this.rectWidth.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out width);
                        if (!heightParsed || !widthParsed)
                        {
                            setErrorText("Invalid dimensions.");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Updates the centerCoordinateText property to match changes in the rect.
        /// </summary>
        private void updateCoordinatesFromRect()
        {
            // Takes the new center from the dragged rectangle and writes it to the center text,
            // which updateRect reads back.
            var center = rect.GetCenter();
            centerCoordinateText = center.ToString();

            var geoCenter = GetGeoPointFromText(centerCoordinateText);
            rectLayer.SelectedItems?.Clear();

            if(centerDot != null)
            {
                (rectLayer.Data as MapItemStorage).Items.Remove(centerDot);
            }

            centerDot = CreateAndAddCenterDot(geoCenter);
            // Passing false keeps the current zoom. The rect, corners and center dot are all
            // rebuilt around the new center text.
            updateRect(false);
        }

        /// <summary>
        /// Updates the topLeftCoordinateText and bottomLeftCoordinate properties to match changes in the rect corners.
        /// </summary>
        private void updateCoordinatesFromDots()
        {
            // Setting regionSizeSelection, rectWidth, rectHeight and centerCoordinateText below
            // raises SelectionChanged and TextChanged through the bindings. This flag makes their
            // handlers skip those events, so the rect is rebuilt only once, by the updateRect call
            // at the end. It must be cleared only after that call.
            isUpdatingFromDotMove = true;
            // A missing dot leaves its coordinate text unchanged, so the rectangle is then built
            // from the previous text for that corner.
            var cTopLeft = topLeftDot?.GetCenter();
            if(topLeftDot != null)
            {
                // The text puts Y before X, meaning latitude first, which is the order that
                // GetGeoPointFromText expects.
                topLeftCoordinateText = FormattableString.Invariant($"{cTopLeft.GetY()}, {cTopLeft.GetX()}");
            }

            var cBottomRight = bottomRightDot?.GetCenter();
            if(bottomRightDot != null)
            {
                bottomRightCoordinateText = FormattableString.Invariant($"{cBottomRight.GetY()}, {cBottomRight.GetX()}");
            }
            // A corner drag gives a free shape, so the selection becomes CUSTOM and the size comes
            // from the corners.
            regionSizeSelection = eRegionSizes.CUSTOM;
            var mapRect = MapRectangle.FromLeftTopRightBottom(coordinateSystem, GetGeoPointFromText(topLeftCoordinateText), GetGeoPointFromText(bottomRightCoordinateText));

            // Sizes are written with three decimals. For example, a width of 2.71828 becomes
            // "2.718", and updateRect then builds the rect from these rounded texts.
            rectWidth = string.Format(CultureInfo.InvariantCulture, "{0:F3}", mapRect.Width);
            rectHeight = string.Format(CultureInfo.InvariantCulture, "{0:F3}", mapRect.Height);
            // The dots are re-placed at the corners of the rebuilt rect, so they snap to its
            // corners rather than staying where they were dropped.
            centerCoordinateText = ((MapRectangle)mapRect).GetCenter().ToString();

            // Go through the update process
            updateRect(false);
            isUpdatingFromDotMove = false;
        }

        /// <summary>
        /// What to do after the relevant changes, applied after the rect has been updated.
        /// </summary>
        private void postCreateRect()
        {
            // Validation runs once the rect exists. Its result sets the button state and the fill.
            // The rect is added to storage after the dots, and it receives its hover handlers
            // here.
            generateButtonIsEnabled = isRegionSizeValid();
            rect.Fill = generateButtonIsEnabled ? regionRectFillBrush : regionRectErrorBrush;
            (rectLayer.Data as MapItemStorage).Items.Add(rect);

            //attach event handlers
            rect.MouseEnter += Rect_MouseEnter;
            // updateRect detaches these again before removing the rect, so each rect holds only
            // one pair of handlers.
            rect.MouseLeave += Shape_MouseLeave;
        }
       
        /// <summary>
        /// Creates the rect by removing and reinitializing all of the event handlers.
        /// </summary>
        /// <param name="zoomAll">A flag for whether or not the map should zoom in to the region.</param>
        private void updateRect(bool zoomAll = true)
        {
            // Returns while the vector storage is missing, for example when a combo box fires
            // during InitializeComponent.
            if (rectLayer?.Data == null)
            {
                return;
            }
            rectLayer.SelectedItems?.Clear();

            // Handlers are detached from the old items before they are dropped, so discarded
            // shapes no longer update the prompt.
            if (topLeftDot != null)
            {
                topLeftDot.MouseEnter -= Dot_MouseEnter;
                topLeftDot.MouseLeave -= Shape_MouseLeave;
            }
            if (bottomRightDot != null)
            {
                bottomRightDot.MouseEnter -= Dot_MouseEnter;
                bottomRightDot.MouseLeave -= Shape_MouseLeave;
            }
            if (rect != null)
            {
                rect.MouseEnter -= Rect_MouseEnter;
                rect.MouseLeave -= Shape_MouseLeave;
            }

            (rectLayer.Data as MapItemStorage).Items.Remove(rect);
            (rectLayer.Data as MapItemStorage).Items.Remove(topLeftDot);
            (rectLayer.Data as MapItemStorage).Items.Remove(bottomRightDot);
            (rectLayer.Data as MapItemStorage).Items.Remove(centerDot);
            // Generation and zoom stay disabled unless a new rect is built. postCreateRect decides
            // generation again from validation.
            generateButtonIsEnabled = false;
            this.isZoomEnabled = false;

            // A center box that no longer holds a coordinate leaves no region until a valid center
            // is set.
            var geoCenter = centerCoordinateSet ? GetGeoPointFromText(centerCoordinateText) : null;
            if (geoCenter != null)
            {
                this.isZoomEnabled = true;

                double height, width;
                GetHeightWidthForRect(out height, out width);
                centerDot = CreateAndAddCenterDot(geoCenter);
                // The rect is built around the center with the chosen sizes. For example, center
                // 10, 20 with a 2 by 2 selection gives a 2 km square around that point.
                rect = MapRectangle.CreateByCenter(coordinateSystem, geoCenter, width, height);

                // The corner texts are parsed back into GeoPoints. A null result leaves that
                // corner without a dot.
                var pts = (rect as ISupportCoordPoints)?.Points;
                var topLeftCoords = GetGeoPointFromText(pts[0].ToString());
                var bottomRightCoords = GetGeoPointFromText(pts[2].ToString());
                topLeftDot = CreateAndAddDot(topLeftCoords);
                bottomRightDot = CreateAndAddDot(bottomRightCoords);

                // The map always re-centers on the region. With zoomAll it zooms in to level 13,
                // but a closer zoom of 14 or 15 is kept.
                map.CenterPoint = geoCenter;
                if (zoomAll && map.ZoomLevel < ZOOM_LEVEL)
                    map.ZoomLevel = ZOOM_LEVEL;
                
                postCreateRect();
            }
        }

        /// <summary>
        /// The hover handlers only set the prompt text, and only outside pick mode.
        /// </summary>
        private void Rect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isExpectingClickOnMap)
            {
                return;
            }
            textPrompt = "Click and drag to move region";
        }
        private void Dot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isExpectingClickOnMap)
            {
                return;
            }
            textPrompt = "Click and drag to move corner point";
        }

        /// <summary>
        /// Shared by the rect and both corner dots to clear the prompt when the mouse leaves any of
        /// them.
        /// </summary>
        private void Shape_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isExpectingClickOnMap)
            {
                return;
            }
            textPrompt = string.Empty;
        }

        /// <summary>
        /// Creates and adds an instance of MapDot to map layer storage.
        /// </summary>
        /// <param name="pt">The center coordinate of the dot.</param>
        /// <param name="attach_handlers">Determines whether MouseEnter and MouseLeave events should be added to the dot.</param>
        /// <returns>Reference to the MapDot instance created.</returns>
        private MapDot CreateAndAddDot(GeoPoint pt, bool attach_handlers = true)
        {
            // A null point adds nothing and returns null, which the null checks in updateRect and
            // updateCoordinatesFromDots then handle.
            if (pt == null)
            {
                return null;
            }

            var dot = new MapDot();
            dot.Location = pt;
            dot.Size = 15;
            dot.Fill = dotFillBrush;
            (rectLayer.Data as MapItemStorage).Items.Add(dot);

            if (attach_handlers)
            {
                dot.MouseEnter += Dot_MouseEnter;
                dot.MouseLeave += Shape_MouseLeave;
            }

            return dot;
        }

        /// <summary>
        /// Creates and adds an instance of MapDot -specified as the center dot- to the map layer storage.
        /// </summary>
        /// <param name="pt">Center point of the dot</param>
        /// <returns>Reference to the MapDot instance created.</returns>
        private MapDot CreateAndAddCenterDot(GeoPoint pt)
        {
            // A null point adds nothing and returns null.
            if (pt == null)
            {
                return null;
            }

            var dot = new MapDot();
            dot.Location = pt;
            dot.Size = 15;
            dot.Fill = dotFillBrush;
            (rectLayer.Data as MapItemStorage).Items.Add(dot);
            // A dot that is not hit-testable cannot be dragged by the map editor and raises no
            // mouse events, so moves come only from the rect or the corners.
            dot.IsHitTestVisible = false;
            dot.ShapeKind = MapDotShapeKind.Circle;
            return dot;
        }

        /// <summary>
        /// A function which converts a string representation of the coordinate to a GeoMapPoint, since it does not have a parsing operator
        /// </summary>
        /// <param name="text">The string representation of the GeoMapPoint, from its ToString() function.</param>
        /// <returns></returns>
        private GeoPoint GetGeoPointFromText(string text)
        {
            // The text must hold two comma-separated numbers with decimal points, latitude first.
            // Any other text, or a failing GeoPoint constructor, returns null.
            string[] split = text.Split(new char[] { ',' });
            double lat, lon;
            // For example, "45.5, 10.2" gives latitude 45.5 and longitude 10.2. Parts after the
            // second are ignored, so "1, 2, 3" still yields 1, 2.
            if (split.Length < 2 || !double.TryParse(split[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || !double.TryParse(split[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
            {
                return null;
            }
            // A GeoPoint constructor that throws for the parsed values makes this return null
            // instead of throwing.
            try
            {
                return new GeoPoint(lat, lon);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Zoom into the rectangle
        /// </summary>
        private void ZoomRect()
        {
            // The map re-centers only when a region exists. The zoom is always set to level 13,
            // even when that zooms out from 14 or 15.
            if (map != null)
            {
                if (centerCoordinateSet && rect != null)
                {
                    map.CenterPoint = rect.GetCenter();
                }
                map.ZoomLevel = ZOOM_LEVEL;
            }
        }
    }
}
