using System;
using System.Globalization;
using System.IO;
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
            // The points form a full rectangular grid, with columns counted from the first row,
            // and there are two triangles for each cell.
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

        [Fact]
        public async Task ExportToObj_WritesMeshMaterialAndTexture()
        {
            var mesh = await TerrainGenerator.GenerateTerrain("0.010,10.000", "0.014,10.004");
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);

            mesh.ExportToObj(folder);

            var obj = File.ReadAllLines(Path.Combine(folder, "mesh.obj"));
            Assert.Equal(new[] { "mtllib mesh.mtl", "usemtl rastMat" }, obj.Take(2));
            Assert.Equal(mesh.Points.Count, obj.Count(l => l.StartsWith("v ")));
            Assert.Equal(mesh.TexturePoints.Count, obj.Count(l => l.StartsWith("vt ")));
            // Every face shares one normal.
            Assert.Equal(new[] { "vn 1 0 0" }, obj.Where(l => l.StartsWith("vn ")));
            var faces = obj.Where(l => l.StartsWith("f ")).ToList();
            var t = mesh.Triangles[0];
            Assert.Equal(mesh.Triangles.Count, faces.Count);
            // OBJ indices start at 1, hence each + 1. The normal index is always 1.
            Assert.Equal($"f {t.v1 + 1}/{t.t1 + 1}/1 {t.v2 + 1}/{t.t2 + 1}/1 {t.v3 + 1}/{t.t3 + 1}/1", faces[0]);
            Assert.Equal(new[] { "newmtl rastMat", "map_Kd texture.png" }, File.ReadAllLines(Path.Combine(folder, "mesh.mtl")));
            // texture.png holds the SatelliteImagery bytes unchanged.
            Assert.Equal(mesh.SatelliteImagery.ToArray(), File.ReadAllBytes(Path.Combine(folder, "texture.png")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task GenerateAndExport_UseDecimalPointsUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // de-DE writes decimals with a comma, so any culture-dependent parsing of
            // "0.010,10.000" or formatting of the output would show up here.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var mesh = await TerrainGenerator.GenerateTerrain("0.010,10.000", "0.014,10.004");
                Assert.Equal(TerrainApi.Height(0.010, 10.000), mesh.Points[0].z, 1.5);

                mesh.ExportToObj(folder);

                var obj = File.ReadAllLines(Path.Combine(folder, "mesh.obj"));
                var (x, y, z) = mesh.Points[0];
                var (u, v) = mesh.TexturePoints[1];
                Assert.Equal(FormattableString.Invariant($"v {x} {y} {z}"), obj[2]);
                // Index 2 is the first vertex after the two header lines. The vt lines follow the
                // N vertex lines directly, so the second texture point sits at index 3 + N.
                Assert.Equal(FormattableString.Invariant($"vt {u} {v}"), obj[3 + mesh.Points.Count]);
            }
            finally
            {
                // The culture is restored and the folder deleted even when an assertion fails.
                CultureInfo.CurrentCulture = culture;
                Directory.Delete(folder, true);
            }
        }
    }
}
