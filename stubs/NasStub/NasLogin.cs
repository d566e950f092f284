/// <summary>
/// Stand-in for the NAS's login.cgi.
/// </summary>
static class NasLogin
{
    public static void Map(WebApplication app)
    {
    }
}
