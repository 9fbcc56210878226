/*
 * Offers choices for the minimum battery percentage and the maximum number of simultaneous
 * operations, and writes each selection into the application settings. The constructor fills each
 * list from StandardItems and wraps it in its default collection view. It then seeds the selected
 * values from settings. OnPropertyChanged copies every later selection back into settings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using ViewKit;
using BetterDP;
using NORSANEX;

namespace CydaTra
{
	public partial class PreferencesBackupMiniAdditionalViewController : ViewController
	{
		static PreferencesBackupMiniAdditionalViewController()
		{
			DP.InitializeProperties(typeof(PreferencesBackupMiniAdditionalViewController));
		}

		public PreferencesBackupMiniAdditionalViewController()
		{
			InitializeComponent();

			this.BatteryItems = new ObservableCollection<BatteryItem>(BatteryItem.StandardItems());
			this.BatteryItemsCollection = CollectionViewSource.GetDefaultView(this.BatteryItems);
			// The stored setting is cast to ushort to match the property type. Assigning it raises
			// OnPropertyChanged whenever it differs from the property's default, which writes the
			// value straight back to settings.
			this.SelectedBatteryItemValue = (ushort)Properties.Settings.Default.minComputerBatteryPercent;


			this.SimultaneousOperationsItems = new ObservableCollection<SimultaneousOperationsItem>(SimultaneousOperationsItem.StandardItems());
			this.SimultaneousOperationsItemsCollection = CollectionViewSource.GetDefaultView(this.SimultaneousOperationsItems);
			this.SelectedSimultaneousOperationsItemValue = Properties.Settings.Default.maxSimultaneousOperations;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property.Name == nameof(SelectedBatteryItemValue))
			{
				// The type check matches the ushort property, so a value of any other type is not
				// written.
				if (e.NewValue is ushort percent)
				{
					Properties.Settings.Default.minComputerBatteryPercent = percent;
				}
			}
			else if (e.Property.Name == nameof(SelectedSimultaneousOperationsItemValue))
			{
				// The value is kept as long both here and in the setting, with no narrowing.
				if (e.NewValue is long count)
				{
					Properties.Settings.Default.maxSimultaneousOperations = count;
				}
			}
		}

		/// <summary>
		/// Each item list is paired with an ICollectionView, which the view presumably binds to for
		/// current-item tracking.
		/// </summary>
		[DP] public ObservableCollection<BatteryItem> BatteryItems
		{
			get { return this.Get<ObservableCollection<BatteryItem>>(); }
			set { this.Set(value); }
		}

		[DP] public ICollectionView BatteryItemsCollection
		{
			get { return this.Get<ICollectionView>(); }
			set { this.Set(value); }
		}

		[DP] public ushort SelectedBatteryItemValue
		{
			get { return this.Get<ushort>(); }
			set { this.Set(value); }
		}

		[DP] public ObservableCollection<SimultaneousOperationsItem> SimultaneousOperationsItems
		{
			get { return this.Get<ObservableCollection<SimultaneousOperationsItem>>(); }
			set { this.Set(value); }
		}

		[DP] public ICollectionView SimultaneousOperationsItemsCollection
		{
			get { return this.Get<ICollectionView>(); }
			set { this.Set(value); }
		}

		[DP] public long SelectedSimultaneousOperationsItemValue
		{
			get { return this.Get<long>(); }
			set { this.Set(value); }
		}
	}
}
