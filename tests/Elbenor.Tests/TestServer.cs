using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using ElbenorServer;
using Microsoft.AspNetCore.Builder;
using Device = Android.Host.Device;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elbenor.Tests;

/// <summary>
/// The server stand-in in-process on 127.0.0.1 with the tests' data (changed where a test needs
/// it), and phones with the app pointed at it.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly WebApplication _web;

    public TestServer(Action<JsonObject> change = null)
    {
        var folder = Directory.CreateTempSubdirectory("elbenor-server").FullName;
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData", "data.json")))!.AsObject();
        change?.Invoke(data);
        File.WriteAllText(Path.Combine(folder, "data.json"), data.ToJsonString());
        Directory.CreateSymbolicLink(Path.Combine(folder, "images"), Path.Combine(AppContext.BaseDirectory, "TestData", "images"));

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        App = new ServerApp(Path.Combine(folder, "data.json"));
        _web = App.Build("--urls", Url);
        _web.StartAsync().GetAwaiter().GetResult();
    }

    public ServerApp App { get; }

    public string Url { get; }

    /// <summary>What the app sent of one kind, e.g. "Notruf".</summary>
    public List<string> Records(string kind)
    {
        lock (App.Records)
            return App.Records.Where(r => r.StartsWith(kind, StringComparison.Ordinal)).ToList();
    }

    /// <summary>
    /// Boots a phone: a fresh install, or the app started again on the phone with that folder; a
    /// user waits for the menu.
    /// </summary>
    public Device Phone(string folder = null)
    {
        Environment.SetEnvironmentVariable("ELBENOR_SERVER_URL", Url);
        var phone = new Device(folder ?? Directory.CreateTempSubdirectory("elbenor-phone").FullName);
        phone.WaitFor("| Aktuelles");
        return phone;
    }

    /// <summary>A phone whose app has the user's login stored, started again so it uses it.</summary>
    public Device LoggedInPhone()
    {
        var folder = Directory.CreateTempSubdirectory("elbenor-phone").FullName;
        var settings = Phone(folder).Services.GetService(typeof(Services.ISettingService)) as Services.ISettingService;
        settings!.Username = "pilger";
        settings.Password = "wallfahrt2027";
        return Phone(folder);
    }

    public void Dispose() => _web.DisposeAsync().AsTask().GetAwaiter().GetResult();
}
