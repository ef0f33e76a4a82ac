// Stand-in for the Dallatix terrain API, which cannot be reached from here: an HttpListener on
// 127.0.0.1 at the port given as its argument. It computes every answer from Height below, with no
// canned files:
//   <base>/elevation_tile?zoom=Z&x=X&y=Y   a 256 x 256 terrain-RGB PNG of slippy-map tile (X, Y),
//                                          404 where the tile's centre lies below DeepOcean
//   <base>/satellite_imagery?north=N&south=S&east=E&west=W   a PNG of that box coloured by height
// Missing or unparsable parameters answer 400.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;

namespace Dallatix.TerrainGeneration
{
    public static class TerrainApi
    {
        /// <summary>
        /// Height in metres: a swell of 1500 m along the longitude, land east of Greenwich and deep
        /// ocean around 90 degrees west, under hills of 30 m whose crests lie about 2 km apart.
        /// </summary>
        public static double Height(double latitude, double longitude) =>
            1500 * Math.Sin(longitude * Math.PI / 180) + 30 * Math.Sin(latitude * Math.PI / 0.01) * Math.Cos(longitude * Math.PI / 0.01);

        // The real service has no elevation for tiles whose centre lies deeper than this.
        private const double DeepOcean = -1000;
        private const int TileSize = 256;

        public static double TileLongitude(int zoom, double x) => x / (1 << zoom) * 360 - 180;

        public static double TileLatitude(int zoom, double y) => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / (1 << zoom)))) * 180 / Math.PI;

        // Terrain-RGB: height = -10000 + (R * 65536 + G * 256 + B) * 0.1
        private static Color EncodeHeight(double height)
        {
            int value = (int)Math.Round((height + 10000) * 10);
            return Color.FromArgb(value >> 16 & 255, value >> 8 & 255, value & 255);
        }

        private static Color Colour(double height)
        {
            int level = (int)Math.Min(255, Math.Abs(height) / 8);
            return height < 0 ? Color.FromArgb(0, 0, 255 - level) : Color.FromArgb(level, 128 + level / 2, 64);
        }

        private static Bitmap Draw(Func<double, double, Color> pixel)
        {
            var bitmap = new Bitmap(TileSize, TileSize);
            for (int x = 0; x < TileSize; x++)
            {
                for (int y = 0; y < TileSize; y++)
                {
                    bitmap.SetPixel(x, y, pixel((x + 0.5) / TileSize, (y + 0.5) / TileSize));
                }
            }
            return bitmap;
        }

        private static void Serve(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var response = context.Response;
            string path = context.Request.Url.AbsolutePath;
            Bitmap image = null;
            response.StatusCode = 400;

            if (path.EndsWith("/elevation_tile"))
            {
                if (int.TryParse(query["zoom"], out int zoom) && int.TryParse(query["x"], out int x) && int.TryParse(query["y"], out int y))
                {
                    if (Height(TileLatitude(zoom, y + 0.5), TileLongitude(zoom, x + 0.5)) < DeepOcean)
                    {
                        response.StatusCode = 404;
                    }
                    else
                    {
                        image = Draw((u, v) => EncodeHeight(Height(TileLatitude(zoom, y + v), TileLongitude(zoom, x + u))));
                    }
                }
            }
            else if (path.EndsWith("/satellite_imagery"))
            {
                var number = NumberStyles.Float;
                var culture = CultureInfo.InvariantCulture;
                if (double.TryParse(query["north"], number, culture, out double north) && double.TryParse(query["south"], number, culture, out double south)
                    && double.TryParse(query["east"], number, culture, out double east) && double.TryParse(query["west"], number, culture, out double west))
                {
                    image = Draw((u, v) => Colour(Height(north - v * (north - south), west + u * (east - west))));
                }
            }
            else
            {
                response.StatusCode = 404;
            }

            if (image != null)
            {
                var png = new MemoryStream();
                image.Save(png, ImageFormat.Png);
                response.StatusCode = 200;
                response.ContentType = "image/png";
                png.WriteTo(response.OutputStream);
            }
            response.Close();
        }

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"Terrain API stand-in listening on http://127.0.0.1:{args[0]}/");
            while (true)
            {
                Serve(listener.GetContext());
            }
        }
    }
}
