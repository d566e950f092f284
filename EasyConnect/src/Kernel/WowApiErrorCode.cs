namespace EasyConnect.Kernel
{
    /// <summary>
    /// Backed by long so codes can be compared with the wake-up service's numeric results without
    /// narrowing.
    /// </summary>
    public enum WowApiErrorCode
      : long
    {
        /// <summary>
        /// 通知錯誤調用
        /// </summary>
        INVALID_ARGUMENT = 0xD,
        /// <summary>
        /// 通知nas不存在
        /// </summary>
        NOT_EXIST = 0x3D,
        /// <summary>
        /// 通知密碼不一致
        /// </summary>
        PASSWORD_NOT_MATCH = 0x7B,
        /// <summary>
        /// 通知warbble远长之间的通讯不可用
        /// </summary>
        KEEP_ALIVE_TIME_OUT = 0x6E,

    }
}
