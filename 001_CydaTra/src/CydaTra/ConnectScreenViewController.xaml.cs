/*
 * Shows a connect screen for one device and fires OnConnect once that device reports itself
 * connected, either at load or later through a device-status notification. The constructor
 * subscribes to status changes and builds the illustration, and each notification is handed to the
 * UI thread before DeviceStatusChanged inspects it. ImageName picks the illustration: a looping
 * Lottie animation when a matching JSON resource exists, otherwise a NamedImage.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ViewKit;
using NORSANEX;
using LottieSharp.WPF;
using NORSANEX.Notifications;

namespace CydaTra
{
	public partial class ConnectScreenViewController : ViewController
	{
		static ConnectScreenViewController()
		{
			// Runs in the static constructor, so it happens once, before any instance uses the
			// [BetterDP.DP] properties below.
			BetterDP.DP.InitializeProperties(typeof(ConnectScreenViewController)
			);
		}

		[BetterDP.DP]
		public bool Loading {
			get { return this.Get(false); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public string Title {
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public string Subtitle {
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public Action OnRefresh {
			get { return this.Get<Action>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public Action OnConnect {
			get { return this.Get<Action>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public string ImageName {
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		UIElement ImageView {
			get { return this.Get<UIElement>(); }
			set { this.Set(value); }
		}

		[BetterDP.DP]
		public bool Transparent {
			get { return this.Get(false); }
			set { this.Set(value); }
		}

		public Device Device { get; set; }
		
		GenericObserver Observer { get; set; }
		
		public ConnectScreenViewController() : this(null) { }
		
		public ConnectScreenViewController(Device device)
		{
			this.Device = device;
			// Dispatcher.Invoke makes the handler, which may fire OnConnect, run on the UI thread
			// whatever thread posts the notification.
			this.Observer = new GenericObserver(n => Application.Current.Dispatcher.Invoke(() => this.DeviceStatusChanged(n)), DeviceManager.NotificationDeviceStatusChanged);
			this.InitializeComponent();
			// Builds the image for the current ImageName; later changes are picked up in
			// OnPropertyChanged.
			this.UpdateImage();
		}
		
		protected override void ViewDidLoad()
		{
			base.ViewDidLoad();
			
			// If the device is already connected here, it assume it's connected to wifi already and skip the connection check
			if (this.Device?.status() == Device.Status.Connected)
				this.OnConnect?.Invoke();
		}
		
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property.Name == nameof(ImageName))
				this.UpdateImage();
			base.OnPropertyChanged(e);
		}
		
		void Refresh(object sender, RoutedEventArgs e) => this.OnRefresh?.Invoke();
		
		void DeviceStatusChanged(Notification notification)
		{
			// The device comes from the sender, or failing that from the info entry under
			// NotificationInfoKeyDevice; other devices and statuses are ignored.
			var device = (notification.Sender as Device) ?? notification.Infos.ValueOrNull(DeviceManager.NotificationInfoKeyDevice)?.ConvertToType<Device>();
			if (device == null)
				return;
			if (device.uid() == this.Device?.uid() && device.status() == Device.Status.Connected)
				OnConnect?.Invoke();
		}
		
		void UpdateImage()
		{
			// Any exception while building the animation falls back to a static NamedImage, or to
			// no image when ImageName is null.
			try
			{
				this.UpdateImageInternal();
			}
			catch
			{
				var name = this.ImageName;
				if (name == null)
					this.ImageView = null;
				else
					this.ImageView = new NamedImage { ImageName = name };
			}
		}
		
		void UpdateImageInternal()
		{
			var name = this.ImageName;
			if (name == null)
				this.ImageView = null;
			else
			{
				// For example, ImageName "WizardAttention-iPad" looks up a
				// WizardAttention-iPad.json resource; a null path means a static image is used
				// instead.
				var json = Bundle.Main.PathForResource(this.ImageName, "json");
				if (json != null)
				{
					try
					{
						// RepeatCount -1 with RepeatMode.Restart keeps the animation looping from
						// its start.
						this.ImageView = new LottieAnimationView { FileName = json, Repeat = RepeatMode.Restart, RepeatCount = -1 };
						(this.ImageView as LottieAnimationView).PlayAnimation();
					}
					catch
					{
						this.ImageView = new NamedImage { ImageName = name };
					}
				}
				else
					this.ImageView = new NamedImage { ImageName = name };
			}
		}
	}
}
