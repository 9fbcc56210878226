/*
 * Minimal screen controller that only loads its view from InitializeComponent and exposes a
 * Loading flag, registered as a dependency property through the static constructor.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ViewKit;
using NORSANEX;

namespace CydaTra
{
	public partial class NoBackupScreenViewController : ViewController
	{
		static NoBackupScreenViewController()
		{
			BetterDP.DP.InitializeProperties(typeof(NoBackupScreenViewController)
			);
		}

		public NoBackupScreenViewController()
		{
			this.InitializeComponent();
		}
		void BackupDevice(object sender, RoutedEventArgs e)
		{

		}

		#region Properties
		[BetterDP.DP]
		public bool Loading {
			// Reads false until the owner sets it.
			get { return this.Get(false); }
			set { this.Set(value); }
		}
		#endregion
	}
}
