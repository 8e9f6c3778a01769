/*
 * Turns an item id bound in the view into that item's first stored image. It loads the image
 * through GetData and GlobalFunctions and keeps results in a cache shared by all converter
 * instances. Values that are not integers, and ids with no images, yield an empty string instead
 * of an image.
 */
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Pos_dk.Helper
{
    public class ImageSourceConverter : System.Windows.Data.IValueConverter
    {
        private GlobalFunctions gf;
        private readonly GetData _getData;
        private const int MaxCachedImages = 500;
        /// <summary>
        /// Static, so every instance shares it; it holds at most MaxCachedImages entries.
        /// </summary>
        private static readonly Dictionary<int, BitmapImage> _imageCache = new Dictionary<int, BitmapImage>();
        private static readonly Queue<int> _imageCacheOrder = new Queue<int>(); // FIFO order for eviction

        public ImageSourceConverter()
        {
            _getData = new GetData();
            gf = new GlobalFunctions();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id = 0;
            if (!int.TryParse(System.Convert.ToString(value), out id))
                return string.Empty;

            if (_imageCache.TryGetValue(id, out var cachedImage))
                return cachedImage;

            // Blocks the calling thread until the asynchronous query finishes.
            var images = _getData.ItemImageByItemIdAsync(id).Result;
            if (images?.Count > 0)
            {
                var image = gf.GetImageFromDBImage(images.FirstOrDefault().Image);

                // Add to cache with bounded size
                if (!_imageCache.ContainsKey(id))
                {
                    _imageCacheOrder.Enqueue(id);
                    if (_imageCacheOrder.Count > MaxCachedImages)
                    {
                        var oldestId = _imageCacheOrder.Dequeue();
                        _imageCache.Remove(oldestId);
                    }
                }
                _imageCache[id] = image;
                return image;
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

}
