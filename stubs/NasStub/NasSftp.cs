/// <summary>
/// Stand-in for the NAS's sftp.cgi (act=get, act=set): the SFTP service's on/off flag and its port.
/// </summary>
static class NasSftp
{
    public static bool Enabled = true;
    public static int Port = 22;

    public static void Map(WebApplication app)
    {
        app.Map("/portal/apis/services/sftp.cgi", async (HttpRequest request) =>
        {
            var fields = await Stub.Fields(request);
            if (!NasLogin.IsLoggedIn(fields.GetValueOrDefault("sid")))
            {
                return Stub.Fail(5000, "session timeout");
            }
            switch (fields.GetValueOrDefault("act"))
            {
                case "get":
                    return Results.Json(new { success = true, enable = Enabled, port = Port });
                case "set":
                    if (!bool.TryParse(fields.GetValueOrDefault("enable"), out bool enable)
                        || !int.TryParse(fields.GetValueOrDefault("port"), out int port) || port < 1 || port > 65535)
                    {
                        return Stub.Fail(5100, "invalid enable or port");
                    }
                    Enabled = enable;
                    Port = port;
                    return Results.Json(new { success = true });
                default:
                    return Stub.Fail(5100, "unknown act");
            }
        });
    }
}
