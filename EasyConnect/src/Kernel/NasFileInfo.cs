/*
 * Data types for one NAS path entry and its kind; GetTreeList only ever creates Folder entries.
 */
namespace EasyConnect.Kernel
{
    /// <summary>
    /// 路径类型：NAS上的文件夹信息与映射驱动器页面的目录树共用
    /// </summary>
    public enum PathType
    {
        Drive,
        Folder
    }

    /// <summary>
    /// NAS上的文件（夹）信息
    /// </summary>
    public class NasFileInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public PathType Type { get; set; }
    }
}
