using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace CydaTra
{
    public static class EventArgsExtensions
    {
        /// <summary>
        /// The paths of the files and folders dropped. With allowedExtensions, only files with
        /// one of them (compared without case, with or without the dot) are kept.
        /// </summary>
        public static List<string> GetFilePaths(this DragEventArgs e, string[] allowedExtensions = null)
        {
            var paths = e.Data?.GetData(DataFormats.FileDrop) as string[] ?? new string[0];
            if (allowedExtensions == null || allowedExtensions.Length == 0)
                return paths.ToList();
            var allowed = allowedExtensions.Select(x => x.TrimStart('.').ToLowerInvariant()).ToList();
            return paths.Where(p => allowed.Contains(Path.GetExtension(p).TrimStart('.').ToLowerInvariant())).ToList();
        }
    }
}
