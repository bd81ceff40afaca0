using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MapService;

/// <summary> Starts the stand-in map service on 127.0.0.1 (a free port) with a made-up key and a small data folder. </summary>
internal sealed class StandIn : IDisposable
{
    public readonly string Key = Guid.NewGuid().ToString("N");
    public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "mapservice-" + Guid.NewGuid().ToString("N"));
    public readonly MapServiceHost Host;

    public StandIn(double sessionSeconds = 3600)
    {
        Write("generation/id.txt", "7");
        Write("generation/7/mtx&tf=3dv3.txt", "12");
        Write("session/capabilities.txt", "imagery\nmodels");
        Write("configuration/en-us.json", "{\"data\":{\"echo\":\"{serviceBase}/files/echo/{name}.txt\"}}");
        Write("files/echo/hello.txt", "hello");

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Host = new MapServiceHost(port, new[] { Key }, DataFolder, TimeSpan.FromSeconds(sessionSeconds));
        Host.Start();
    }

    public string Base => Host.BaseAddress.GetLeftPart(UriPartial.Authority);

    /// <summary> A bootstrap configuration like SessionInitializer's, with the stand-in as every host. </summary>
    public ConfigurationStore Configuration(bool remote = false) => ConfigurationReader.Parse(
        "{\"generation\":{\"id\":\"" + Base + "/tiles/gen\",\"specific\":\"" + Base + "/tiles/imggen?g={genId}&imagetype={generationType}&n=z{&{attkey}={attval}}\"}," +
        "\"logging\":{\"session\":\"" + Base + MapServiceHost.SignInPath + "?entry={entry}&group={group}&name={product}&version={version}&auth={credentials}\"}" +
        (remote ? ",\"configuration\":\"" + Base + "/REST/V1/MapControlConfiguration/unity/1.0.4.0?environment=prod&mkt={market}&region={region}\"" : "") + "}");

    private void Write(string relative, string text)
    {
        string file = Path.Combine(DataFolder, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(DataFolder, true);
    }
}
