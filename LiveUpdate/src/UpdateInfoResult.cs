/*
 * Holds an update-info JSON string together with a success flag.
 */
namespace LiveUpdate
{
    public class UpdateInfoResult
    {
        public string UpdateInfoJson { get; set; }
        public bool IsSuccess { get; set; }
    }
}
