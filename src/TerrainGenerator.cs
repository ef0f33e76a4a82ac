using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dallatix.TerrainGeneration
{
    /// <summary>
    /// Each triange describes three vertices and three texture points (x,y). 
    /// The order of the indices correlate to the respective vertices/textures.
    /// </summary>
    public class MeshTriangle
    {
        internal MeshTriangle(int v1, int v2, int v3, int t1, int t2, int t3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
            this.t1 = t1;
            this.t2 = t2;
            this.t3 = t3;
        }
        public int v1, v2, v3, t1, t2, t3;

        public override bool Equals(object obj)
        {
            // The exact type check means an instance of a derived type never equals a base
            // instance.
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            var that = (MeshTriangle)obj;

            if (this.v1 != that.v1 || this.v2 != that.v2 || this.v3 != that.v3 || this.t1 != that.t1 || this.t2 != that.t2 || this.t3 != that.t3)
            {
                return false;
            }

            return true;

        }

        public override int GetHashCode()
        {
            unchecked
            {
                // All six indices are combined in the same fields Equals compares, so equal
                // triangles hash equally. Unchecked lets the multiplications wrap instead of
                // throwing.
                return (((((283498792 * -1521134295 + v1.GetHashCode()) * -1521134295
                    + v2.GetHashCode()) * -1521134295
                    + v3.GetHashCode()) * -1521134295
                    + t1.GetHashCode()) * -1521134295
                    + t2.GetHashCode()) * -1521134295
                    + t3.GetHashCode();
            }
        }
    }


    public static class TerrainGenerator
    {
        /// <summary>
        /// Obtains the bounding box, to be used as the parameter for the other methods in this class
        /// </summary>
        /// <param name="firstCoordinate">first comma separated latitude and longitude</param>
        /// <param name="secondCoordinate">second comma separated latitude and longitude</param>
        /// <returns>Returns a bounding box (N, S, E, W)</returns>
        public static (double, double, double, double) ConvertToBoundingBox(string firstCoordinate, string secondCoordinate)
        {
            // Each string must hold "lat,lon", with '.' as the decimal point whatever the current
            // culture. A string without a comma throws IndexOutOfRangeException.
            var firstSplit = firstCoordinate.Split(',');
            var secondSplit = secondCoordinate.Split(',');

            var latitudes = new double[] { double.Parse(firstSplit[0].Trim(), CultureInfo.InvariantCulture), double.Parse(secondSplit[0].Trim(), CultureInfo.InvariantCulture) };
            var longitudes = new double[] { double.Parse(firstSplit[1].Trim(), CultureInfo.InvariantCulture), double.Parse(secondSplit[1].Trim(), CultureInfo.InvariantCulture) };


            // The corners may come in either order, because max and min sort them. For example,
            // "10,5" and "9,6" give (N,S,E,W) = (10, 9, 6, 5).
            var north = latitudes.Max();
            var south = latitudes.Min();
            var east = longitudes.Max();
            var west = longitudes.Min();

            return (north, south, east, west);
        }

        /// <summary>
        /// Validate the inputs (like bounding box) to confirm box is within limits of the service.
        /// </summary>
        /// <param name="boundingBox">(North, South, East, West)</param>
        /// <param name="zoomLevel">Zoom level in the range of (0,15)</param>
        /// <exception cref="ArgumentException"></exception>
        public static void ValidateInput((double, double, double, double) boundingBox, int zoomLevel = Configurations.maxZoomLevel)
        {

            // The accepted zoom range is 0 to 15 inclusive.
            if (zoomLevel < 0) throw new ArgumentException("Invalid zoom level; must be a positive integer");

            if (zoomLevel > Configurations.maxZoomLevel) throw new ArgumentException($"Currently, zoom levels beyond {Configurations.maxZoomLevel} are not supported. " +
                $"If this changes, please contact administrator to update this setting");

            // prevent polar regions, limit at 60N/60S
            if (boundingBox.Item1 > Configurations.maxLatitude || boundingBox.Item2 < -Configurations.maxLatitude) throw new ArgumentException($"Region selected must be sufficiently away from poles " + 
                $"(within {Configurations.maxLatitude}°S to {Configurations.maxLatitude}°N)");

            // prevent horizontal lines and points
            var dimensions = CommonUtility.GetDimensions(boundingBox);
            // Each side must be at least 0.1, in the km the message reports. Abs accepts either
            // sign for the values from GetDimensions.
            if (Math.Abs(dimensions.Item1) < Configurations.minWidthHeight || Math.Abs(dimensions.Item2) < Configurations.minWidthHeight)
            {
                throw new ArgumentException($"Region width/height must be at least {Configurations.minWidthHeight} km");
            }

            // max area check
            var area = dimensions.Item1 * dimensions.Item2;
            // For example, 5 x 4 = 20 passes, while 5 x 4.1 = 20.5 is rejected.
            if (area > Configurations.maxAreaInKMSquared) throw new ArgumentException($"Region selected exceeds maximum area of {Configurations.maxAreaInKMSquared} square km");
            // Sides of at least 0.1 alone do not ensure this. For example, 0.1 x 0.5 = 0.05 passes
            // the side check but fails here.
            if (area < Configurations.minAreaInKMSquared) throw new ArgumentException($"Region must be at least {Configurations.minAreaInKMSquared} square km");

            // max length/width
            if (dimensions.Item1 > Configurations.maxDimensionInKM || dimensions.Item2 > Configurations.maxDimensionInKM)
            {
                // This can reject regions that pass the area check. For example, 10.5 x 1.5 =
                // 15.75 is under 20 but has a side over 10.
                throw new ArgumentException($"Two or more sides of area selected exceeds maximum dimensions of {Configurations.maxDimensionInKM} km");
            }
        }


        /// <summary>
        /// Generates a terrain mesh based on the bounding box and zoom. Shortcut to overloaded method if user only has two latitude/longitude values as strings.
        /// </summary>
        /// <param name="firstCoordinate">first comma separated latitude and longitude</param>
        /// <param name="secondCoordinate">second comma separated latitude and longitude</param>
        /// <param name="zoomLevel">Zoom level in the range of (0,15)</param>
        /// <returns>The terrain mesh</returns>
        public static async Task<TerrainMesh> GenerateTerrain(string firstCoordinate, string secondCoordinate, int zoomLevel = Configurations.maxZoomLevel) =>
            await GenerateTerrain(ConvertToBoundingBox(firstCoordinate, secondCoordinate), zoomLevel);


        /// <summary>
        /// Generates a terrain mesh based on the bounding box and zoom.
        /// </summary>
        /// <param name="boundingBox">(North, South, East, West)</param>
        /// <param name="zoomLevel">Zoom level in the range of (0,15)</param>
        /// <returns>The terrain mesh</returns>
        public static async Task<TerrainMesh> GenerateTerrain((double, double, double, double) boundingBox, int zoomLevel = Configurations.maxZoomLevel)
        {


            // Validation runs before any download, so rejected input never sends a request.
            ValidateInput(boundingBox, zoomLevel);

            // Imagery is fetched before the elevation tiles, and the two downloads run one after
            // the other.
            var satelliteImageryData = await WebUtility.DownloadSatelliteImagery(boundingBox);

            var elevationTiles = await WebUtility.DownloadElevationTiles(boundingBox, zoomLevel);

            var elevationData = new ElevationData(elevationTiles, boundingBox, zoomLevel, Configurations.TileDimension, Configurations.PixelDecoder);

            return new TerrainMesh(elevationData, satelliteImageryData);
        }
    }


    public class TerrainMesh
    {
        internal TerrainMesh(ElevationData elevationData, MemoryStream satelliteImagery)
        {
            // Points, texture points and triangles all derive from the same elevation data, so
            // triangle indices point into these two lists.
            Points = elevationData.ComputePoints();
            TexturePoints = elevationData.ComputeTexturePoints();
            Triangles = elevationData.ComputeTriangles();
            SatelliteImagery = satelliteImagery;
        }

        /// <summary>
        /// Each element of this list is a triple of doubles which describe the x, y, and z coordinates of points in the terrain mesh
        /// </summary>
        public List<(double x, double y, double z)> Points { get; private set; }

        /// <summary>
        /// Each element of this list is a pair of doubles describing the u,v coordinates of a point in the terrain mesh
        /// </summary>
        public List<(double x, double y)> TexturePoints { get; private set; }

        /// <summary>
        /// Each element of this list is a TriangleMesh ojbect with ints referring to the vertex and texture point index
        /// </summary>
        public List<MeshTriangle> Triangles { get; private set; }

        /// <summary>
        /// Flag used by downstream services to confirm vertex or triangle array isn't empty.
        /// </summary>
        public bool IsValid { get => Triangles != null && Triangles.Any() && Points != null && Points.Any(); }


        /// <summary>
        /// Memory stream of a PNG file
        /// </summary>
        public MemoryStream SatelliteImagery { get; private set; }

        /// <summary>
        /// Writes mesh.obj, mesh.mtl and texture.png into an existing folder, replacing any files
        /// with those names.
        /// </summary>
        public void ExportToObj(string folderPath)
        {
            //Create mesh file
            StreamWriter outFile = new StreamWriter(Path.Combine(folderPath, "mesh.obj"));

            //Specify material file to be linked to mesh
            outFile.WriteLine("mtllib mesh.mtl");
            // The name rastMat must match the newmtl name written to mesh.mtl.
            outFile.WriteLine("usemtl rastMat");

            //Write vertex coordinates to file
            foreach ((var x, var y, var z) in Points)
            {
                outFile.WriteLine("v " + x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture) + " " + z.ToString(CultureInfo.InvariantCulture));
            }

            //Write UV coordinates to file
            foreach ((var x, var y) in TexturePoints)
            {
                outFile.WriteLine("vt " + x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture));
            }

            //Write normal to file (magnitude of 1 anywhere indicates no shading during rendering)
            outFile.WriteLine("vn 1 0 0");

            //Write triangle to file. Indexing starts at 1
            foreach (var tri in Triangles)
            {
                // OBJ indices are 1-based, so vertex 0 is written as "1". Every face uses normal
                // 1, the single vn line written above.
                outFile.WriteLine("f " + (tri.v1 + 1).ToString() + "/" + (tri.t1 + 1).ToString() + "/1 " +
                                          (tri.v2 + 1).ToString() + "/" + (tri.t2 + 1).ToString() + "/1 " +
                                          (tri.v3 + 1).ToString() + "/" + (tri.t3 + 1).ToString() + "/1");
            }

            //Close the mesh file
            outFile.Close();

            //Create the materials file
            StreamWriter materialFile = new StreamWriter(Path.Combine(folderPath, "mesh.mtl"));

            //Add material properties 
            materialFile.WriteLine("newmtl rastMat");
            // This file name must match the texture.png written below.
            materialFile.WriteLine("map_Kd texture.png");

            //Close the materials file
            materialFile.Close();

             //Create image file
             FileStream streamtoFile = new FileStream(Path.Combine(folderPath, "texture.png"), FileMode.Create);

            //Write image to file
            SatelliteImagery.WriteTo(streamtoFile);

            //Close the image file
            streamtoFile.Close();
        }
    }
}
