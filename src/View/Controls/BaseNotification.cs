using AbNotification.Interface;
using System.Windows.Controls;
using System.Windows;
using System;

namespace EasyFirewall.View.Controls
{
    /// <summary>
    /// Base class for notification controls. It supplies the title and button visibility flags, and
    /// both buttons are shown by default.
    /// </summary>
    public class BaseNotification : UserControl, ICustomNotification
    {
        /// <summary>
        /// Exposes the control itself, so ICustomNotification consumers can host it directly.
        /// </summary>
        public UserControl UserControl => this;

        /// <summary>The close event.</summary>
        public event EventHandler Close;
        /// <summary>Determines if the configure button should be shown.</summary>
        public bool ShowConfigureButton
        {
            // XAML and bindings set the dependency property directly and bypass this wrapper. Any
            // logic added to the setter will not run for them; it belongs in a property-changed
            // callback.
            get { return (bool)GetValue(ShowConfigureButtonProperty); }
            set { SetValue(ShowConfigureButtonProperty, value); }
        }

        /// <summary>Defines if the configure button should be shown.</summary>
        public static readonly DependencyProperty ShowConfigureButtonProperty = DependencyProperty.Register(
            "ShowConfigureButton", typeof(bool), typeof(BaseNotification), new PropertyMetadata(true));

        /// <summary>Determines if the more info button should be shown.</summary>
        public bool ShowMoreInfoButton
        {
            // Defaults to true, like ShowConfigureButton.
            get { return (bool)GetValue(ShowMoreInfoButtonProperty); }
            set { SetValue(ShowMoreInfoButtonProperty, value); }
        }

        /// <summary>Defines if the more info button should be shown.</summary>
        public static readonly DependencyProperty ShowMoreInfoButtonProperty = DependencyProperty.Register(
            nameof(ShowMoreInfoButton), typeof(bool), typeof(BaseNotification), new PropertyMetadata(true));

        /// <summary>Defines the Title</summary>
        public string Title
        {
            // Defaults to an empty string rather than null.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>Title property definition</summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(BaseNotification), new PropertyMetadata(string.Empty));
    }
}
