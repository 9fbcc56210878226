using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ViewKit
{
    /// <summary>
    /// The program's resource folder ("Images" next to the executable).
    /// </summary>
    public class Bundle
    {
        public static Bundle Main { get; } = new Bundle(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"));

        private readonly string ResourcePath;

        /// <summary>
        /// Two-letter language code; a resource in the sub-folder of that name wins over the
        /// common one.
        /// </summary>
        public string PreferredLanguage { get; set; }

        private Bundle(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        /// <summary>
        /// Full path of name.extension, or null when the bundle has no such file.
        /// </summary>
        public string PathForResource(string name, string extension)
        {
            string file = string.IsNullOrEmpty(extension) ? name : name + "." + extension;
            if (!string.IsNullOrEmpty(PreferredLanguage))
            {
                string localized = Path.Combine(ResourcePath, PreferredLanguage, file);
                if (File.Exists(localized))
                {
                    return localized;
                }
            }
            string path = Path.Combine(ResourcePath, file);
            return File.Exists(path) ? path : null;
        }
    }

    /// <summary>
    /// Images looked up by name in the main bundle, as .png or .ico files.
    /// </summary>
    public static class Image
    {
        private static readonly string[] Extensions = { "png", "ico" };
        private static readonly Dictionary<string, ImageSource> Cache = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Path of the image file for the name, or null when there is none.
        /// </summary>
        public static string PathForImageNamed(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (Path.IsPathRooted(name))
            {
                return File.Exists(name) ? name : null;
            }
            return Extensions.Select(o => Bundle.Main.PathForResource(name, o)).FirstOrDefault(o => o != null);
        }

        public static ImageSource ImageNamed(string name)
        {
            return ImageNamed(name, 0);
        }

        /// <summary>
        /// The image decoded for a width of size pixels; 0 keeps its own size. Of an icon file the
        /// frame nearest to size (or the largest for 0) is taken. Null when the name has no file.
        /// </summary>
        public static ImageSource ImageNamed(string name, int size)
        {
            string key = name + "@" + size;
            lock (Cache)
            {
                if (Cache.TryGetValue(key, out var cached))
                {
                    return cached;
                }
            }
            string path = PathForImageNamed(name);
            if (path == null)
            {
                return null;
            }

            BitmapSource image;
            var uri = new Uri(path);
            if (string.Equals(Path.GetExtension(path), ".ico", StringComparison.OrdinalIgnoreCase))
            {
                var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                image = size > 0
                    ? decoder.Frames.OrderBy(o => Math.Abs(o.PixelWidth - size)).First()
                    : decoder.Frames.OrderByDescending(o => o.PixelWidth).First();
            }
            else
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = uri;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                if (size > 0)
                {
                    bitmap.DecodePixelWidth = size;
                }
                bitmap.EndInit();
                image = bitmap;
            }
            image.Freeze();
            lock (Cache)
            {
                Cache[key] = image;
            }
            return image;
        }
    }

    /// <summary>
    /// An image element showing the bundle image of ImageName.
    /// </summary>
    public class NamedImage : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty ImageNameProperty = DependencyProperty.Register(nameof(ImageName), typeof(string), typeof(NamedImage),
            new PropertyMetadata(null, (o, e) => ((NamedImage)o).Source = Image.ImageNamed(e.NewValue as string)));

        public string ImageName
        {
            get { return (string)GetValue(ImageNameProperty); }
            set { SetValue(ImageNameProperty, value); }
        }
    }

    /// <summary>
    /// A named symbol of the interface; its image is loaded on first use.
    /// </summary>
    public class UISymbol
    {
        public Lazy<ImageSource> Image { get; }

        public UISymbol(string name)
        {
            Image = new Lazy<ImageSource>(() => ViewKit.Image.ImageNamed(name));
        }
    }
}
