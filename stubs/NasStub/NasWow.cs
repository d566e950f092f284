/// <summary>
/// Stand-in for the NAS's wow.cgi (act=get): the Orbweb account the NAS's wake-on-WAN is bound to and the NAS's
/// device on it (see Orbweb).
/// </summary>
static class NasWow
{
    public static void Map(WebApplication app)
    {
        app.Map("/portal/apis/settings/wow.cgi", async (HttpRequest request) =>
        {
            var fields = await Stub.Fields(request);
            if (!NasLogin.IsLoggedIn(fields.GetValueOrDefault("sid")))
            {
                return Stub.Fail(5000, "session timeout");
            }
            if (fields.GetValueOrDefault("act") != "get")
            {
                return Stub.Fail(5100, "unknown act");
            }
            return Results.Json(new
            {
                success = true,
                username = Orbweb.Username,
                password = Orbweb.Password,
                display = Orbweb.NasDevice.display,
                device_id = Orbweb.NasDevice.pk
            });
        });
    }
}
