/*
 * Code-behind for the preferences window: it exposes the running application's login item and
 * restarts mobile device services when its routed event fires.
 */
using System.Windows;
using NORSANEX;
using CydaTra.Helpers;
using ViewKit;

namespace CydaTra.Preferences;

public partial class PreferencesWindow : System.Windows.Window
{
	/// <summary>
	/// Read once, when the window is constructed; null if the current application is not a
	/// CydaTra.Shared.Application.
	/// </summary>
	public CydaTra.Shared.Application.StartupItem LoginItem { get; set; } = (System.Windows.Application.Current as CydaTra.Shared.Application)?.LoginItem;

	public PreferencesWindow()
	{
		InitializeComponent();
	}

	private void _RestartMobileDeviceServices(object sender, RoutedEventArgs e)
	{
		MobileDeviceServices.Restart(this);
	}
}
