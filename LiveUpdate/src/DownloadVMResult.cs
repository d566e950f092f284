namespace LiveUpdate
{
    /// <summary>
    /// How a download of DownloadVM ended.
    /// </summary>
    public enum DownloadVMResult
    {
        Success,
        Fail
    }
}
