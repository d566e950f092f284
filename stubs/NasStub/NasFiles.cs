/// <summary>
/// Stand-in for the NAS's file path that BaseCGI's transfer calls use.
/// </summary>
static class NasFiles
{
    public static void Map(WebApplication app)
    {
    }
}
