using System.Collections.Concurrent;
using System.Security.Cryptography;

/// <summary>
/// Stand-in for the NAS's login.cgi (/portal/apis/login.cgi, act in the query, fields in a POST form):
/// log in with account and password or with the passport of an earlier login, the two-step code, and logout.
/// Its accounts live here: admin/admin1234 (administrators' group) and twostep/twostep1234, whose second
/// step asks the code 246810. A request that names the NAS as "localhost" is sent on to 127.0.0.1, as the
/// NAS sends a client on to its own address. The other CGIs of the stand-in check a sid with IsLoggedIn.
/// </summary>
static class NasLogin
{
    record Account(string Password, bool IsAdmin, string VerifyCode);

    static readonly Dictionary<string, Account> Accounts = new()
    {
        ["admin"] = new Account("admin1234", true, null),
        ["twostep"] = new Account("twostep1234", false, "246810"),
    };

    static readonly string HostId = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
    static readonly ConcurrentDictionary<string, string> Passports = new();
    static readonly ConcurrentDictionary<string, string> Sessions = new();

    /// <summary>
    /// Whether the sid belongs to a session that logged in and has not logged out.
    /// </summary>
    public static bool IsLoggedIn(string sid) => sid != null && Sessions.ContainsKey(sid);

    public static void Map(WebApplication app)
    {
        app.MapPost("/portal/apis/login.cgi", async (HttpRequest request) =>
        {
            if (request.Host.Host == "localhost")
            {
                return Results.Redirect($"http://127.0.0.1:{Stub.HttpPort}{request.Path}{request.QueryString}");
            }
            var fields = await Stub.Fields(request);
            return fields.GetValueOrDefault("act") switch
            {
                "login" => Login(fields),
                "logout" => Sessions.TryRemove(fields.GetValueOrDefault("sid") ?? "", out _)
                    ? Results.Json(new { success = true })
                    : Stub.Fail(5000, "session timeout"),
                _ => Stub.Fail(5100, "unknown act"),
            };
        });
    }

    static IResult Login(Dictionary<string, string> fields)
    {
        string name = fields.GetValueOrDefault("account") ?? "";
        if (!Accounts.TryGetValue(name, out var account))
        {
            return Stub.Fail(5001, "authentication failed");
        }
        if (fields.TryGetValue("passport", out var passport))
        {
            if (!Passports.TryGetValue(name, out var issued) || issued != passport)
            {
                return Stub.Fail(5001, "authentication failed");
            }
        }
        else
        {
            if (fields.GetValueOrDefault("password") != account.Password)
            {
                return Stub.Fail(5001, "authentication failed");
            }
            if (account.VerifyCode != null)
            {
                string code = fields.GetValueOrDefault("verifycode");
                if (string.IsNullOrEmpty(code))
                {
                    return Stub.Fail(5034, "verify code needed");
                }
                if (code != account.VerifyCode)
                {
                    return Stub.Fail(5001, "wrong verify code");
                }
            }
            passport = Passports[name] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        }
        string sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        Sessions[sid] = name;
        return Results.Json(new
        {
            success = true,
            sid,
            isAdminGroup = account.IsAdmin,
            hostname = "NasStub",
            account = name,
            hostid = HostId,
            passport,
        });
    }
}
