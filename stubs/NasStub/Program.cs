// Stand-in, not the real servers: one small program that plays the NAS (its web API on http) and the
// services the suite talks to over https (the Cloud-ID lookup, the Orbweb account and wake-up service)
// and the LiveUpdate server, each doing the work on its own state, for tests and tries on this machine.
// Options: --HttpPort (18080), --HttpsPort (443), --Cert (/etc/nasstub/stub.pfx, made by stubs/setup.sh),
// --Root (the folder the NAS's files live in; a new temporary folder when not given).
using System.Net;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var config = builder.Configuration;
int httpPort = int.Parse(config["HttpPort"] ?? "18080");
int httpsPort = int.Parse(config["HttpsPort"] ?? "443");
string certPath = config["Cert"] ?? "/etc/nasstub/stub.pfx";
Stub.HttpPort = httpPort;
Stub.Root = config["Root"] ?? Directory.CreateTempSubdirectory("nasstub").FullName;

builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, httpPort);
    if (File.Exists(certPath))
    {
        kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certPath, ""));
    }
});

var app = builder.Build();
NasLogin.Map(app);
NasFiles.Map(app);
LiveUpdateServer.Map(app);
NasFileExplorer.Map(app);
NasSftp.Map(app);
NasEzRouter.Map(app);
NasCloudId.Map(app);
NasWow.Map(app);
CloudIdLookup.Map(app);
Orbweb.Map(app);
app.Run();

/// <summary>
/// What every part of the stand-in shares.
/// </summary>
static class Stub
{
    public static int HttpPort;
    public static string Root;

    /// <summary>
    /// The form fields of a POST together with the query string, as the NAS's CGIs read them.
    /// </summary>
    public static async Task<Dictionary<string, string>> Fields(HttpRequest request)
    {
        var fields = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
        if (request.HasFormContentType)
        {
            foreach (var f in await request.ReadFormAsync())
            {
                fields[f.Key] = f.Value.ToString();
            }
        }
        return fields;
    }

    public static IResult Fail(int errorCode, string message) =>
        Results.Json(new Dictionary<string, object> { ["success"] = false, ["error_code"] = errorCode, ["error_msg"] = message });
}
