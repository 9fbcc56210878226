/*
 * Provides a small window that hosts a sticky notification view. ShowNotification places it in the
 * bottom-right corner of the desktop work area, 15 units in from the right and bottom edges. If
 * showing or placing it throws, the window is closed and the caller's fallback runs instead.
 */
using BetterDP;
using CydaTra.Wizards;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra
{
	public partial class StickyNotificationWindowController : Window, StickyNotificationViewContainer
	{
		[DP] StickyNotificationViewController NotificationView { get => this.Get<StickyNotificationViewController>(); set => this.Set(value); }

		static StickyNotificationWindowController()
            => typeof(StickyNotificationWindowController).InitializeProperties();

        public StickyNotificationWindowController(StickyNotificationViewController notificationView)
            : base()
        {
            NotificationView = notificationView;
			InitializeComponent();
		}

		public void ShowNotification(Action fallback)
		{
            try
            {
                // With ShowActivated false, the notification appears without taking focus from the
                // current window.
                ShowActivated = false;
                Show();
                WindowState = WindowState.Normal;

                Rect desktopWorkingArea = SystemParameters.WorkArea;

                double borderWidth = 15;

                // Placement uses Width and Height after Show. For example, a work area ending at
                // 1920 and a width of 300 puts Left at 1920 - 300 - 15 = 1605.
                Left = desktopWorkingArea.Right - Width;
                Top = desktopWorkingArea.Bottom - Height;

                Left -= borderWidth;
                Top -= borderWidth;
            }
            catch
            {
                // A failure while closing is swallowed so that the fallback still runs.
                try { Close(); } catch { }
                fallback();
            }
		}

        public void HideNotification()
            => Close();
    }
}
