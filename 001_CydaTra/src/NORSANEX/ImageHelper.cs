using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace NORSANEX
{
    public static class ImageHelper
    {
        /// <summary>
        /// Writes a PNG copy of the image, scaled to fit maxSize x maxSize (never enlarged).
        /// </summary>
        public static bool GenerateThumbnail(string sourcePath, string destinationPath, int maxSize)
        {
            try
            {
                using (var source = Image.FromFile(sourcePath))
                {
                    var scale = Math.Min(1.0, Math.Min((double)maxSize / source.Width, (double)maxSize / source.Height));
                    var width = Math.Max(1, (int)Math.Round(source.Width * scale));
                    var height = Math.Max(1, (int)Math.Round(source.Height * scale));
                    using (var thumbnail = new Bitmap(width, height))
                    {
                        using (var graphics = Graphics.FromImage(thumbnail))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(source, 0, 0, width, height);
                        }
                        thumbnail.Save(destinationPath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
