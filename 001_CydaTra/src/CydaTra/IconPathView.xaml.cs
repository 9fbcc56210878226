/*
 * Declares a user control that exposes a title, a path, an icon and an availability flag as
 * dependency properties for its XAML to bind to.
 */
using BetterDP;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CydaTra
{
	public partial class IconPathView : UserControl
	{
		static IconPathView()
		{
			// Sits in the static constructor, so it runs once for the type, before the first
			// instance is created.
			DP.InitializeProperties(typeof(IconPathView));
		}

		public IconPathView()
		{
			InitializeComponent();
		}

		[DP] public string Title
		{
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}

		[DP] public string Path
		{
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}

		[DP] public ImageSource Icon
		{
			get { return this.Get<ImageSource>(); }
			set { this.Set(value); }
		}

		/// <summary>
		/// IsAvailable is declared with DefaultValue = true, so the control reads as available
		/// until something sets it otherwise.
		/// </summary>
		[DP(DefaultValue = true)] public bool IsAvailable
		{
			get { return this.Get<bool>(); }
			set { this.Set(value); }
		}
	}
}
