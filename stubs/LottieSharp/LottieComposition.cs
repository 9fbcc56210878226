// Stand-in for the Lottie renderer: reads only the size and timing of an animation file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace Lottie
{
    /// <summary>
    /// The header of a Lottie animation file: its size ("w", "h"), its frame range ("ip", "op")
    /// and its frame rate ("fr").
    /// </summary>
    public class LottieComposition
    {
        public double Width { get; private set; }
        public double Height { get; private set; }
        public TimeSpan Duration { get; private set; }

        public static LottieComposition FromFile(string path)
        {
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(File.ReadAllText(path)) as Dictionary<string, object>;
            if (json == null)
                return null;
            double frameRate = Number(json, "fr");
            double frames = Number(json, "op") - Number(json, "ip");
            return new LottieComposition
            {
                Width = Number(json, "w"),
                Height = Number(json, "h"),
                Duration = frameRate > 0 && frames > 0 ? TimeSpan.FromSeconds(frames / frameRate) : TimeSpan.Zero
            };
        }

        static double Number(Dictionary<string, object> json, string key)
            => json.TryGetValue(key, out object value) && value != null ? Convert.ToDouble(value) : 0;
    }
}
