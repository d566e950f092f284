/// <summary>
/// Stand-in for the NAS's file path that BaseCGI's transfer calls use: /files/{path} names a file under
/// the NAS folder (Stub.Root). PUT stores the body, at ?offset=N into the file when given (the chunks of
/// Send_UploadFile_Request), else as the whole file, and answers CGI-style JSON; GET serves the file,
/// a part of it for a Range header (206); POST answers the file as it is, as a CGI's answer is read.
/// A missing file is 404.
/// </summary>
static class NasFiles
{
    public static void Map(WebApplication app)
    {
        app.MapPut("/files/{**path}", async (string path, HttpRequest request) =>
        {
            string file = Path.Combine(Stub.Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string offset = request.Query["offset"];
            using (var stream = new FileStream(file, offset == null ? FileMode.Create : FileMode.OpenOrCreate))
            {
                stream.Seek(long.Parse(offset ?? "0"), SeekOrigin.Begin);
                await request.Body.CopyToAsync(stream);
            }
            return Results.Json(new { success = true, path, size = new FileInfo(file).Length });
        });
        app.MapMethods("/files/{**path}", ["GET", "POST"], (string path) =>
        {
            string file = Path.Combine(Stub.Root, path);
            return File.Exists(file)
                ? Results.File(file, "application/octet-stream", enableRangeProcessing: true)
                : Results.NotFound();
        });
    }
}
