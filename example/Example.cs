using System;
using System.IO;

namespace Dallatix.TerrainGeneration
{
    /// <summary>
    /// Example.exe FIRST SECOND FOLDER: generates the terrain mesh of the region between two
    /// "lat,lon" corners and exports it to FOLDER as mesh.obj, mesh.mtl and texture.png.
    /// </summary>
    public static class Example
    {
        public static int Main(string[] args)
        {
            TerrainMesh mesh;
            try
            {
                mesh = TerrainGenerator.GenerateTerrain(args[0], args[1]).GetAwaiter().GetResult();
            }
            catch (ArgumentException error)
            {
                // A region the library refuses: too large, too near a pole, in deep ocean.
                Console.WriteLine(error.Message);
                return 1;
            }

            Directory.CreateDirectory(args[2]);
            mesh.ExportToObj(args[2]);
            Console.WriteLine($"{mesh.Points.Count} points and {mesh.Triangles.Count} triangles exported to {args[2]}");
            return 0;
        }
    }
}
