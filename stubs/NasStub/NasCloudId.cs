/// <summary>
/// Stand-in for the NAS's cloudid.cgi (act=get_services_list): which of the NAS's services are on. It asks no
/// session, as CgiCtrl.GetServiceStateList sends none (it may ask a site it has not logged in to).
/// </summary>
static class NasCloudId
{
    public static void Map(WebApplication app)
    {
        app.Map("/portal/apis/settings/cloudid.cgi", async (HttpRequest request) =>
        {
            var fields = await Stub.Fields(request);
            if (fields.GetValueOrDefault("act") != "get_services_list")
            {
                return Stub.Fail(5100, "unknown act");
            }
            var services_list = new[]
            {
                new { tag = "adm_http", desc = "ADM HTTP", enable = true },
                new { tag = "adm_https", desc = "ADM HTTPS", enable = true },
                new { tag = "sftp", desc = "SFTP", enable = NasSftp.Enabled },
            };
            return Results.Json(new { success = true, services_list });
        });
    }
}
