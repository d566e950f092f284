/*
 * Holds the NAS SFTP on/off flag and its port, kept as text.
 */
namespace EasyConnect.Kernel
{
    /// <summary>
    /// NAS的SFTP服务设置
    /// </summary>
    public class SftpInfo
    {
        public bool IsEnable { get; set; }
        public string Port { get; set; }
    }
}
