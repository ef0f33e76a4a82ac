/*
 * Tests TerrainGenerator's input handling: turning two "lat,lon" corners into a (north, south,
 * east, west) tuple, and the limits ValidateInput puts on zoom level, latitude, side length, area
 * and dimensions.
 */
using System;
using Xunit;

namespace Dallatix.TerrainGeneration.Tests
{
    public class TerrainGeneratorTests
    {
        [Theory]
        [InlineData("10,5", "9,6")]
        [InlineData("9, 6", "10, 5")]
        [InlineData("10,6", "9,5")]
        public void ConvertToBoundingBox_SortsCornersIntoNorthSouthEastWest(string first, string second)
        {
            // The corners may come in either order and with a space after the comma. Each case
            // gives north 10, south 9, east 6, west 5.
            Assert.Equal((10d, 9d, 6d, 5d), TerrainGenerator.ConvertToBoundingBox(first, second));
        }

        [Fact]
        public void ConvertToBoundingBox_CoordinateWithoutCommaThrows()
        {
            // A corner with no comma surfaces as IndexOutOfRangeException, not ArgumentException.
            Assert.Throws<IndexOutOfRangeException>(() => TerrainGenerator.ConvertToBoundingBox("10", "9,6"));
        }

        [Fact]
        public void ValidateInput_AcceptsRegionWithinLimits()
        {
            // About 1.1 km square on the equator.
            TerrainGenerator.ValidateInput((0.01, 0, 0.01, 0), 15);
        }

        // Near the equator 0.009 degrees is about 1 km.
        [Theory]
        [InlineData(0.01, 0, 0.01, 0, -1, "Invalid zoom level")]
        [InlineData(0.01, 0, 0.01, 0, 16, "zoom levels beyond 15")]
        [InlineData(60.01, 60, 0.01, 0, 15, "away from poles")]
        [InlineData(0.0005, 0, 0.01, 0, 15, "width/height must be at least")]
        [InlineData(0.045, 0, 0.045, 0, 15, "exceeds maximum area")]
        [InlineData(0.001, 0, 0.0045, 0, 15, "Region must be at least")]
        [InlineData(0.1, 0, 0.01, 0, 15, "exceeds maximum dimensions")]
        public void ValidateInput_RejectsRegionOutsideLimits(double north, double south, double east, double west, int zoomLevel, string message)
        {
            // Each row breaks exactly one limit, and the message is matched only by a substring.
            // For example, 0.1 by 0.01 degrees is about 11 km by 1.1 km.
            var error = Assert.Throws<ArgumentException>(() => TerrainGenerator.ValidateInput((north, south, east, west), zoomLevel));
            Assert.Contains(message, error.Message);
        }
    }
}
