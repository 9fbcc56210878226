/*
 * Code-behind for the registration screen that lists free and premium features from
 * RegistrationDiscoverItem and offers trial, license and purchase actions. Both collections are
 * filled once, at construction, so their limit counts reflect that moment. Once displayed, it
 * installs a Grid resource as the shared registration window's accessory view, and removes it
 * again before being taken away. The three button handlers delegate to
 * RegistrationWindowController.Shared.
 */
using System.Windows;
using System.Windows.Controls;
using ViewKit;

namespace CydaTra.Registration{
	public partial class RegistrationDiscoverViewController : RegistrationContentViewController{

		//============================================================================================================================
		public RegistrationDiscoverViewController(){
			this.InitializeProperties();
			// The collections are assigned before InitializeComponent loads the markup; the
			// entries inside are the shared catalog instances.
			FreeCollection = new(RegistrationDiscoverItem.Free());
			PremiumCollection = new(RegistrationDiscoverItem.Premium());
			InitializeComponent();
		}

		//============================================================================================================================
		public override void WillBeRemoved(){
			// Clearing the accessory view before the base call keeps the grid, whose DataContext
			// is this controller, from staying on the shared window.
			RegistrationWindowController.Shared.AccessoryView = null;
			base.WillBeRemoved();
		}

		//============================================================================================================================
		public override void HasBeenDisplayed(){
			// add the accessory view for the buttons
			if(this.TryFindResource("AccessoryView") is Grid grid){
				// The grid comes from resources rather than the visual tree, so its DataContext is
				// set explicitly to reach this controller. If no Grid named AccessoryView is
				// found, no accessory view is set.
				grid.DataContext = this;
				RegistrationWindowController.Shared.AccessoryView = grid;
			}
		}

		//============================================================================================================================
		void ContinueTrial(object sender, RoutedEventArgs e){
			// Closes the shared registration window.
			RegistrationWindowController.Shared.Close();
		}

		//========================================================================================================================
		void EnterLicense(object sender, RoutedEventArgs e){
			// Switches the shared window to the license-entry screen.
			RegistrationWindowController.Shared.ShowEnterLicenseScreen();
		}

		//========================================================================================================================
		void BuyNow(object sender, RoutedEventArgs e){
			// Switches the shared window to the store screen.
			RegistrationWindowController.Shared.ShowStoreScreen();
		}

		//============================================================================================================================
		[DP(DefaultValue = null)] NORSANEX.ObservableCollection<RegistrationDiscoverItem> FreeCollection{ get => this.Get<NORSANEX.ObservableCollection<RegistrationDiscoverItem>>(); set => this.Set(value); }
		/// <summary>
		/// Both collection properties are private and are assigned only in the constructor.
		/// </summary>
		[DP(DefaultValue = null)] NORSANEX.ObservableCollection<RegistrationDiscoverItem> PremiumCollection{ get => this.Get<NORSANEX.ObservableCollection<RegistrationDiscoverItem>>(); set => this.Set(value); }
	}
}
