using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Dallatix.TerrainGeneration.Tests
{
    // Runs against the terrain API stand-in that run.sh starts and names in TERRAIN_API_ENDPOINT.
    public class GenerateTerrainTests
    {
        [Fact]
        public async Task GenerateTerrain_BuildsMeshFromApiHeights()
        {
            var mesh = await TerrainGenerator.GenerateTerrain("0.010,10.000", "0.014,10.004");

            Assert.True(mesh.IsValid);
            int columns = mesh.Points.Count(p => p.y == mesh.Points[0].y);
            int rows = mesh.Points.Count / columns;
            Assert.Equal(columns * rows, mesh.Points.Count);
            Assert.Equal(mesh.Points.Count, mesh.TexturePoints.Count);
            Assert.Equal(2 * (columns - 1) * (rows - 1), mesh.Triangles.Count);
            Assert.Equal(TerrainApi.Height(0.010, 10.000), mesh.Points[0].z, 1.5);
            Assert.Equal(TerrainApi.Height(0.014, 10.004), mesh.Points[mesh.Points.Count - 1].z, 1.5);
        }

        [Fact]
        public async Task GenerateTerrain_DeepOceanRegionThrows()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => TerrainGenerator.GenerateTerrain("0.010,-90.000", "0.014,-89.996"));
        }
    }
}
