/*
 * Abstract base for toolbar controls. It declares dependency properties for image, title, button
 * text, command, command parameter, a border flag and a click handler, and leaves the concrete
 * Button to each subclass. Setting Click moves the handler onto that Button's Click event through
 * the property-changed callback, removing the previous handler first.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace NORSANEX.UICustom
{
    public abstract class ToolbarItem : UserControl
    {
        #region DependencyProperties
        public static DependencyProperty ImageProperty = DependencyProperty.Register("Image",
            typeof(ImageSource),
            typeof(ToolbarItem),
            new PropertyMetadata(null));

        /// <summary>
        /// Title and ButtonText default to an empty string rather than null.
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string),
            typeof(ToolbarItem),
            new PropertyMetadata(string.Empty));

        public static DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText",
            typeof(string),
            typeof(ToolbarItem),
            new PropertyMetadata(string.Empty));

        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command",
            typeof(RoutedCommand),
            typeof(ToolbarItem),
            new PropertyMetadata(null));

        public static DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter",
            typeof(object),
            typeof(ToolbarItem),
            new PropertyMetadata(null));

        /// <summary>
        /// Items are bordered unless this is set to false.
        /// </summary>
        public static DependencyProperty BorderedProperty = DependencyProperty.Register("Bordered",
            typeof(bool),
            typeof(ToolbarItem),
            new PropertyMetadata(true));

        /// <summary>
        /// Changing the value replaces the earlier handler on Button.Click with the new one.
        /// </summary>
        public static DependencyProperty ClickProperty = DependencyProperty.Register("Click",
            typeof(RoutedEventHandler),
            typeof(ToolbarItem),
            new PropertyMetadata(null, (o, e) =>
            {
                // Returns without touching any event when o is not a ToolbarItem or its Button is
                // null at the time of the change; removing a handler that was never added has no
                // effect on the event.
                var toolbarItem = o as ToolbarItem;

                if (toolbarItem == null || toolbarItem.Button == null)
                {
                    return;
                }

                // The old handler comes off before the new one goes on, so switching Click from A
                // to B leaves only B attached from this property.
                if(e.OldValue != null)
                {
                    toolbarItem.Button.Click -= (e.OldValue as RoutedEventHandler);
                }

                if(e.NewValue != null)
                {
                    toolbarItem.Button.Click += (e.NewValue as RoutedEventHandler);
                }
            }));
        #endregion // DependencyProperties

        /// <summary>
        /// Subclasses supply the button that Click is wired to; it has to be non-null when Click
        /// changes for the handler to attach.
        /// </summary>
        public abstract Button Button
        {
            get;
        }

        #region Public Properties

        public ImageSource Image
        {
            get
            {
                return (ImageSource)GetValue(ImageProperty);
            }

            set
            {
                SetValue(ImageProperty, value);
            }
        }

        public string ButtonText
        {
            get
            {
                return (string)GetValue(ButtonTextProperty);
            }

            set
            {
                SetValue(ButtonTextProperty, value);
            }
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Stored only; nothing in this class connects Command or CommandParameter to the button.
        /// </summary>
        public RoutedCommand Command
        {
            get
            {
                return (RoutedCommand)GetValue(CommandProperty);
            }

            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }

            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        public bool Bordered
        {
            get
            {
                return (bool)GetValue(BorderedProperty);
            }

            set
            {
                SetValue(BorderedProperty, value);
            }
        }

        /// <summary>
        /// Assigning here, rather than subscribing to Button.Click directly, goes through the
        /// change callback that moves the handler over.
        /// </summary>
        public RoutedEventHandler Click
        {
            get
            {
                return (RoutedEventHandler)GetValue(ClickProperty);
            }

            set
            {
                SetValue(ClickProperty, value);
            }
        }

        #endregion // Public Properties
    }
}
