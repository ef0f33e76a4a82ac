using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Dallatix.TerrainGeneration
{
    /// <summary>
    /// Grid of decoded heights indexed [x, y]. x grows eastward and y grows southward, as in the
    /// tile images, so y = 0 is the north edge.
    /// </summary>
    internal class ElevationData
    {
        private double elevationResolution;
        private double[,] elevationMatrix;
        private int xLength;
        private int yLength;

        /// <summary>
        /// Margins are the pixels outside the box in the outer tiles. Example at 256: a left edge
        /// at tile x 1234.25 trims 64 pixels, and a right edge at 1236.75 trims (1 - 0.75) * 256 =
        /// 64. A bottom or right edge lying exactly on a tile boundary gives a full 256.
        /// </summary>
        private static (int, int, int, int) GetPixelMargins((double top, double bottom, double right, double left) boundingBox, int zoomLevel, int tileDimension)
        {
            double topPixelMargin = CommonUtility.GetYTile(boundingBox.top, zoomLevel) % 1; // Can be [0, 1), because remainders start from zero
            double leftPixelMargin = CommonUtility.GetXTile(boundingBox.left, zoomLevel) % 1; // Same as above

            // The tile number decreases as latitude increases, and vice-versa. So we compute the bottom-most and right-most boundaries by subtracting from tile dimensions.
            double bottomPixelMargin = 1 - CommonUtility.GetYTile(boundingBox.bottom, zoomLevel) % 1; // Can be (0, 1]
            double rightPixelMargin = 1 - CommonUtility.GetXTile(boundingBox.right, zoomLevel) % 1; // Can be (0, 1]

            // Scale to tile dimensions, and round the margins to the nearest integer to avoid double precision errors
            int topPixelMarginRound = (int)Math.Round(topPixelMargin * tileDimension);
            int leftPixelMarginRound = (int)Math.Round(leftPixelMargin * tileDimension);
            int bottomPixelMarginRound = (int)Math.Round(bottomPixelMargin * tileDimension);
            int rightPixelMarginRound = (int)Math.Round(rightPixelMargin * tileDimension);

            // Trim the pixels we do not need
            return (topPixelMarginRound, bottomPixelMarginRound, rightPixelMarginRound, leftPixelMarginRound);
        }

        /// <summary>
        /// Returns a pixel window inside one tile: top and left are inclusive starts, bottom and
        /// right are exclusive ends. Only edge tiles are trimmed, and a lone tile in a row or
        /// column gets both trims.
        /// </summary>
        private static (int trimAmountTop, int trimAmountBottom, int trimAmountRight, int trimAmountLeft) GetPixelsToCopy((int xvalue, int yvalue) tileNum, (int xmax, int ymax) numTiles, (int topPixelMarginRound, int bottomPixelMarginRound, int rightPixelMarginRound, int leftPixelMarginRound) pixelMargins, int tileDimension)
        {
            int trimAmountTop = 0;
            int trimAmountLeft = 0;
            int trimAmountBottom = tileDimension;
            int trimAmountRight = tileDimension;

            // Adjust the index to copy from based on how many pixels from the left of the new image this tile is
            if (tileNum.xvalue == 0)
            {
                trimAmountLeft += pixelMargins.leftPixelMarginRound;
            }

            // Adjust the index to copy until based on how many pixels from the right of the new image this tile is
            if (tileNum.xvalue == numTiles.xmax - 1)
            {
                trimAmountRight -= pixelMargins.rightPixelMarginRound;
            }

            // Adjust the index to copy from based on how many pixels from the top of the new image this tile is
            if (tileNum.yvalue == 0)
            {
                trimAmountTop += pixelMargins.topPixelMarginRound;
            }

            // Adjust the index to copy until based on how many pixels from the bottom of the new image this tile is
            if (tileNum.yvalue == numTiles.ymax - 1)
            {
                trimAmountBottom -= pixelMargins.bottomPixelMarginRound;
            }

            return (trimAmountTop, trimAmountBottom, trimAmountRight, trimAmountLeft);
        }

        /// <summary>
        /// Tiles are indexed [x, y] with [0, 0] at top-left, and each stream must decode to a
        /// tileDimension-square image. Example: 3 tiles across with left and right margins of 64
        /// gives xLength 768 - 128 = 640.
        /// </summary>
        internal ElevationData(MemoryStream[,] rawTileElevationData, (double top, double bottom, double right, double left) boundingBox, int zoomLevel, int tileDimension, Func<Color, double> getElevationFromPixel)
        {
            // Compute the number of tiles for each dimension
            (int xmax, int ymax) numTiles = (rawTileElevationData.GetLength(0), rawTileElevationData.GetLength(1));

            // Compute the window of x and y pixels we need to capture
            (int topPixelMargin, int bottomPixelMargin, int rightPixelMargin, int leftPixelMargin) = GetPixelMargins(boundingBox, zoomLevel, tileDimension);

            // Use that to compute the dimension of the resulting array
            xLength = tileDimension * numTiles.xmax - (leftPixelMargin + rightPixelMargin);
            yLength = tileDimension * numTiles.ymax - (topPixelMargin + bottomPixelMargin);

            // Initialize the matrix
            elevationMatrix = new double[xLength, yLength];

            // Compute the resolution in km. Since latitude and longitude lines converge near the poles, elevation cell dimensions vary between width and height. Thus, we average the cell width and height.
            (double width, double height) = CommonUtility.GetDimensions(boundingBox);
            // Example: 1.6 km over 640 columns and 1.6 km over 640 rows gives 2.5 m per cell.
            elevationResolution = 1000 * CommonUtility.Average(width / xLength, height / yLength); // To go from kilometers to meters, we multiply by 1000

            for (int xvalue = 0; xvalue < numTiles.xmax; xvalue++)
            {
                for (int yvalue = 0; yvalue < numTiles.ymax; yvalue++)
                {
                    // A downloaded tile stream is left at its end, so it is rewound before decoding.
                    rawTileElevationData[xvalue, yvalue].Position = 0;
                    Bitmap tileBitmap = new Bitmap(rawTileElevationData[xvalue, yvalue]);

                    // Compute the portion of the tile we need to copy from, in this order: top, bottom, right, left
                    (int trimAmountTop, int trimAmountBottom, int trimAmountRight, int trimAmountLeft) = GetPixelsToCopy((xvalue, yvalue), numTiles, (topPixelMargin, bottomPixelMargin, rightPixelMargin, leftPixelMargin), tileDimension);

                    // Determine where to start writing in the new image
                    int xStartInImage = tileDimension * xvalue - leftPixelMargin;
                    // Offsets are negative for the first tile. Adding i, which starts at the left
                    // margin, lands its first kept pixel at column 0.
                    int yStartInImage = tileDimension * yvalue - topPixelMargin;

                    // Now start copying the data from the tile bitmap
                    for (int i = trimAmountLeft; i < trimAmountRight; i++)
                    {
                        for (int j = trimAmountTop; j < trimAmountBottom; j++)
                        {
                            Color pixelValue = tileBitmap.GetPixel(i, j);
                            elevationMatrix[xStartInImage + i, yStartInImage + j] = getElevationFromPixel(pixelValue);
                        }
                    }

                    // Releases the tile's GDI+ handle once its pixels are copied.
                    tileBitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// xLength and yLength must equal the matrix dimensions, since the mesh methods index the
        /// matrix up to them.
        /// </summary>
        internal ElevationData(double elevationResolution, double[,] elevationMatrix, int xLength, int yLength)
        {
            this.elevationResolution = elevationResolution;
            this.elevationMatrix = elevationMatrix;
            this.xLength = xLength;
            this.yLength = yLength;
        }

        /// <summary>
        /// Row-major index into the ComputePoints output, where row 0 is the southern row. Example:
        /// vertex (2, 1) with xLength 640 is 642.
        /// </summary>
        private int GetVertexNum(int x, int y) => (xLength * y) + x;

        /// <summary>
        /// Centres the grid on the origin. Odd length: xLength 5 at resolution 2 starts at -4 (-4,
        /// -2, 0, 2, 4). Even length: xLength 4 starts at 1 - 4 = -3 (-3, -1, 1, 3). Y starts
        /// positive because matrix row 0 is north.
        /// </summary>
        private (double, double) ComputeStartingXYValue()
        {
            double startingX;
            if (xLength % 2 == 1)
            {
                startingX = (-elevationResolution) * (xLength / 2);
            }
            else
            {
                startingX = (elevationResolution / 2) - ((elevationResolution) * (xLength / 2));
            }

            double startingY;
            if (yLength % 2 == 1)
            {
                startingY = elevationResolution * (yLength / 2);
            }
            else
            {
                startingY = -(elevationResolution / 2) + (elevationResolution * (yLength / 2));
            }

            return (startingX, startingY);
        }

        internal List<(double, double, double)> ComputePoints()
        {
            var startingXY = ComputeStartingXYValue();

            List<(double, double, double)> meshPoints = new List<(double, double, double)>();

            // Walks rows from south to north so list order matches GetVertexNum, with y increasing
            // along the list.
            for (int j = yLength - 1; j >= 0; j--)
            {
                for (int i = 0; i < xLength; i++)
                {
                    meshPoints.Add((startingXY.Item1 + (elevationResolution * i), startingXY.Item2 - (elevationResolution * j), elevationMatrix[i, j]));
                }
            }

            return meshPoints;
        }

        /// <summary>
        /// A length of 1 divides 0 by 0 and yields NaN. Entries follow the same row-by-row order as
        /// ComputePoints, so index k is the same vertex in both lists.
        /// </summary>
        internal List<(double, double)> ComputeTexturePoints()
        {
            // For each i from 0 to xLength, we have 0 + (i / (xLength - 1)). For example, if xLength is 4, then we have 0, 1/3, 2/3, 1.
            double[] xTextureValues = new double[xLength];
            for (int i = 0; i < xLength; i++)
            {
                xTextureValues[i] = Convert.ToDouble(i) / (xLength - 1);
            }

            double[] yTextureValues = new double[yLength];
            for (int i = 0; i < yLength; i++)
            {
                yTextureValues[i] = Convert.ToDouble(i) / (yLength - 1);
            }

            List<(double, double)> texturePoints = new List<(double, double)>();
            for (int yvalue = 0; yvalue < yLength; yvalue++)
            {
                for (int xvalue = 0; xvalue < xLength; xvalue++)
                {
                    texturePoints.Add((xTextureValues[xvalue], yTextureValues[yvalue]));
                }
            }

            return texturePoints;
        }

        /// <summary>
        /// Two triangles per cell, giving (xLength - 1) * (yLength - 1) * 2 in total. Both index
        /// triples in each triangle are equal, which relies on points and texture points sharing
        /// one order.
        /// </summary>
        internal List<MeshTriangle> ComputeTriangles()
        {
            List<MeshTriangle> computedTriangles = new List<MeshTriangle>();

            // Start at the bottom left of the matrix. Node a of piece 1 is the bottom-left.
            for (int j = 0; j < yLength - 1; j++)
            {
                for (int i = 0; i < xLength - 1; i++)
                {
                    // Get the values of each node of the piece
                    int piece1NodeA = GetVertexNum(i, j);
                    int piece1NodeB = GetVertexNum(i + 1, j);
                    int piece1NodeC = GetVertexNum(i, j + 1);
                    // Top-right corner of the cell; row j + 1 lies north of row j.
                    int piece2NodeA = GetVertexNum(i + 1, j + 1);

                    // Make the triangles
                    computedTriangles.Add(new MeshTriangle(piece1NodeA, piece1NodeB, piece1NodeC,
                                                    piece1NodeA, piece1NodeB, piece1NodeC));

                    // Both triangles wind counter-clockwise seen from +z: bottom-left,
                    // bottom-right, top-left, then bottom-right, top-right, top-left. Keep that
                    // winding if the corners change.
                    computedTriangles.Add(new MeshTriangle(piece1NodeB, piece2NodeA, piece1NodeC,
                                                    piece1NodeB, piece2NodeA, piece1NodeC));
                }
            }

            return computedTriangles;
        }
    }
}
