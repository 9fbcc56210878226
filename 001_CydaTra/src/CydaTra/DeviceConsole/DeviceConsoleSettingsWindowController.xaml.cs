/*
 * Runs a settings dialog whose integer SelectedTheme property writes a console background and
 * foreground color pair into the application settings whenever it is set to a value from 2 to 5.
 * After any nonzero value, a timer resets the property to 0. WPF raises no change callback when a
 * dependency property is set to the value it already holds, so the reset lets the user pick the
 * same choice again and still have it applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ViewKit;
using Microsoft.Win32;

namespace CydaTra.DeviceConsole
{
	/// <summary>
	/// Interaction logic for DeviceConsoleSettingsWindowController.xaml
	/// </summary>
	public partial class DeviceConsoleSettingsWindowController : RoundedWindow
	{
		public DeviceConsoleSettingsWindowController()
		{
			this.InitializeComponent();
		}

		public int SelectedTheme
		{
			get
			{
				return (int)GetValue(SelectedThemeProperty);
			}
			set
			{
				SetValue(SelectedThemeProperty, value);
			}
		}

		public static DependencyProperty SelectedThemeProperty = DependencyProperty.Register("SelectedTheme",
		         typeof(int), typeof(DeviceConsoleSettingsWindowController),
		         new PropertyMetadata(0,
		         new PropertyChangedCallback((DependencyObject o, DependencyPropertyChangedEventArgs e) =>
		 {
		 	var window = o as DeviceConsoleSettingsWindowController;
		 	if (window == null)
		 	{
		 		return;
		 	}
		 	// Zero is the resting value, and the timer below sets it, so returning here keeps the
		 	// reset from scheduling another reset.
		 	if ((int)e.NewValue == 0)
		 	{
		 		return;
		 	}

		 	// Values outside 2 to 5 change no colors but still start the reset timer.
		 	switch ((int)e.NewValue)
		 	{
		 		case 2:
		 			// Assigning a settings property raises the settings PropertyChanged event,
		 			// which open console windows use to rebuild their brushes.
		 			Properties.Settings.Default.consoleBackgroundColor = System.Drawing.Color.FromArgb(255, 255, 255);
		 			Properties.Settings.Default.consoleForegroundColor = System.Drawing.Color.FromArgb(0, 0, 0);
		 			break;

		 		case 3:
		 			Properties.Settings.Default.consoleBackgroundColor = System.Drawing.Color.FromArgb(0, 0, 0);
		 			Properties.Settings.Default.consoleForegroundColor = System.Drawing.Color.FromArgb(255, 255, 255);
		 			break;

		 		case 4:
		 			Properties.Settings.Default.consoleBackgroundColor = System.Drawing.Color.FromArgb(31, 32, 41);
		 			Properties.Settings.Default.consoleForegroundColor = System.Drawing.Color.FromArgb(225, 226, 231);
		 			break;

		 		case 5:
		 			Properties.Settings.Default.consoleBackgroundColor = System.Drawing.Color.FromArgb(255, 252, 229);
		 			Properties.Settings.Default.consoleForegroundColor = System.Drawing.Color.FromArgb(71, 106, 151);
		 			break;
		 	}

		 	// The timer ticks on the UI dispatcher after 100 ms. Stopping it inside the tick makes
		 	// it fire once. Setting 0 re-enters this callback, which then exits at the zero check.
		 	var t = new System.Windows.Threading.DispatcherTimer();
		 	t.Interval = TimeSpan.FromMilliseconds(100);
		 	t.Tick += (object oo, EventArgs aa) =>
		 	{
		 		t.Stop();
		 		window.SelectedTheme = 0;
		 	};
		 	t.Start();
		 })));
	}
}
