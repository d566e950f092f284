/// <summary>
/// Stand-in for the NAS's fileExplorer.cgi (act=file_list): the share folders are the folders under Stub.Root,
/// and a path such as /Public/Photos lists that real directory under Stub.Root.
/// </summary>
static class NasFileExplorer
{
    public static void Map(WebApplication app)
    {
        app.Map("/portal/apis/fileExplorer/fileExplorer.cgi", async (HttpRequest request) =>
        {
            var fields = await Stub.Fields(request);
            if (!NasLogin.IsLoggedIn(fields.GetValueOrDefault("sid")))
            {
                return Stub.Fail(5000, "session timeout");
            }
            if (fields.GetValueOrDefault("act") != "file_list")
            {
                return Stub.Fail(5100, "unknown act");
            }

            string path = fields.GetValueOrDefault("path") ?? "";
            string parent = path == "share_folders" ? "" : path.TrimEnd('/');
            string dir = Path.Combine(Stub.Root, parent.TrimStart('/'));
            if (!Directory.Exists(dir))
            {
                return Stub.Fail(5101, "no such folder");
            }

            var data = new DirectoryInfo(dir).EnumerateFileSystemInfos().OrderBy(e => e.Name).Select(e => new
            {
                filename = e.Name,
                file_path = parent + "/" + e.Name,
                is_dir = e is DirectoryInfo ? 1 : 0
            });
            return Results.Json(new { success = true, data });
        });
    }
}
