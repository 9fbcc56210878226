/*
 * Hosts a progress page whose title, description, progress bar and button are bound dependency
 * properties. The static constructor sets them up before any instance exists. The Set methods let
 * other threads update them by marshalling onto the page's dispatcher, and a button click runs
 * whatever ButtonAction holds.
 */
using BetterDP;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CydaTra.UICustom.ProgressInfo
{
	public partial class ProgressInfoView : Page
	{
		[DP] public string TitleText { get => this.Get<string>(); set => this.Set(value); }
		[DP(DefaultValue=Visibility.Visible)] public Visibility TitleVisibility { get => this.Get<Visibility>(); set => this.Set(value); }


		[DP] public string DescriptionText { get => this.Get<string>(); set => this.Set(value); }

		[DP] public int ProgressBarMax { get => this.Get<int>(); set => this.Set(value); }
		[DP] public bool ProgressBarIsIndeterminate { get => this.Get<bool>(); set => this.Set(value); }
		[DP] public int ProgressBarValue { get => this.Get<int>(); set => this.Set(value); }
		[DP(DefaultValue=Visibility.Visible)] public Visibility ProgressBarVisibility { get => this.Get<Visibility>(); set => this.Set(value); }


		[DP] public string ButtonText { get => this.Get<string>(); set => this.Set(value); }
		[DP(DefaultValue=Visibility.Visible)] public Visibility ButtonVisibility { get => this.Get<Visibility>(); set => this.Set(value); }
		[DP] public bool ButtonEnabled { get => this.Get<bool>(); set => this.Set(value); }
		public Action ButtonAction { get; set; }

		static ProgressInfoView()
		{
			// Runs once, before the first instance is built, so the [DP]-marked properties exist
			// when the Get and Set accessors above use them.
			DP.InitializeProperties(typeof(ProgressInfoView));
		}

		public ProgressInfoView()
		{
			InitializeComponent();
		}

		public void SetProgressBarValue(int value)
		{
			// Invoke blocks the calling thread until the UI thread has applied the value, so the
			// update is in place once this returns.
			Dispatcher.Invoke(() =>
			{
				ProgressBarValue = value;
			});
		}

		public void SetProgressBarIsIndeterminate(bool value)
		{
			Dispatcher.Invoke(() =>
			{
				ProgressBarIsIndeterminate = value;
			});
		}

		public void SetText(string value)
		{
			Dispatcher.Invoke(() =>
			{
				DescriptionText = value;
			});
		}

		public void SetButtonEnabled(bool value)
		{
			Dispatcher.Invoke(() =>
			{
				ButtonEnabled = value;
			});
		}

		private void ButtonClicked(object sender, RoutedEventArgs e)
		{
			// Does nothing when no action has been assigned.
			ButtonAction?.Invoke();
		}
	}
}
