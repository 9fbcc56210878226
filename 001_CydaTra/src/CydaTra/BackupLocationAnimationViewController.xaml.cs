/*
 * Holds the text and the on/off flag for a backup-location animation view as bindable properties.
 * Play and Stop only set and clear IsAnimating, so any visible effect comes from whatever observes
 * that property.
 */
using BetterDP;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra
{
	public partial class BackupLocationAnimationViewController : ViewKit.ViewController
	{
		static BackupLocationAnimationViewController()
		{
			DP.InitializeProperties(typeof(BackupLocationAnimationViewController));
		}

		public BackupLocationAnimationViewController()
		{
			InitializeComponent();
		}

		#region Instance implementation

		#region Properties

		[DP] public string InfoLabel { get => this.Get<string>(); set => this.Set(value); }

		[DP] public bool IsAnimating { get => this.Get<bool>(); set => this.Set(value); }

		#endregion

		#region Methods

		public void Play()
		{
			IsAnimating = true;
		}

		public void Stop()
		{
			IsAnimating = false;
		}

		#endregion

		#endregion
	}
}
