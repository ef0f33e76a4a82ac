/*
 * Tests three things: the tile arithmetic and pixel decoding in CommonUtility, how ElevationData
 * crops a 2 x 2 block of tiles to a bounding box, and the shared order of vertices, texture points
 * and triangles in a small height grid. The tile test builds its PNGs in memory and uses
 * TerrainApi's tile formulas to place the box edges at exact pixel offsets.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Dallatix.TerrainGeneration.Tests
{
    public class ElevationDataTests
    {
        [Fact]
        public void CommonUtility_TileMathsAndPixelDecoding()
        {
            // At zoom 1, latitude 0 lies on the border between the two tile rows, so its
            // fractional row is 1. Latitude 85.0511287798 is the top edge of Web Mercator, so its
            // row is 0.
            Assert.Equal(1.0, CommonUtility.GetYTile(0, 1), 9);
            Assert.Equal(0.0, CommonUtility.GetYTile(85.0511287798, 1), 6);
            Assert.Equal(1.0, CommonUtility.GetXTile(0, 1), 9);
            // (90 + 180) / 360 * 4 = 3, because zoom 2 has four tile columns.
            Assert.Equal(3.0, CommonUtility.GetXTile(90, 2), 9);
            // 1 * 65536 + 134 * 256 + 160 = 100000 tenths of a metre. Subtracting the 10000 m
            // offset gives exactly 0 m.
            Assert.Equal(0.0, CommonUtility.GetElevationFromMapBoxPixel(Color.FromArgb(1, 134, 160)), 9);
        }

        // The pixel at column x and row y of the whole 512 x 512 grid encodes x + 1000 y tenths of a metre.
        private static double Encoded(int x, int y) => -10000 + (x + 1000 * y) * 0.1;

        [Fact]
        public void ElevationData_KeepsTheWindowInsideTheBox()
        {
            // The tiles are (x0 + tx, y0 + ty), and the array is indexed [tx, ty].
            const int zoom = 10, x0 = 500, y0 = 400;
            var tiles = new MemoryStream[2, 2];
            for (int tx = 0; tx < 2; tx++)
            {
                for (int ty = 0; ty < 2; ty++)
                {
                    var bitmap = new Bitmap(256, 256);
                    for (int i = 0; i < 256; i++)
                    {
                        for (int j = 0; j < 256; j++)
                        {
                            // The largest value is 511 + 511000, which is below 2^24. So value >>
                            // 16 fits the red channel without a mask.
                            int value = 256 * tx + i + 1000 * (256 * ty + j);
                            bitmap.SetPixel(i, j, Color.FromArgb(value >> 16, value >> 8 & 255, value & 255));
                        }
                    }
                    tiles[tx, ty] = new MemoryStream();
                    bitmap.Save(tiles[tx, ty], ImageFormat.Png);
                }
            }

            // Margins: 32 pixels at the top, 96 at the bottom, 128 on the right and 64 on the left.
            var box = (TerrainApi.TileLatitude(zoom, y0 + 0.125), TerrainApi.TileLatitude(zoom, y0 + 1.625), TerrainApi.TileLongitude(zoom, x0 + 1.5), TerrainApi.TileLongitude(zoom, x0 + 0.25));
            // The box tuple is ordered north, south, east, west. The window inside the 512 x 512
            // grid therefore runs over columns 64 to 383 and rows 32 to 415.
            var points = new ElevationData(tiles, box, zoom, 256, Configurations.PixelDecoder).ComputePoints();

            // The first row holds 384 - 64 = 320 points, and there are 416 - 32 = 384 rows.
            Assert.Equal(320, points.Count(p => p.Item2 == points[0].Item2));
            Assert.Equal(320 * 384, points.Count);
            // The first point is the south-western pixel (column 64, row 415). The last is the
            // north-eastern one (column 383, row 32). So rows run west to east and go from south
            // to north.
            Assert.Equal(Encoded(64, 415), points[0].Item3, 6);
            Assert.Equal(Encoded(383, 32), points[points.Count - 1].Item3, 6);
        }

        [Fact]
        public void Mesh_SharesSouthToNorthOrderAndWindsCounterClockwise()
        {
            // Indexed [x, y] with y = 0 the northern row.
            var data = new ElevationData(1, new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } }, 3, 2);
            // The heights are indexed [x, y], giving 3 columns and 2 rows.
            var points = data.ComputePoints();
            var texturePoints = data.ComputeTexturePoints();
            var triangles = data.ComputeTriangles();

            // The southern row (2, 4, 6) comes first, then the northern row (1, 3, 5).
            Assert.Equal(new[] { 2d, 4, 6, 1, 3, 5 }, points.Select(p => p.Item3));
            // x is centred on the grid, and y is -0.5 for the southern row and 0.5 for the
            // northern row.
            Assert.Equal(new[] { -1d, 0, 1, -1, 0, 1 }, points.Select(p => p.Item1));
            Assert.Equal(new[] { -0.5, -0.5, -0.5, 0.5, 0.5, 0.5 }, points.Select(p => p.Item2));
            // u runs from 0 to 1 across the columns, and v is 0 on the southern row and 1 on the
            // northern row.
            Assert.Equal(new[] { 0, 0.5, 1, 0, 0.5, 1 }, texturePoints.Select(t => t.Item1));
            Assert.Equal(new[] { 0d, 0, 0, 1, 1, 1 }, texturePoints.Select(t => t.Item2));

            // 2 * (3 - 1) * (2 - 1) = 4, two triangles for each grid cell.
            Assert.Equal(4, triangles.Count);
            foreach (var t in triangles)
            {
                // Points and texture points share one order, so each triangle's texture indices
                // equal its vertex indices.
                Assert.Equal((t.v1, t.v2, t.v3), (t.t1, t.t2, t.t3));
                var (a, b, c) = (points[t.v1], points[t.v2], points[t.v3]);
                // The z component of (b - a) x (c - a) is positive only when a, b, c turn
                // counterclockwise in the x-y plane.
                Assert.True((b.Item1 - a.Item1) * (c.Item2 - a.Item2) - (b.Item2 - a.Item2) * (c.Item1 - a.Item1) > 0);
            }
        }
    }
}
