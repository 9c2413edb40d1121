/*
 * Starts the shared MAUI app on iOS by delegating to MauiProgram.
 */
using Foundation;

namespace Elbenor;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
