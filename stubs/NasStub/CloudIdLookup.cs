/// <summary>
/// Stand-in for the Cloud-ID lookup service (https nasapi.example/test/ez_connect/{id}): it knows one NAS, this
/// stand-in's, under CloudID, and answers with its addresses and ports (the stand-in's own); any other ID is not found (error 61).
/// </summary>
static class CloudIdLookup
{
    public const string CloudID = "stubnas";
    public static void Map(WebApplication app)
    {
        // the NAS's routes answer on the stand-in's https port too (the certificate names 127.0.0.1)
        int httpsPort = int.Parse(app.Configuration["HttpsPort"] ?? "443");
        app.MapGet("/test/ez_connect/{id}", (string id) =>
        {
            if (!string.Equals(id, CloudID, StringComparison.OrdinalIgnoreCase))
            {
                return Stub.Fail(61, "cloud id not exist");
            }
            return Results.Json(new
            {
                success = true,
                infos = new
                {
                    lan_ip = new[] { new { ip = "127.0.0.1", mask = "255.0.0.0" } },
                    wan_ip = "127.0.0.1",
                    hostname = "NasStub",
                    last_keep_time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    uptime = (int)(DateTime.UtcNow - Started).TotalSeconds,
                    p2p_sid = "",
                    adm_http = Stub.HttpPort,
                    adm_https = httpsPort,
                    ez_connect = true,
                    wanip_access = true,
                    p2p_access = false,
                    p2p_reg_port = 0
                },
                p2p_client_infos = new { ip = "127.0.0.1", timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), auth = "" }
            });
        }).RequireHost("nasapi.example");
    }

    static readonly DateTime Started = DateTime.UtcNow;
}
