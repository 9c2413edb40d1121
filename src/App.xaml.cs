/*
 * Builds the app's root navigation page and offers static helpers that other code calls for
 * full-screen mode, loading dialogs and toasts. The constructor hands the root page's navigation
 * to ServiceHelper. OnStart asks the content controller to refresh slider images, then awaits the
 * push permission check. Loading dialogs go through Acr.UserDialogs, and the cancellable one is
 * kept in a static field so that a later call with isRunning false can close it.
 */
using Acr.UserDialogs;
using AndroidX.Core.View;
using Elbenor.Controller;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using AndroidApp = Android.App;

namespace Elbenor;

public partial class App : Application
{
    /// <summary>The cancellable loading dialog, which HideLoading does not reach.</summary>
    private static IProgressDialog? _cancelLoading;

    public App()
    {
        InitializeComponent();

        // ServiceHelper takes its Navigation from this page, so the page has to be set first.
        this.MainPage = new Controls.ElbenorNavigationPage(new Views.MainPage());

        ServiceHelper.InitializeNavigation(this.MainPage.Navigation);
    }

    protected override async void OnStart()
    {
        base.OnStart();
        ServiceHelper.GetService<IContentController>().UpdateSliderImages();
        await PushService.CheckPermission();
    }

    public static void SetFullScreen(bool fullScreenMode)
    {
        SetFullScreenAndroid(fullScreenMode);
    }

    private static void SetFullScreenAndroid(bool fullScreenMode)
    {
        var activity = Platform.CurrentActivity;
        if (activity == null || activity.Window == null)
            return;

        // Passing the inverse lets content draw behind the status and navigation bars in
        // full-screen mode, and restores the normal insets otherwise.
        WindowCompat.SetDecorFitsSystemWindows(activity.Window, !fullScreenMode);

        var controller = WindowCompat.GetInsetsController(activity.Window, activity.Window.DecorView);
        var systemBars = WindowInsetsCompat.Type.StatusBars() | WindowInsetsCompat.Type.NavigationBars();

        if (fullScreenMode)
        {
            // Hidden bars come back briefly when the user swipes from a screen edge.
            controller.SystemBarsBehavior = AndroidX.Core.View.WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
            controller.Hide(systemBars);
        }
        else
        {
            controller.Show(systemBars);
        }
    }

    public static void ShowLoading(bool isRunning, string displayText = "Lade...", bool isCancel = false)
    {
        if (isRunning)
        {
            if (isCancel)
            {
                _cancelLoading = UserDialogs.Instance.Loading(displayText, async () =>
                {
                    // This only pops when more than one page is on the modal stack, so a lone
                    // modal page stays.
                    if (Application.Current?.MainPage?.Navigation.ModalStack.Count > 1)
                    {
                        _ = await Application.Current.MainPage.Navigation.PopModalAsync();
                    }

                    _cancelLoading?.Hide();
                }, default!, true);
            }
            else
            {
                UserDialogs.Instance.ShowLoading(displayText);
            }
        }
        else
        {
            // Both dialogs are hidden because the caller does not say which kind is open.
            _cancelLoading?.Hide();
            UserDialogs.Instance.HideLoading();
        }
    }

    public static void ShowToast(string message, ToastDuration toastDuration, ToastType toastType = ToastType.Info)
    {
        // Short maps to 1.5 seconds and any other duration to 3 seconds, and Info keeps the
        // library's default background.
        var config = new ToastConfig(message)
        {
            Duration = toastDuration == ToastDuration.Short ? TimeSpan.FromSeconds(1.5) : TimeSpan.FromSeconds(3),
            Position = ToastPosition.Top
        };

        if (toastType == ToastType.Error)
        {
            config.BackgroundColor = System.Drawing.Color.Red;
        }
        else if (toastType == ToastType.Success)
        {
            config.BackgroundColor = System.Drawing.Color.ForestGreen;
        }

        UserDialogs.Instance.Toast(config);
    }
}
