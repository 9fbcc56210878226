using System.Windows;
using System.Windows.Interop;

namespace NORSANEX
{
    /// <summary>
    /// A monitor, with its bounds in device-independent units.
    /// </summary>
    public class DisplayScreen
    {
        public DisplayScreen(Rect bounds)
        {
            Bounds = bounds;
        }

        public Rect Bounds { get; private set; }
    }

    public static class WindowExtensions
    {
        /// <summary>
        /// The window that hosts the element, or null.
        /// </summary>
        public static System.Windows.Window Window(this DependencyObject element)
        {
            return System.Windows.Window.GetWindow(element);
        }

        /// <summary>
        /// The monitor that holds the largest part of the window, or null before the window has
        /// a handle.
        /// </summary>
        public static DisplayScreen Screen(this System.Windows.Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            var source = PresentationSource.FromVisual(window);
            if (handle == System.IntPtr.Zero || source?.CompositionTarget == null)
            {
                return null;
            }

            var bounds = System.Windows.Forms.Screen.FromHandle(handle).Bounds;
            var fromDevice = source.CompositionTarget.TransformFromDevice;
            return new DisplayScreen(new Rect(
                fromDevice.Transform(new Point(bounds.Left, bounds.Top)),
                fromDevice.Transform(new Point(bounds.Right, bounds.Bottom))));
        }
    }
}
