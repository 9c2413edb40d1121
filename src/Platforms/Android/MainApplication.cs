using Android.App;
using Android.Runtime;

namespace Elbenor;

/// <summary>
/// Android creates this application first; it builds the app through the shared MauiProgram setup.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
