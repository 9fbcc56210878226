/*
 * Shows a grayscale version of its image while disabled. On each IsEnabled change it swaps Source
 * between the cached original and a Gray32Float conversion of it, using an image brush of the
 * original as opacity mask so the original's alpha shapes the gray picture. Any Source change from
 * outside drops the cached gray version and records the new original, while the _SwappingSource
 * flag keeps the control's own swaps from doing the same.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NORSANEX.UICustom
{
    public class GrayableImage : System.Windows.Controls.Image
    {
        private ImageSource _GrayRepresentation;
        private ImageSource _OriginalRepresentation;
        private ImageBrush _GrayMask;
        private bool _SwappingSource;

        public GrayableImage()
        {
            IsEnabledChanged += _OnIsEnabledChanged;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only outside Source changes reset the caches; the swaps made in _OnIsEnabledChanged
            // run with the flag raised and are skipped here.
            if (e.Property == SourceProperty && !_SwappingSource) { _OnSourceChanged(this, EventArgs.Empty); }
        }

        private void _OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing happens without a boolean value or without an image to swap.
            if (!(e.NewValue is bool)) { return; }
            if (Source == null) { return; }
            if (_OriginalRepresentation == null) { _OriginalRepresentation = Source; }

            // Flagged while Source is swapped here, so our own change does not reset the cached
            // original.
            _SwappingSource = true;

            if ((bool)e.NewValue)
            {
                Source = _OriginalRepresentation;

                OpacityMask = null;
            }
            else
            {
                // The gray bitmap and mask are built once, from the Source present at the first
                // disable, and reused on later disables until Source is replaced from outside.
                if (_GrayRepresentation == null)
                {
                    _GrayMask = new ImageBrush(Source);
                    _GrayRepresentation = new FormatConvertedBitmap(Source as BitmapSource, PixelFormats.Gray32Float, null, 0);
                }

                Source = _GrayRepresentation;
                OpacityMask = _GrayMask;
            }

            _SwappingSource = false;
        }

        private void _OnSourceChanged(object sender, EventArgs e)
        {
            // Clearing the gray version forces it to be rebuilt from the new image at the next
            // disable.
            _GrayRepresentation = null;
            _OriginalRepresentation = Source;
        }
    }
}
