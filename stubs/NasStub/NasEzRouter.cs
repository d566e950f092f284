/// <summary>
/// Stand-in for the NAS's ezrouter.cgi: list_service lists the services the router may forward (a port is one
/// number or an "a-b" range); add_general takes port_list, "tag:port:tcp" entries joined by commas, as the ones
/// to forward: those are forwarded (an unknown tag is added as a new service), all others stop.
/// </summary>
static class NasEzRouter
{
    class Service
    {
        // properties, as System.Text.Json writes only those
        public string tag { get; set; }
        public string desc { get; set; }
        public string port { get; set; }
        public int tcp { get; set; }
        public int forward { get; set; }
        public bool editable { get; set; }
    }

    static readonly List<Service> Services = new()
    {
        new Service { tag = "adm_http", desc = "ADM HTTP", port = "8000", tcp = 1, forward = 1 },
        new Service { tag = "adm_https", desc = "ADM HTTPS", port = "8001", tcp = 1, forward = 1 },
        new Service { tag = "sftp", desc = "SFTP", port = "22", tcp = 1, forward = 0 },
        new Service { tag = "ftp_passive", desc = "FTP passive ports", port = "55536-55539", tcp = 1, forward = 0 },
    };

    public static void Map(WebApplication app)
    {
        app.Map("/portal/apis/settings/ezrouter.cgi", async (HttpRequest request) =>
        {
            var fields = await Stub.Fields(request);
            if (!NasLogin.IsLoggedIn(fields.GetValueOrDefault("sid")))
            {
                return Stub.Fail(5000, "session timeout");
            }
            lock (Services)
            {
                switch (fields.GetValueOrDefault("act"))
                {
                    case "list_service":
                        return Results.Json(new { success = true, data = Services });
                    case "add_general":
                        return AddGeneral(fields.GetValueOrDefault("port_list") ?? "");
                    default:
                        return Stub.Fail(5100, "unknown act");
                }
            }
        });
    }

    static IResult AddGeneral(string portList)
    {
        var wanted = new List<Service>();
        foreach (string entry in portList.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Split(':');
            if (parts.Length != 3 || parts[0] == "" || !ValidPort(parts[1]) || !int.TryParse(parts[2], out int tcp))
            {
                return Stub.Fail(5100, "invalid port_list entry: " + entry);
            }
            wanted.Add(new Service { tag = parts[0], desc = parts[0], port = parts[1], tcp = tcp, forward = 1, editable = true });
        }
        foreach (Service service in Services)
        {
            service.forward = wanted.Any(w => w.tag == service.tag) ? 1 : 0;
        }
        foreach (Service w in wanted)
        {
            Service known = Services.FirstOrDefault(s => s.tag == w.tag);
            if (known == null)
            {
                Services.Add(w);
            }
            else
            {
                known.port = w.port;
                known.tcp = w.tcp;
            }
        }
        return Results.Json(new { success = true });
    }

    static bool ValidPort(string text)
    {
        string[] range = text.Split('-');
        return range.Length <= 2 && range.All(p => int.TryParse(p, out int port) && port >= 1 && port <= 65535);
    }
}
