/*
 * Shows the image named by ImageName, as a Lottie animation when one applies and as a static image
 * otherwise. The control collapses itself when no name is set or nothing can be found. Changing
 * ImageName calls Update, which asks View for an element. View tries ViewInternal first.
 * ViewInternal picks a transition, loop or one-shot animation from LottieHelper, and falls back to
 * ViewKit.Image. LastImageName carries the previously shown name into the next lookup. A finished
 * transition clears LastImageName and calls Update again, so the current name is then resolved
 * with no previous name.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ViewKit;
using BetterDP;
using LottieSharp.WPF;

namespace CydaTra
{
	public partial class LottieViewController: ViewController
	{
		static LottieViewController()
		{
			DP.InitializeProperties(typeof(LottieViewController));
		}

		public LottieViewController()
		{
			InitializeComponent();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Other property changes are ignored; a reassignment with an equal string does not
			// rebuild the view.
			if (e.Property.Name == nameof(ImageName))
			{
				string old = e.OldValue as string;
				string @new = e.NewValue as string;
				if (old != @new)
				{
					Update();
				}
			}
		}

		private void Update()
		{
			FrameworkElement view = null;

			string name = this.ImageName;
			if (!string.IsNullOrEmpty(name))
			{
				view = View(name);
			}

			// A null view covers both an empty name and a name with neither an animation nor an
			// image.
			if (view == null)
			{
				this.ContentPresenter.Content = null;
				this.Visibility = Visibility.Collapsed;
				return;
			}

			this.Visibility = Visibility.Visible;

			// Stretching lets the animation or image fill the ContentPresenter instead of keeping
			// its natural size.
			view.HorizontalAlignment = HorizontalAlignment.Stretch;
			view.VerticalAlignment = VerticalAlignment.Stretch;

			this.ContentPresenter.Content = view;
		}

		private FrameworkElement View(string name)
		{
			// Any exception from the Lottie path is swallowed here, and the static image lookup
			// below is used instead.
			try
			{
				return ViewInternal(name);
			}
			catch
			{
			}
			var img = ViewKit.Image.ImageNamed(name);
			if (img == null)
			{
				return null;
			}
			return new System.Windows.Controls.Image()
			{
				Source = img
			};
		}

		private FrameworkElement ViewInternal(string name)
		{
			// The previous name is passed in, so the same target name can resolve to different
			// animations depending on what was shown before it.
			LottieHelper.LottieInfo lottieInfo = LottieHelper.GetLottieInfo(name, this.LastImageName, this.Appearance);
			bool allowLottieAnimations = !Properties.Settings.Default.disableLottieAnimations;

			try
			{
				if (allowLottieAnimations && lottieInfo != null && lottieInfo.Type == LottieHelper.LottieInfo.LottieInfoType.Transition)
				{
					var transitionView = LottieHelper.CreateLottieAnimationView(lottieInfo.File);
					if (transitionView != null)
					{
						// Every animation kind starts playing 500 ms after its view is returned,
						// not immediately.
						DispatcherTimerHelper.Once(TimeSpan.FromMilliseconds(500), () =>
						{
							LottieHelper.Play(transitionView, false, () =>
							{
								// LastImageName is deliberately not set for transitions; clearing
								// it before Update makes the next lookup treat the name as having
								// no predecessor.
								this.LastImageName = null;
								this.Update();
							});

						});
						return transitionView;
					}
				}
				else if (allowLottieAnimations && lottieInfo != null && lottieInfo.Type == LottieHelper.LottieInfo.LottieInfoType.Loop)
				{
					var loopView = LottieHelper.CreateLottieAnimationView(lottieInfo.File);
					if (loopView != null)
					{
						DispatcherTimerHelper.Once(TimeSpan.FromMilliseconds(500), () =>
						{
							LottieHelper.Play(loopView, true);

						});
						// Loops and one-shots record the name, so a later change can select a
						// transition from it.
						this.LastImageName = name;
						return loopView;
					}
				}
				else if (allowLottieAnimations && lottieInfo != null && lottieInfo.Type == LottieHelper.LottieInfo.LottieInfoType.Oneshot)
				{
					var view = LottieHelper.CreateLottieAnimationView(lottieInfo.File);
					if (view != null)
					{
						DispatcherTimerHelper.Once(TimeSpan.FromMilliseconds(500), () =>
						{
							LottieHelper.Play(view, false);

						});
						this.LastImageName = name;
						return view;
					}
				}
			}
			catch
			{

			}


			// This fallback is reached when animations are disabled in settings, when no info
			// matches, or when creating the animation view returns null.
			var img = ViewKit.Image.ImageNamed(name);
			if (img == null)
			{
				return null;
			}
			return new System.Windows.Controls.Image()
			{
				Source = img
			};
		}

		[DP] public string ImageName
		{
			get { return this.Get<string>(); }
			set { this.Set(value); }
		}
		/// <summary>
		/// Keeps only the last name shown as a loop or one-shot animation, and is cleared once a
		/// transition finishes.
		/// </summary>
		private string LastImageName { get; set; } = null;
	}
}
