using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ViewKit
{
    /// <summary>
    /// An explanatory note under a setting: an icon for its DisplayStyle, the Info text, an
    /// optional second text (Info2) and, when someone listens to OnLinkClick, a help link.
    /// </summary>
    public class InfoViewController : ViewController
    {
        public enum DisplayStyles
        {
            Information,
            Disabled,
            Error
        }

        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register(nameof(Info), typeof(string), typeof(InfoViewController), new PropertyMetadata(null));
        public static readonly DependencyProperty Info2Property = DependencyProperty.Register(nameof(Info2), typeof(string), typeof(InfoViewController), new PropertyMetadata(null));
        public static readonly DependencyProperty DisplayStyleProperty = DependencyProperty.Register(nameof(DisplayStyle), typeof(DisplayStyles), typeof(InfoViewController), new PropertyMetadata(DisplayStyles.Information));

        private readonly System.Windows.Controls.Image Icon = new System.Windows.Controls.Image { Width = 16, Height = 16, Margin = new Thickness(0, 1, 6, 0), VerticalAlignment = VerticalAlignment.Top };
        private readonly TextBlock InfoText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock Info2Text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBlock LinkText = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
        private Action LinkClick;

        public InfoViewController()
        {
            var link = new Hyperlink(new Run(LocalizationManager.Shared.Localize("LearnMore_UserAction")));
            link.Click += (sender, e) => LinkClick?.Invoke();
            LinkText.Inlines.Add(link);

            var texts = new StackPanel();
            texts.Children.Add(InfoText);
            texts.Children.Add(Info2Text);
            texts.Children.Add(LinkText);
            var panel = new DockPanel { Margin = new Thickness(0, 8, 0, 8) };
            DockPanel.SetDock(Icon, Dock.Left);
            panel.Children.Add(Icon);
            panel.Children.Add(texts);
            Content = panel;
            Update();
        }

        public string Info
        {
            get { return (string)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        public string Info2
        {
            get { return (string)GetValue(Info2Property); }
            set { SetValue(Info2Property, value); }
        }

        public DisplayStyles DisplayStyle
        {
            get { return (DisplayStyles)GetValue(DisplayStyleProperty); }
            set { SetValue(DisplayStyleProperty, value); }
        }

        public event Action OnLinkClick
        {
            add { LinkClick += value; Update(); }
            remove { LinkClick -= value; Update(); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == InfoProperty || e.Property == Info2Property || e.Property == DisplayStyleProperty || e.Property == AppearanceProperty)
            {
                Update();
            }
        }

        private void Update()
        {
            InfoText.Text = Info;
            Info2Text.Text = Info2;
            Info2Text.Visibility = string.IsNullOrEmpty(Info2) ? Visibility.Collapsed : Visibility.Visible;
            LinkText.Visibility = LinkClick == null ? Visibility.Collapsed : Visibility.Visible;
            Icon.Source = Image.ImageNamed(DisplayStyle == DisplayStyles.Error ? "StatusError" : "StatusInfo", 16);
            Icon.Opacity = DisplayStyle == DisplayStyles.Disabled ? 0.4 : 1;
            var color = DisplayStyle == DisplayStyles.Error ? Colors.PredefinedColor.Red
                : DisplayStyle == DisplayStyles.Disabled ? Colors.PredefinedColor.SecondaryLabel : Colors.PredefinedColor.Label;
            InfoText.Foreground = Colors.Color(color, Appearance);
            Info2Text.Foreground = InfoText.Foreground;
        }
    }
}
