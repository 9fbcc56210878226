using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ViewKit
{
    /// <summary>
    /// A view with a life cycle: ViewDidLoad once when first loaded, then ViewDidAppear and
    /// ViewDidDisappear each time it becomes visible or hidden. Appearance follows the system.
    /// </summary>
    public class ViewController : UserControl
    {
        private static readonly ConcurrentDictionary<(Type, string), DependencyProperty> PropertiesByName = new ConcurrentDictionary<(Type, string), DependencyProperty>();

        /// <summary>
        /// WPF's own lookup of a registered property by name on a type and its base types; unlike
        /// the public descriptors it also finds properties whose accessors are not public.
        /// </summary>
        private static readonly Func<string, Type, DependencyProperty> RegisteredProperty = (Func<string, Type, DependencyProperty>)Delegate.CreateDelegate(
            typeof(Func<string, Type, DependencyProperty>), typeof(DependencyProperty).GetMethod("FromName", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string), typeof(Type) }, null));

        public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(nameof(Appearance), typeof(VisualAppearance), typeof(ViewController),
            new PropertyMetadata(VisualAppearance.Aqua));

        public VisualAppearance Appearance
        {
            get { return (VisualAppearance)GetValue(AppearanceProperty); }
            set { SetValue(AppearanceProperty, value); }
        }

        private bool DidLoad;

        public ViewController()
        {
            Loaded += (sender, e) =>
            {
                ViewKit.Appearance.Shared.CurrentVisualAppearanceChanged += AppearanceChanged;
                UpdateAppearance();
                LoadIfNeeded();
            };
            Unloaded += (sender, e) => ViewKit.Appearance.Shared.CurrentVisualAppearanceChanged -= AppearanceChanged;
            IsVisibleChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                {
                    LoadIfNeeded();
                    ViewDidAppear();
                }
                else
                {
                    ViewDidDisappear();
                }
            };
        }

        protected virtual void ViewDidLoad()
        {
        }

        protected virtual void ViewDidAppear()
        {
        }

        protected virtual void ViewDidDisappear()
        {
        }

        private void LoadIfNeeded()
        {
            if (!DidLoad)
            {
                DidLoad = true;
                ViewDidLoad();
            }
        }

        private void AppearanceChanged()
        {
            Dispatcher.BeginInvoke(new Action(UpdateAppearance));
        }

        private void UpdateAppearance()
        {
            SetCurrentValue(AppearanceProperty, ViewKit.Appearance.Shared.CurrentVisualAppearance);
        }

        #region Dependency properties by name

        /// <summary>
        /// Value of the dependency property registered under the caller's name.
        /// </summary>
        public T Get<T>([CallerMemberName] string name = "")
        {
            return (T)GetValue(PropertyNamed(name));
        }

        /// <summary>
        /// Like Get, but defaultValue while the property has never been given a value.
        /// </summary>
        public T Get<T>(T defaultValue, [CallerMemberName] string name = "")
        {
            var property = PropertyNamed(name);
            if (DependencyPropertyHelper.GetValueSource(this, property).BaseValueSource == BaseValueSource.Default)
            {
                return defaultValue;
            }
            return (T)GetValue(property);
        }

        public void Set<T>(T value, [CallerMemberName] string name = "")
        {
            SetValue(PropertyNamed(name), value);
        }

        private DependencyProperty PropertyNamed(string name)
        {
            var type = GetType();
            return PropertiesByName.GetOrAdd((type, name), key =>
                RegisteredProperty(key.Item2, key.Item1) ?? throw new ArgumentException($"{key.Item1.Name} has no dependency property named {key.Item2}", nameof(name)));
        }

        #endregion
    }
}
