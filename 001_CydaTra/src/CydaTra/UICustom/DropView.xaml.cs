/*
 * Shows a drop target whose image and white background appear only while files are dragged over
 * it, unless AlwaysDraw keeps the image visible. Drag-enter and drag-leave set a shared dragging
 * flag and redraw; a drop passes the paths, filtered by AllowedExtensions, to OnFilesDropped and
 * then clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CydaTra.UICustom
{
	public partial class DropView: UserControl
	{
		public DropView()
		{
			DataContext = this;
			InitializeComponent();

			ImagePadding = 10;

			// Runs once here so the image starts hidden until the first drag.
			_UpdateDraw();
		}

		public Action<List<string>> OnFilesDropped { get; set; }
		public string[] AllowedExtensions { get; set; }

		bool _dragging;
		bool _alwaysDraw;
		public bool AlwaysDraw {
			get { return _alwaysDraw; }
			set
			{
				_alwaysDraw = value;
				_UpdateDraw();
			}
		}

		public double ImagePadding
		{
			set {
				DropImage.Margin = new System.Windows.Thickness(value);
			}
		}

		private void _OnDrop(object sender, System.Windows.DragEventArgs e)
		{
			OnFilesDropped?.Invoke(EventArgsExtensions.GetFilePaths(e, AllowedExtensions));

			_dragging = false;
			_UpdateDraw();
			e.Handled = true;
		}

		private void Grid_DragEnter(object sender, System.Windows.DragEventArgs e)
		{
			_dragging = true;
			_UpdateDraw();
			e.Handled = true;
		}

		private void Grid_DragLeave(object sender, System.Windows.DragEventArgs e)
		{
			_dragging = false;
			_UpdateDraw();
			e.Handled = true;
		}

		void _UpdateDraw()
		{
			if (_alwaysDraw)
			{
				DropImage.Visibility = System.Windows.Visibility.Visible;
				return;
			}

			DropImage.Visibility = _dragging ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
			// Alpha 255 gives opaque white while dragging; alpha 0 leaves a fully transparent
			// brush otherwise, not a missing one.
			var color = System.Windows.Media.Color.FromArgb(_dragging ? (byte)255 : (byte)0, 0xFF, 0xFF, 0xFF);
			_Grid.Background = new SolidColorBrush(color);
		}
	}
}
