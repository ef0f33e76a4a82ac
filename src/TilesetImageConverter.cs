/*
 * Turns a tileset Description string bound from the UI into its preview image, or null when no
 * image path is known.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Dallatix.TerrainGeneration
{
    public class TilesetImageConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!Uri.TryCreate(CustomTileSource.GetImagePath(value as string), UriKind.Absolute, out Uri imageUrl))
                return null;

            // OnLoad decodes the whole image immediately, so nothing stays open after returning.
            BitmapDecoder bitmapDecoder = BitmapDecoder.Create(
                imageUrl,
                BitmapCreateOptions.None,
                BitmapCacheOption.OnLoad);

            IEnumerable<BitmapFrame> frames = bitmapDecoder.Frames;

            // Picks the narrowest frame when the file holds several.
            return frames.OrderBy(f => f.Width).First();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion works in one direction only.
            throw new NotSupportedException();
        }
    }
}
