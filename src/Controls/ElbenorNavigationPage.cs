/*
 * Navigation page that gives itself a fixed bar logo as its icon and exposes a bindable ShowIcon
 * flag.
 */
using Microsoft.Maui.Controls;

namespace Elbenor.Controls;

public class ElbenorNavigationPage : NavigationPage
{
    public ElbenorNavigationPage(Page root) : base(root)
    {
        IconImageSource = "bar_logo.png";
        ShowIcon = true;
    }

    public bool ShowIcon
    {
        get => (bool)GetValue(ShowIconProperty);
        set => SetValue(ShowIconProperty, value);
    }

    /// <summary>
    /// The registered default is false, but the constructor sets true, so each new page starts with
    /// the icon shown.
    /// </summary>
    public static readonly BindableProperty ShowIconProperty = BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(ElbenorNavigationPage), false, BindingMode.TwoWay);
}
