using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Elbenor.Controls;

public abstract class ElbenorContentPage : ContentPage
{

    private double _width;
    private double _height;
    private bool _isActivePage;

    public DisplayOrientation Orientation { get; set; }

    public bool IsActivePage => _isActivePage;

    /// <summary>
    /// Handler subscribes to the static display event until the page is taken off the navigation.
    /// </summary>
    protected ElbenorContentPage()
	{
        DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        Orientation = DeviceDisplay.MainDisplayInfo.Orientation;
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _isActivePage = true;
        // Stores size only; the layout is built right after, so building here too would run it
        // twice.
        CheckMeasurements(DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height, false);

        if (Orientation == DisplayOrientation.Landscape)
        {
            InitializeLandscapeUi();
    
        }
        else
        {
            InitializeUi();
 
        }
    }

    /// <summary>
    /// A page taken off the navigation has no parent: it lets go of the static display event, so
    /// it can be collected and no longer rebuilds on rotation.
    /// </summary>
    protected override void OnParentChanged()
    {
        base.OnParentChanged();
        if (Parent == null)
        {
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _isActivePage = false;
    }

    /// <summary>
    /// Rebuilds only on a real orientation change, not on every display change; this also runs
    /// while the page is not active.
    /// </summary>
    private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        if (Orientation != e.DisplayInfo.Orientation)
        {
            Orientation = e.DisplayInfo.Orientation;
            CheckMeasurements(e.DisplayInfo.Width, e.DisplayInfo.Height);
        }
    }

    private void CheckMeasurements(double width, double height, bool execute = true)
    {
        _height = height;
        _width = width;
        if (execute == false)
            return;

        if (Orientation == DisplayOrientation.Landscape)
        {
            InitializeLandscapeUi();
        }
        else
        {
            InitializeUi();
        }
    }

    /// <summary>
    /// Subclasses build their layout here for landscape or portrait.
    /// </summary>
    protected abstract void InitializeLandscapeUi();

    protected abstract void InitializeUi();
}
