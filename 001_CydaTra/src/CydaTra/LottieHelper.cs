using System;
using System.Windows;
using System.Windows.Threading;
using LottieSharp.WPF;
using ViewKit;

namespace CydaTra
{
    /// <summary>
    /// Lottie animations of the main bundle. For an image name the bundle may hold
    /// "last-To-name.json" (the transition from the previous image), "name-Loop.json" (played in a
    /// loop) or "name.json" (played once); each may have a "-Dark" variant for the dark
    /// appearance.
    /// </summary>
    public static class LottieHelper
    {
        public class LottieInfo
        {
            public enum LottieInfoType
            {
                Transition,
                Loop,
                Oneshot
            }

            public LottieInfoType Type { get; set; }
            public string File { get; set; }
        }

        public static LottieInfo GetLottieInfo(string name, string lastName, VisualAppearance appearance)
        {
            string Find(string file)
                => (appearance == VisualAppearance.DarkAqua ? Bundle.Main.PathForResource(file + "-Dark", "json") : null)
                   ?? Bundle.Main.PathForResource(file, "json");

            if (string.IsNullOrEmpty(name))
                return null;
            if (!string.IsNullOrEmpty(lastName) && lastName != name && Find(lastName + "-To-" + name) is string transition)
                return new LottieInfo { Type = LottieInfo.LottieInfoType.Transition, File = transition };
            if (Find(name + "-Loop") is string loop)
                return new LottieInfo { Type = LottieInfo.LottieInfoType.Loop, File = loop };
            if (Find(name) is string oneshot)
                return new LottieInfo { Type = LottieInfo.LottieInfoType.Oneshot, File = oneshot };
            return null;
        }

        public static FrameworkElement CreateLottieAnimationView(string file)
            => file == null ? null : new LottieAnimationView { FileName = file };

        /// <summary>
        /// Plays the animation once, or in a loop; completion runs when a single play ends.
        /// </summary>
        public static void Play(FrameworkElement view, bool loop, Action completion = null)
        {
            if (view is not LottieAnimationView animation)
                return;
            animation.RepeatCount = loop ? -1 : 0;
            if (completion != null)
            {
                EventHandler ended = null;
                ended = (o, e) =>
                {
                    animation.AnimationCompleted -= ended;
                    completion();
                };
                animation.AnimationCompleted += ended;
            }
            animation.PlayAnimation();
        }
    }

    public static class DispatcherTimerHelper
    {
        /// <summary>
        /// Runs the action once on the current dispatcher after the delay.
        /// </summary>
        public static void Once(TimeSpan delay, Action action)
        {
            var timer = new DispatcherTimer { Interval = delay };
            timer.Tick += (o, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
