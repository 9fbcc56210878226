using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DevKit.About
{
    /// <summary>
    /// The About window: the program's name, version and copyright. One window is reused.
    /// </summary>
    public class AboutWindowController
    {
        public static AboutWindowController Shared { get; } = new AboutWindowController();

        Window Window;

        public void Show()
        {
            // A closed WPF window cannot be shown again and is no longer loaded, so a new one is
            // built then; an open window is only shown again and activated.
            if (Window == null || !Window.IsLoaded)
                Window = CreateWindow();
            Window.Show();
            Window.Activate();
        }

        static Window CreateWindow()
        {
            // Falls back to this assembly when there is no entry assembly.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var name = assembly.GetName();
            var copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;

            var panel = new StackPanel { Margin = new Thickness(32, 24, 32, 24) };
            panel.Children.Add(new TextBlock { Text = name.Name, FontSize = 20, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = name.Version.ToString(), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0) });
            if (!string.IsNullOrEmpty(copyright))
                panel.Children.Add(new TextBlock { Text = copyright, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0) });

            return new Window
            {
                Title = name.Name,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
        }
    }
}
