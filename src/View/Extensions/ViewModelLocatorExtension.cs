/*
 * XAML markup extension that returns a view model from a resolver installed through InitResolver.
 * The view model type comes from the Type argument. If Type is not given, it is derived from the
 * target element's type name. Calling ProvideValue before InitResolver throws
 * InvalidOperationException.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace EasyFirewall.View.Extensions;

[MarkupExtensionReturnType(typeof(object))]
public class ViewModelLocatorExtension : MarkupExtension
{
    internal static void InitResolver(Func<Type, object> resolver)
    {
        _getInstance = resolver;
    }

    public ViewModelLocatorExtension()
    {
    }

    public ViewModelLocatorExtension(Type type)
    {
        Type = type;
    }

    [ConstructorArgument("type")]
    public Type? Type { get; set; }

    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        Type? targetType = Type ?? ResolveViewModelTypeFromView(serviceProvider);
        if (targetType == null)
            return null;

        return _getInstance.Invoke(targetType);
    }

    private static Type? ResolveViewModelTypeFromView(IServiceProvider serviceProvider)
    {
        if (serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget provideValue)
        {
            // A target that is not a FrameworkElement throws rather than returning null.
            var view = provideValue.TargetObject as FrameworkElement
                ?? throw new InvalidOperationException("Target must inherit from FrameworkElement");
            return GetViewModelType(view);
        }
        return null;
    }

    private static Type? GetViewModelType(FrameworkElement view)
    {
        // Replaces every occurrence of "View", so App.View.MainView becomes
        // App.ViewModel.MainViewModel. Type.GetType returns null when that name is not found, and
        // ProvideValue then returns null.
        return Type.GetType(view.GetType().FullName!.Replace("View", "ViewModel"));
    }

    private static Func<Type, object> _getInstance = _ => throw new InvalidOperationException("IoC not initialized!");
}
