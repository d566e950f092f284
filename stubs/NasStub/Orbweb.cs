/*
 * Keeps one token table and one shared device record in memory. A member login with the fixed
 * credentials adds a random token. The device list accepts only an Authorization value whose
 * decoded user:token pair matches that table. A wake PUT whose ka and wup equal the device's
 * stored pair sets its power on, under a lock on the device that the listing also takes.
 */
using System.Text;
using System.Text.Json;

/// <summary>
/// Stand-in for the Orbweb account and wake-on-WAN service: https orbweb.me (member login giving a token, the
/// account's device list behind "Authorization: Token base64(user:token)") and https wow.orbweb.me/wow/ (a PUT of
/// {"ka": ..., "wup": ...} that powers on the device with that keep-alive and wake-up pattern). The account has
/// one device, the stand-in NAS, off until woken.
/// </summary>
static class Orbweb
{
    public const string Username = "nasowner";
    public const string Password = "orbweb1234";

    public class Device
    {
        public string pk { get; set; }
        public string display { get; set; }
        public string lan { get; set; }
        public string wan { get; set; }
        public bool power { get; set; }
        public string plan { get; set; }
        public bool expired { get; set; }
        public string wow_alive { get; set; }
        public string wow_pattern { get; set; }
        public bool up_to_date { get; set; }
        public int state { get; set; }
        public string version { get; set; }
    }

    public static readonly Device NasDevice = new Device
    {
        pk = "STUBNAS-0001", display = "NasStub", lan = "127.0.0.1", wan = "127.0.0.1", power = false, plan = "free",
        wow_alive = "a5a5a5a50001", wow_pattern = "ffffffffffff0011223344550001", up_to_date = true, version = "1.0"
    };

    static readonly Dictionary<string, string> Tokens = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/v1/member/login/", async (HttpRequest request) =>
        {
            var fields = await Stub.Fields(request);
            if (fields.GetValueOrDefault("username") != Username || fields.GetValueOrDefault("password") != Password)
            {
                return Results.Json(new { detail = "Invalid username or password" }, statusCode: 401);
            }
            string token = Guid.NewGuid().ToString("N");
            lock (Tokens) Tokens[token] = Username;
            return Results.Json(new { user = Username, token });
        }).RequireHost("orbweb.me");

        app.MapGet("/api/v1/device/", (HttpRequest request) =>
        {
            string user = null;
            string auth = request.Headers.Authorization.ToString();
            try
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring("Token ".Length))).Split(':');
                lock (Tokens) user = pair.Length == 2 && Tokens.GetValueOrDefault(pair[1]) == pair[0] ? pair[0] : null;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException)
            {
            }
            if (user == null)
            {
                return Results.Json(new { detail = "Invalid token" }, statusCode: 401);
            }
            lock (NasDevice) return Results.Json(new { devices = new[] { NasDevice } });
        }).RequireHost("orbweb.me");

        app.MapPut("/wow/", async (HttpRequest request) =>
        {
            string ka, wup;
            try
            {
                using var body = await JsonDocument.ParseAsync(request.Body);
                ka = body.RootElement.GetProperty("ka").GetString();
                wup = body.RootElement.GetProperty("wup").GetString();
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                return Results.Json(new { detail = "ka and wup are needed" }, statusCode: 400);
            }
            lock (NasDevice)
            {
                if (ka != NasDevice.wow_alive || wup != NasDevice.wow_pattern)
                {
                    return Results.Json(new { detail = "No device with this keep-alive and wake-up pattern" }, statusCode: 404);
                }
                NasDevice.power = true;
                return Results.Json(new { pk = NasDevice.pk, power = NasDevice.power });
            }
        }).RequireHost("wow.orbweb.me");
    }
}
