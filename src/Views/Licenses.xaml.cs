/*
 * Shows a page listing third-party licenses grouped by license type. Each time the page appears it
 * builds one MIT group of License entries, each naming its license text file, and binds that
 * collection to the list. Selecting an entry opens a ShowLicense page for it on the navigation
 * stack.
 */
using System.Collections.ObjectModel;
using Elbenor.Models;
using Microsoft.Maui.Controls;
namespace Elbenor.Views;

public partial class Licenses
{
	public Licenses()
	{
		InitializeComponent();
	}

	// Called when the Page becomes visible
	protected override void OnAppearing()
	{
		base.OnAppearing();
		Title = "Lizenzen";

		// A new collection is built and assigned on every appearance, so returning from a detail
		// page replaces the list instead of adding duplicate groups.
		var lizensListe = new ObservableCollection<LicenseGroup>();

		// Entries are added in alphabetical order of their names, ignoring case.
		var mitGruppe = new LicenseGroup {Heading = "MIT License"};
		mitGruppe.Add(new License()
		{
			Name = "Acr.UserDialogs",
			Author = "Tobias Reimann",
			LicenseFile = "Elbenor.Licenses.Acr.UserDialogs.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "AutoMapper",
			Author = "Lena Hartwig",
			LicenseFile = "Elbenor.Licenses.AutoMapper.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "FFImageLoading.Maui",
			Author = "Jonas Feld, Clara Wendt",
			LicenseFile = "Elbenor.Licenses.FFImageLoading.Maui.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "Mapsui",
			Author = "Marten Vos",
			LicenseFile = "Elbenor.Licenses.Mapsui.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "Newtonsoft.Json",
			Author = "Oliver Brand",
			LicenseFile = "Elbenor.Licenses.Newtonsoft.Json.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "Refit",
			Author = "ReactiveUI",
			LicenseFile = "Elbenor.Licenses.Refit.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "sameerIOTApps.Plugin.SecureStorage",
			Author = "Rafael Imhof",
			LicenseFile = "Elbenor.Licenses.sameerIOTApps.Plugin.SecureStorage.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "Shiny",
			Author = "Tobias Reimann",
			LicenseFile = "Elbenor.Licenses.Shiny.txt"
		});
		mitGruppe.Add(new License()
		{
			Name = "sqlite-net",
			Author = "Peter M. Holm",
			LicenseFile = "Elbenor.Licenses.Sqlitenet.txt"
		});
		lizensListe.Add(mitGruppe);

		// The list is bound only after the group is complete.
		LicenseList.ItemsSource = lizensListe;
	}

	private async void LicenseList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		var lic = (License)e.SelectedItem;
		// if not item selected (e.g. because the user has tapped a group title)
		if(lic == null)
			return;

		// The selected License object is passed directly to the detail page's constructor.
		await Navigation.PushAsync(new ShowLicense(lic));
	}
}
