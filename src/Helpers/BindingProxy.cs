/*
 * A Freezable that holds any object in its Data dependency property; CreateInstanceCore returns a
 * new BindingProxy, which every Freezable subclass must supply for cloning.
 */
using System.Windows;

namespace EasyFirewall.Helpers
{
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
