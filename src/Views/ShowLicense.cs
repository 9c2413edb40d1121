/*
 * Displays a bundled license text each time the page appears. The title joins the license's Name
 * and Author, and the text is read from the embedded resource named by LicenseFile.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Elbenor.Models;

namespace Elbenor.Views;

[SuppressMessage("ReSharper", "UsageOfDefaultStructEquality")]
public partial class ShowLicense : ContentPage
{
    private readonly License _license;

    public ShowLicense(License license)
    {
        InitializeComponent();

        _license = license;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        Title = _license.Name + " (" + _license.Author + ")";

        var assembly = typeof(ShowLicense).GetTypeInfo().Assembly;

        // An empty LicenseFile or an unknown resource name leaves LabelLicense unchanged.
        if (!string.IsNullOrEmpty(_license.LicenseFile))
        {
            var fileStream = assembly.GetManifestResourceStream(_license.LicenseFile);
            if (fileStream != null)
            {
                // Disposing the reader also disposes the resource stream.
                using (var reader = new StreamReader(fileStream))
                {
                    var licenseText = reader.ReadToEnd();
                    LabelLicense.Text = licenseText;
                }
            }
        }
    }
}
