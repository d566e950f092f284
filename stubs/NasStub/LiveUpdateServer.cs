/// <summary>
/// Stand-in for the LiveUpdate server (the host in HKCU\Software\DALTANIA\LiveUpdate, RD_LiveUpdate_Server,
/// here update.example/liveupdate, read over https). Its releases are folders of its own: liveupdate/{app name}/{version}/ under
/// Stub.Root, holding the patch file and an optional release_note.txt (a note a line). update_app_win.json
/// names, for each app, its highest version, that version's notes and the link to its patch (on the scheme and
/// host the list was asked on); a patch that is
/// not there gives 404.
/// </summary>
static class LiveUpdateServer
{
    const string NoteFile = "release_note.txt";

    static string Folder => Path.Combine(Stub.Root, "liveupdate");

    public static void Map(WebApplication app)
    {
        app.MapGet("/liveupdate/update_app_win.json", (HttpRequest request) =>
        {
            var apps = new Dictionary<string, object>();
            if (Directory.Exists(Folder))
            {
                foreach (var appDir in Directory.GetDirectories(Folder))
                {
                    var newest = Directory.GetDirectories(appDir)
                        .Select(d => Version.TryParse(Path.GetFileName(d), out var v) ? (v, d) : (null, null))
                        .Where(r => r.v != null).OrderByDescending(r => r.v).FirstOrDefault();
                    if (newest.d == null) continue;
                    string patch = Directory.GetFiles(newest.d).Select(Path.GetFileName).FirstOrDefault(f => f != NoteFile) ?? "";
                    string notePath = Path.Combine(newest.d, NoteFile);
                    string name = Path.GetFileName(appDir);
                    apps[name] = new Dictionary<string, object>
                    {
                        ["version"] = newest.v.ToString(),
                        ["link"] = $"{request.Scheme}://{request.Host}/liveupdate/{Uri.EscapeDataString(name)}/{newest.v}/{Uri.EscapeDataString(patch)}",
                        ["release_note"] = File.Exists(notePath) ? File.ReadAllLines(notePath) : Array.Empty<string>()
                    };
                }
            }
            // As UTF-8 bytes, notes in any language unescaped, so the answer carries its Content-Length (DownloadVM
            // reckons its progress from it).
            var options = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All) };
            return Results.Bytes(System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(apps, options), "application/json");
        });
        app.MapGet("/liveupdate/{name}/{version}/{file}", (string name, string version, string file) =>
        {
            string path = Path.Combine(Folder, name, version, file);
            return file != NoteFile && File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
        });
    }
}
