/*
 * Draws a horizontal disk usage bar split into per-category segments, each sized by its byte count
 * against the disk's capacity. Callers set the byte-count dependency properties (capacity, total
 * used and ten categories) and then call UpdateDisplay, which computes a pixel width and a
 * localized caption for each segment and writes them into output dependency properties. The
 * control also recomputes on every SizeChanged. When no category has a value, the total used
 * amount is drawn as one Other segment instead of a breakdown. The constructor fills the brush
 * properties with fixed colours parsed from hex strings; brushes, widths and captions are all
 * dependency properties, so they can be bound.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System;
using NORSANEX;

namespace CydaTra.Shared
{
    /// <summary>
    /// Interaction logic for DiskUsageBarView.xaml
    /// </summary>
    public partial class DiskUsageBarView : UserControl
    {
        /// <summary>
        /// Builds the control, gives every segment, background and border brush a fixed starting
        /// colour, and hooks resizing to a full recompute. Callers can replace any brush
        /// afterwards, since each one is an ordinary dependency property.
        /// </summary>
        public DiskUsageBarView()
        {
            // InitializeComponent loads the companion markup. The brushes are assigned after it,
            // as local values on this instance.
            InitializeComponent();

            // Each brush is created per instance from a #RRGGBB string by _HexColor. The
            // registered default for every colour property is null, so without these assignments
            // the segments would have no brush.
            PhotosColor = _HexColor("#5BC04B");
            AudioColor = _HexColor("#E63E45");
            VideoColor = _HexColor("#F5E34E");
            PodcastsColor = _HexColor("#6D2AAC");
            BooksColor = _HexColor("#EA7937");
            ApplicationsColor = _HexColor("#2E60D7");
            DocumentsColor = _HexColor("#55B4EB");
            LogsColor = _HexColor("#F082E6");
            SystemColor = _HexColor("#555555");
            OtherColor = _HexColor("#999999");
            // BackgroundColor and BorderColor have no matching usage amount, and UpdateDisplay
            // never reads or changes them.
            BackgroundColor = _HexColor("#BBBBBB");
            BorderColor = _HexColor("#CCCCCC");

            // Segment widths are absolute pixels derived from ActualWidth, so they go stale
            // whenever the control is resized. Recomputing on SizeChanged keeps them proportional,
            // using whatever usage values are currently set.
            SizeChanged += (o, e) => { UpdateDisplay(); };
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into an opaque brush by reading three two-character hex pairs
        /// after the first character, which is skipped and not checked. For example, "#FF8000"
        /// gives red 255, green 128 and blue 0. A string shorter than seven characters makes
        /// Substring throw, and non-hex digits make Convert.ToByte throw a FormatException. FromRgb
        /// sets no alpha channel, so the brush is fully opaque.
        /// </summary>
        private SolidColorBrush _HexColor(string hex)
        {
            var r = Convert.ToByte(hex.Substring(1, 2), 16);
            var g = Convert.ToByte(hex.Substring(3, 2), 16);
            var b = Convert.ToByte(hex.Substring(5, 2), 16);
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        /// <summary>
        /// Recomputes every segment width and caption from the current usage properties. It has to
        /// be called after the inputs change, because none of the input properties is registered
        /// with a change callback; a resize also calls it. The two Has flags are set first, and
        /// then the width and caption work is run through the dispatcher.
        /// </summary>
        public void UpdateDisplay()
        {
            // Both flags are read on the calling thread before the dispatch, from the caller's own
            // input.
            HasDiskUsage = TotalDiskUsage != 0;
            // Detailed mode means at least one category, Other included, is non-zero. The delegate
            // below reads this flag back to choose between the breakdown and the single summary
            // segment.
            HasDetailedDiskUsage = _HasDataBars();

            // The work is wrapped in a delegate so it can be sent through the dispatcher or, if
            // that fails, run directly.
            Action updateAction = () =>
            {
                // maxValue is the byte count that maps to the full ActualWidth. It starts at the
                // capacity and is held as a double, so the divisions below are floating-point
                // rather than integer.
                double maxValue = DiskCapacity;
                // This working copy of the Other amount is used for both the Other width and the
                // Other caption.
                var otherDiskUsage = OtherDiskUsage;
                if (HasDetailedDiskUsage)
                {
                    // The scale is free space (capacity minus total used) plus the sum of all
                    // category amounts, so categories that add up to more than the reported total
                    // still fit inside the bar. Example: capacity 100, total 80 and categories
                    // summing to 85 give 100 - 80 + 85 = 105, so the segments fill 85/105 of the
                    // width. The arithmetic is done in UInt64 before the result is converted to
                    // double.
                    maxValue = DiskCapacity - TotalDiskUsage +
                    PhotosDiskUsage + AudioDiskUsage + VideoDiskUsage +
                    PodcastDiskUsage + BooksDiskUsage + AppsDiskUsage +
                    DocumentsDiskUsage + LogsDiskUsage + SystemDiskUsage +
                    OtherDiskUsage;

                    // avoid rounding issues
                    if (maxValue < DiskCapacity)
                    {
                        // The scale never drops below the capacity. Example: capacity 100, total
                        // 80 and categories summing to 70 give 90, which is raised to 100. The
                        // segments then cover 70% of the bar, and the remaining 30% has no
                        // segment.
                        maxValue = DiskCapacity;
                    }
                }
                else
                {
                    // Without a breakdown, the whole used amount is drawn as a single Other
                    // segment. The OtherDiskUsage property itself is left as the caller set it.
                    otherDiskUsage = TotalDiskUsage;
                }

                // With no capacity yet there is nothing to scale against; an infinite scale draws
                // every segment with width 0 instead of NaN or infinity.
                if (maxValue == 0)
                {
                    maxValue = double.PositiveInfinity;
                }

                // Each width is ActualWidth times the category's share of maxValue. Example: an
                // ActualWidth of 200 px, a maxValue of 100 GB and Photos at 25 GB give 200 × 0.25
                // = 50 px. Before the first layout pass ActualWidth is 0, so every width comes out
                // as 0 until SizeChanged fires.
                PhotosWidth = ActualWidth * (PhotosDiskUsage / maxValue);
                AudioWidth = ActualWidth * (AudioDiskUsage / maxValue);
                VideoWidth = ActualWidth * (VideoDiskUsage / maxValue);
                PodcastsWidth = ActualWidth * (PodcastDiskUsage / maxValue);
                BooksWidth = ActualWidth * (BooksDiskUsage / maxValue);
                AppsWidth = ActualWidth * (AppsDiskUsage / maxValue);
                DocumentsWidth = ActualWidth * (DocumentsDiskUsage / maxValue);
                LogsWidth = ActualWidth * (LogsDiskUsage / maxValue);
                SystemWidth = ActualWidth * (SystemDiskUsage / maxValue);
                // Other uses the local copy, so in summary mode this segment spans the whole used
                // amount. In that mode the nine other categories are all zero, which is what made
                // the flag false, so their widths are 0.
                OtherWidth = ActualWidth * (otherDiskUsage / maxValue);

                // Each caption is the localized label, one space, and then the byte count
                // formatted by bytesToHumanReadable. Every category's caption is rebuilt on each
                // call, including categories with zero bytes.
                PhotosDiskUsageText = L10N.Localize("DiskUsePhotos_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(PhotosDiskUsage);
                AudioDiskUsageText = L10N.Localize("DiskUseAudio_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(AudioDiskUsage);
                VideoDiskUsageText = L10N.Localize("DiskUseVideo_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(VideoDiskUsage);
                PodcastDiskUsageText = L10N.Localize("DiskUsePodcasts_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(PodcastDiskUsage);
                BooksDiskUsageText = L10N.Localize("DiskUseBooks_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(BooksDiskUsage);
                AppsDiskUsageText = L10N.Localize("DiskUseApps_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(AppsDiskUsage);
                DocumentsDiskUsageText = L10N.Localize("DiskUseDocuments_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(DocumentsDiskUsage);
                LogsDiskUsageText = L10N.Localize("DiskUseLogs_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(LogsDiskUsage);
                SystemDiskUsageText = L10N.Localize("DiskUseSystem_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(SystemDiskUsage);
                // This caption uses the same local amount as the Other width, so in summary mode
                // it reports the total used rather than the OtherDiskUsage property.
                OtherDiskUsageText = L10N.Localize("DiskUseOther_Label") + " " + NORSANEXToolKit.bytesToHumanReadable(otherDiskUsage);
            };

            try
            {
                // Dispatcher.Invoke is synchronous. UpdateDisplay returns only after the widths
                // and captions have been set at Render priority on the control's dispatcher.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, updateAction);
            }
            catch
            {
                // If the dispatched call throws, the exception is swallowed and the delegate runs
                // directly on the calling thread. An exception from that direct run is not caught
                // and reaches the caller.
                updateAction();
            }
        }

        /// <summary>
        /// Reports whether the caller supplied any per-category breakdown. Other counts like the
        /// nine named categories, so setting only OtherDiskUsage still selects detailed scaling.
        /// TotalDiskUsage and DiskCapacity are not considered.
        /// </summary>
        private bool _HasDataBars()
        {
            return PhotosDiskUsage != 0 || AudioDiskUsage != 0 || VideoDiskUsage != 0 ||
                PodcastDiskUsage != 0 || BooksDiskUsage != 0 || AppsDiskUsage != 0 ||
                DocumentsDiskUsage != 0 || LogsDiskUsage != 0 || SystemDiskUsage != 0 ||
                OtherDiskUsage != 0;

        }

        /// <summary>
        /// Output width in pixels for the Photos segment, written by UpdateDisplay. The nine width
        /// properties after it follow the same pattern, and all of them are 0 until the first
        /// recompute.
        /// </summary>
        public static DependencyProperty PhotosWidthProperty = DependencyProperty.Register(
            nameof(PhotosWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double PhotosWidth
        {
            get { return (double)GetValue(PhotosWidthProperty); }
            set { SetValue(PhotosWidthProperty, value); }
        }

        public static DependencyProperty AudioWidthProperty = DependencyProperty.Register(
            nameof(AudioWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double AudioWidth
        {
            get { return (double)GetValue(AudioWidthProperty); }
            set { SetValue(AudioWidthProperty, value); }
        }

        public static DependencyProperty VideoWidthProperty = DependencyProperty.Register(
            nameof(VideoWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double VideoWidth
        {
            get { return (double)GetValue(VideoWidthProperty); }
            set { SetValue(VideoWidthProperty, value); }
        }

        public static DependencyProperty PodcastsWidthProperty = DependencyProperty.Register(
            nameof(PodcastsWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double PodcastsWidth
        {
            get { return (double)GetValue(PodcastsWidthProperty); }
            set { SetValue(PodcastsWidthProperty, value); }
        }

        public static DependencyProperty BooksWidthProperty = DependencyProperty.Register(
            nameof(BooksWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double BooksWidth
        {
            get { return (double)GetValue(BooksWidthProperty); }
            set { SetValue(BooksWidthProperty, value); }
        }

        public static DependencyProperty AppsWidthProperty = DependencyProperty.Register(
            nameof(AppsWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double AppsWidth
        {
            get { return (double)GetValue(AppsWidthProperty); }
            set { SetValue(AppsWidthProperty, value); }
        }

        public static DependencyProperty DocumentsWidthProperty = DependencyProperty.Register(
            nameof(DocumentsWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double DocumentsWidth
        {
            get { return (double)GetValue(DocumentsWidthProperty); }
            set { SetValue(DocumentsWidthProperty, value); }
        }

        public static DependencyProperty LogsWidthProperty = DependencyProperty.Register(
            nameof(LogsWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double LogsWidth
        {
            get { return (double)GetValue(LogsWidthProperty); }
            set { SetValue(LogsWidthProperty, value); }
        }

        public static DependencyProperty SystemWidthProperty = DependencyProperty.Register(
            nameof(SystemWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double SystemWidth
        {
            get { return (double)GetValue(SystemWidthProperty); }
            set { SetValue(SystemWidthProperty, value); }
        }

        /// <summary>
        /// When no breakdown is present this holds the summary segment's width, because
        /// UpdateDisplay then sizes Other from the total used.
        /// </summary>
        public static DependencyProperty OtherWidthProperty = DependencyProperty.Register(
            nameof(OtherWidth), typeof(double), typeof(DiskUsageBarView), new PropertyMetadata(0d));

        public double OtherWidth
        {
            get { return (double)GetValue(OtherWidthProperty); }
            set { SetValue(OtherWidthProperty, value); }
        }

        /// <summary>
        /// Set by UpdateDisplay to true when TotalDiskUsage is non-zero. It does not depend on
        /// DiskCapacity or on any category, and it stays false until the first call.
        /// </summary>
        public static DependencyProperty HasDiskUsageProperty = DependencyProperty.Register(
            nameof(HasDiskUsage), typeof(bool), typeof(DiskUsageBarView), new PropertyMetadata(false));

        public bool HasDiskUsage
        {
            get { return (bool)GetValue(HasDiskUsageProperty); }
            set { SetValue(HasDiskUsageProperty, value); }
        }

        /// <summary>
        /// Mirrors _HasDataBars as of the last UpdateDisplay call, and that call uses it to pick
        /// the scaling branch. A value set from outside does not last, because the next recompute
        /// overwrites it before reading it.
        /// </summary>
        public static DependencyProperty HasDetailedDiskUsageProperty = DependencyProperty.Register(
            nameof(HasDetailedDiskUsage), typeof(bool), typeof(DiskUsageBarView), new PropertyMetadata(false));

        public bool HasDetailedDiskUsage
        {
            get { return (bool)GetValue(HasDetailedDiskUsageProperty); }
            set { SetValue(HasDetailedDiskUsageProperty, value); }
        }

        /// <summary>
        /// Total bytes used on the disk, an input. It drives HasDiskUsage, is subtracted from the
        /// capacity in the detailed scale, and becomes the single Other amount when there is no
        /// breakdown. Like every input property here, changing it does not redraw anything until
        /// UpdateDisplay runs.
        /// </summary>
        public static DependencyProperty TotalDiskUsageProperty = DependencyProperty.Register(
            nameof(TotalDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 TotalDiskUsage
        {
            get { return (UInt64)GetValue(TotalDiskUsageProperty); }
            set { SetValue(TotalDiskUsageProperty, value); }
        }

        /// <summary>
        /// Disk size in bytes. In detailed mode it is the lower bound of the scale, so the bar is
        /// never scaled to fewer bytes than this; in summary mode the scale is exactly this value.
        /// </summary>
        public static DependencyProperty DiskCapacityProperty = DependencyProperty.Register(
            nameof(DiskCapacity), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 DiskCapacity
        {
            get { return (UInt64)GetValue(DiskCapacityProperty); }
            set { SetValue(DiskCapacityProperty, value); }
        }

        /// <summary>
        /// Bytes used by the Photos category, an input read for both the segment width and its
        /// caption. The category amounts below are handled the same way.
        /// </summary>
        public static DependencyProperty PhotosDiskUsageProperty = DependencyProperty.Register(
            nameof(PhotosDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 PhotosDiskUsage
        {
            get { return (UInt64)GetValue(PhotosDiskUsageProperty); }
            set { SetValue(PhotosDiskUsageProperty, value); }
        }

        /// <summary>
        /// Caption for the Photos segment, written by UpdateDisplay and an empty string until the
        /// first call. Each category has a matching text property below.
        /// </summary>
        public static DependencyProperty PhotosDiskUsageTextProperty = DependencyProperty.Register(
            nameof(PhotosDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string PhotosDiskUsageText
        {
            get { return (string)GetValue(PhotosDiskUsageTextProperty); }
            set { SetValue(PhotosDiskUsageTextProperty, value); }
        }

        public static DependencyProperty AudioDiskUsageProperty = DependencyProperty.Register(
            nameof(AudioDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 AudioDiskUsage
        {
            get { return (UInt64)GetValue(AudioDiskUsageProperty); }
            set { SetValue(AudioDiskUsageProperty, value); }
        }

        public static DependencyProperty AudioDiskUsageTextProperty = DependencyProperty.Register(
            nameof(AudioDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string AudioDiskUsageText
        {
            get { return (string)GetValue(AudioDiskUsageTextProperty); }
            set { SetValue(AudioDiskUsageTextProperty, value); }
        }

        public static DependencyProperty VideoDiskUsageProperty = DependencyProperty.Register(
            nameof(VideoDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 VideoDiskUsage
        {
            get { return (UInt64)GetValue(VideoDiskUsageProperty); }
            set { SetValue(VideoDiskUsageProperty, value); }
        }

        public static DependencyProperty VideoDiskUsageTextProperty = DependencyProperty.Register(
            nameof(VideoDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string VideoDiskUsageText
        {
            get { return (string)GetValue(VideoDiskUsageTextProperty); }
            set { SetValue(VideoDiskUsageTextProperty, value); }
        }

        public static DependencyProperty PodcastDiskUsageProperty = DependencyProperty.Register(
            nameof(PodcastDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 PodcastDiskUsage
        {
            get { return (UInt64)GetValue(PodcastDiskUsageProperty); }
            set { SetValue(PodcastDiskUsageProperty, value); }
        }

        public static DependencyProperty PodcastDiskUsageTextProperty = DependencyProperty.Register(
            nameof(PodcastDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string PodcastDiskUsageText
        {
            get { return (string)GetValue(PodcastDiskUsageTextProperty); }
            set { SetValue(PodcastDiskUsageTextProperty, value); }
        }

        public static DependencyProperty BooksDiskUsageProperty = DependencyProperty.Register(
            nameof(BooksDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 BooksDiskUsage
        {
            get { return (UInt64)GetValue(BooksDiskUsageProperty); }
            set { SetValue(BooksDiskUsageProperty, value); }
        }

        public static DependencyProperty BooksDiskUsageTextProperty = DependencyProperty.Register(
            nameof(BooksDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string BooksDiskUsageText
        {
            get { return (string)GetValue(BooksDiskUsageTextProperty); }
            set { SetValue(BooksDiskUsageTextProperty, value); }
        }

        public static DependencyProperty AppsDiskUsageProperty = DependencyProperty.Register(
            nameof(AppsDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 AppsDiskUsage
        {
            get { return (UInt64)GetValue(AppsDiskUsageProperty); }
            set { SetValue(AppsDiskUsageProperty, value); }
        }

        public static DependencyProperty AppsDiskUsageTextProperty = DependencyProperty.Register(
            nameof(AppsDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string AppsDiskUsageText
        {
            get { return (string)GetValue(AppsDiskUsageTextProperty); }
            set { SetValue(AppsDiskUsageTextProperty, value); }
        }

        public static DependencyProperty DocumentsDiskUsageProperty = DependencyProperty.Register(
            nameof(DocumentsDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 DocumentsDiskUsage
        {
            get { return (UInt64)GetValue(DocumentsDiskUsageProperty); }
            set { SetValue(DocumentsDiskUsageProperty, value); }
        }

        public static DependencyProperty DocumentsDiskUsageTextProperty = DependencyProperty.Register(
            nameof(DocumentsDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string DocumentsDiskUsageText
        {
            get { return (string)GetValue(DocumentsDiskUsageTextProperty); }
            set { SetValue(DocumentsDiskUsageTextProperty, value); }
        }

        public static DependencyProperty LogsDiskUsageProperty = DependencyProperty.Register(
            nameof(LogsDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 LogsDiskUsage
        {
            get { return (UInt64)GetValue(LogsDiskUsageProperty); }
            set { SetValue(LogsDiskUsageProperty, value); }
        }

        public static DependencyProperty LogsDiskUsageTextProperty = DependencyProperty.Register(
            nameof(LogsDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string LogsDiskUsageText
        {
            get { return (string)GetValue(LogsDiskUsageTextProperty); }
            set { SetValue(LogsDiskUsageTextProperty, value); }
        }

        public static DependencyProperty SystemDiskUsageProperty = DependencyProperty.Register(
            nameof(SystemDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 SystemDiskUsage
        {
            get { return (UInt64)GetValue(SystemDiskUsageProperty); }
            set { SetValue(SystemDiskUsageProperty, value); }
        }

        public static DependencyProperty SystemDiskUsageTextProperty = DependencyProperty.Register(
            nameof(SystemDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string SystemDiskUsageText
        {
            get { return (string)GetValue(SystemDiskUsageTextProperty); }
            set { SetValue(SystemDiskUsageTextProperty, value); }
        }

        /// <summary>
        /// Bytes in the Other category. When it is the only non-zero category, detailed scaling is
        /// still used, so it is measured against the capacity-based scale rather than drawn as the
        /// total used.
        /// </summary>
        public static DependencyProperty OtherDiskUsageProperty = DependencyProperty.Register(
            nameof(OtherDiskUsage), typeof(UInt64), typeof(DiskUsageBarView), new PropertyMetadata((UInt64)0));

        public UInt64 OtherDiskUsage
        {
            get { return (UInt64)GetValue(OtherDiskUsageProperty); }
            set { SetValue(OtherDiskUsageProperty, value); }
        }

        public static DependencyProperty OtherDiskUsageTextProperty = DependencyProperty.Register(
            nameof(OtherDiskUsageText), typeof(string), typeof(DiskUsageBarView), new PropertyMetadata(""));

        public string OtherDiskUsageText
        {
            get { return (string)GetValue(OtherDiskUsageTextProperty); }
            set { SetValue(OtherDiskUsageTextProperty, value); }
        }

        /// <summary>
        /// Brush for the Photos segment. The registered default is null, and the constructor gives
        /// each instance its own brush; the colour properties that follow work the same way.
        /// </summary>
        public static DependencyProperty PhotosColorProperty = DependencyProperty.Register(
            nameof(PhotosColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush PhotosColor
        {
            get { return (SolidColorBrush)GetValue(PhotosColorProperty); }
            set { SetValue(PhotosColorProperty, value); }
        }

        public static DependencyProperty AudioColorProperty = DependencyProperty.Register(
            nameof(AudioColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush AudioColor
        {
            get { return (SolidColorBrush)GetValue(AudioColorProperty); }
            set { SetValue(AudioColorProperty, value); }
        }

        public static DependencyProperty VideoColorProperty = DependencyProperty.Register(
            nameof(VideoColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush VideoColor
        {
            get { return (SolidColorBrush)GetValue(VideoColorProperty); }
            set { SetValue(VideoColorProperty, value); }
        }

        public static DependencyProperty PodcastsColorProperty = DependencyProperty.Register(
            nameof(PodcastsColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush PodcastsColor
        {
            get { return (SolidColorBrush)GetValue(PodcastsColorProperty); }
            set { SetValue(PodcastsColorProperty, value); }
        }

        public static DependencyProperty BooksColorProperty = DependencyProperty.Register(
            nameof(BooksColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush BooksColor
        {
            get { return (SolidColorBrush)GetValue(BooksColorProperty); }
            set { SetValue(BooksColorProperty, value); }
        }

        public static DependencyProperty ApplicationsColorProperty = DependencyProperty.Register(
            nameof(ApplicationsColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush ApplicationsColor
        {
            get { return (SolidColorBrush)GetValue(ApplicationsColorProperty); }
            set { SetValue(ApplicationsColorProperty, value); }
        }

        public static DependencyProperty DocumentsColorProperty = DependencyProperty.Register(
            nameof(DocumentsColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush DocumentsColor
        {
            get { return (SolidColorBrush)GetValue(DocumentsColorProperty); }
            set { SetValue(DocumentsColorProperty, value); }
        }

        public static DependencyProperty LogsColorProperty = DependencyProperty.Register(
            nameof(LogsColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush LogsColor
        {
            get { return (SolidColorBrush)GetValue(LogsColorProperty); }
            set { SetValue(LogsColorProperty, value); }
        }

        public static DependencyProperty SystemColorProperty = DependencyProperty.Register(
            nameof(SystemColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush SystemColor
        {
            get { return (SolidColorBrush)GetValue(SystemColorProperty); }
            set { SetValue(SystemColorProperty, value); }
        }

        public static DependencyProperty OtherColorProperty = DependencyProperty.Register(
            nameof(OtherColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush OtherColor
        {
            get { return (SolidColorBrush)GetValue(OtherColorProperty); }
            set { SetValue(OtherColorProperty, value); }
        }

        /// <summary>
        /// BorderColor and BackgroundColor are assigned in the constructor, and nothing in the
        /// width and caption computation depends on them.
        /// </summary>
        public static DependencyProperty BorderColorProperty = DependencyProperty.Register(
            nameof(BorderColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush BorderColor
        {
            get { return (SolidColorBrush)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public static DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            nameof(BackgroundColor), typeof(SolidColorBrush), typeof(DiskUsageBarView), new PropertyMetadata(null));

        public SolidColorBrush BackgroundColor
        {
            get { return (SolidColorBrush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        /// <summary>
        /// Corner radius for the bar, which defaults to zero on every corner. Nothing in this class
        /// reads or sets it, so it only has an effect where something else reads it.
        /// </summary>
        public static DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(CornerRadius), typeof(DiskUsageBarView), new PropertyMetadata(new CornerRadius()));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
