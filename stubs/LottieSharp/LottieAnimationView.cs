// Stand-in for the LottieSharp renderer: the view takes the animation's size and plays its timing,
// drawing nothing (no frame is rendered), and raises AnimationCompleted at the end of the last loop.
using System;
using System.Windows;
using System.Windows.Threading;
using Lottie;

namespace LottieSharp
{
    /// <summary>
    /// Counts the loops of an animation of a given duration; Completed is raised once the last
    /// loop ends. A repeat count of -1 loops until Stop.
    /// </summary>
    public class AnimationClock
    {
        readonly DispatcherTimer _Timer = new DispatcherTimer();
        int _LoopsLeft;

        public event EventHandler Completed;

        public AnimationClock()
        {
            _Timer.Tick += (o, e) =>
            {
                if (_LoopsLeft > 0)
                    _LoopsLeft--;
                if (_LoopsLeft == 0)
                {
                    _Timer.Stop();
                    Completed?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public void Start(TimeSpan duration, int repeatCount)
        {
            // An animation without length ends at once, whatever its repeat count.
            bool empty = duration <= TimeSpan.Zero;
            _LoopsLeft = empty ? 1 : repeatCount < 0 ? -1 : repeatCount + 1;
            _Timer.Interval = empty ? TimeSpan.FromMilliseconds(1) : duration;
            _Timer.Start();
        }

        public void Stop() => _Timer.Stop();
    }
}

namespace LottieSharp.WPF
{
    public enum RepeatMode
    {
        Restart
    }

    public class LottieAnimationView : FrameworkElement
    {
        readonly AnimationClock _Clock = new AnimationClock();
        LottieComposition _Composition;
        string _FileName;

        public LottieAnimationView()
        {
            _Clock.Completed += (o, e) => AnimationCompleted?.Invoke(this, EventArgs.Empty);
            Unloaded += (o, e) => _Clock.Stop();
        }

        /// <summary>Raised when the animation has played all its loops.</summary>
        public event EventHandler AnimationCompleted;

        public string FileName
        {
            get => _FileName;
            set
            {
                _FileName = value;
                _Composition = value == null ? null : LottieComposition.FromFile(value);
                InvalidateMeasure();
            }
        }

        public RepeatMode Repeat { get; set; }

        /// <summary>Loops played after the first one; -1 plays forever.</summary>
        public int RepeatCount { get; set; }

        public void PlayAnimation() => _Clock.Start(_Composition?.Duration ?? TimeSpan.Zero, RepeatCount);

        protected override Size MeasureOverride(Size availableSize)
            => _Composition == null ? new Size() : new Size(Math.Min(_Composition.Width, availableSize.Width), Math.Min(_Composition.Height, availableSize.Height));
    }
}
