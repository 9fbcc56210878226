/*
 * An adorner that paints a translucent rectangle in the system highlight colour over its element.
 * Callers set SelectionRect and toggle IsEnabled, and either change triggers a redraw. It starts
 * disabled and ignores the mouse.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace NORSANEX.CSharp.Windows.Documents
{
    /// <summary>
    /// Draws the selection rectangle over the adorned element while it is enabled. It adds
    /// itself to the element's adorner layer.
    /// </summary>
    public class SelectionAdorner : Adorner
    {
        private Rect _SelectionRect;

        public SelectionAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Not hit-testable, so mouse input reaches the adorned element underneath.
            IsHitTestVisible = false;
            IsEnabled = false;
            IsEnabledChanged += (o, e) => InvalidateVisual();

            // When the element has no adorner layer yet, the adorner is not added to one.
            AdornerLayer.GetAdornerLayer(adornedElement)?.Add(this);
        }

        public Rect SelectionRect
        {
            get { return _SelectionRect; }
            set
            {
                _SelectionRect = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!IsEnabled || _SelectionRect.IsEmpty)
            {
                return;
            }

            var color = SystemColors.HighlightColor;
            // Alpha 0x40 is 64 of 255, about 25% opacity for the fill; the 1-pixel border uses the
            // full colour.
            var fill = new SolidColorBrush(Color.FromArgb(0x40, color.R, color.G, color.B));
            var pen = new Pen(new SolidColorBrush(color), 1);
            drawingContext.DrawRectangle(fill, pen, _SelectionRect);
        }
    }
}
