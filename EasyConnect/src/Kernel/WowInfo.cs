/*
 * Data carried through the remote wake flow. GetWowInfomation fills the NAS settings,
 * LoginWowOrbweb fills User and Token, and GetWowDevices fills DeviceList, which WakeupWowDevice
 * then reads. The constructor creates an empty DeviceList so that GetWowDevices can search it and
 * add to it at once.
 */
using System.Collections.Generic;

namespace EasyConnect.Kernel
{
    /// <summary>
    /// WOW（远程唤醒）相关信息：NAS上的设置、Orbweb账号的登录凭据及设备列表
    /// </summary>
    public class WowInfo
    {
        public WowInfo()
        {
            DeviceList = new List<WowDeviceInfo>();
        }

        public bool CanWOW { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Display { get; set; }
        /// <summary>
        /// Filled from the NAS settings, then overwritten by GetWowDevices with the PK of any
        /// device whose Power is false.
        /// </summary>
        public string DeviceID { get; set; }

        //Orbweb登录后得到的用户和Token
        public string User { get; set; }
        public string Token { get; set; }

        public List<WowDeviceInfo> DeviceList { get; set; }
    }

    /// <summary>
    /// WOW设备的电源状态
    /// </summary>
    public enum WowDeviceState
    {
        PowerOff,
        PowerOn
    }

    /// <summary>
    /// Orbweb账号下的一台设备
    /// </summary>
    public class WowDeviceInfo
    {
        public string Lan { get; set; }
        public bool Power { get; set; }
        public string Plan { get; set; }
        public bool Expired { get; set; }
        public string Wan { get; set; }
        public string WOW_Alive { get; set; }
        public bool UpToDate { get; set; }
        public string WOW_Pattern { get; set; }
        public int State { get; set; }
        public string Version { get; set; }
        public string PK { get; set; }
        public string Display { get; set; }

        /// <summary>
        /// 由设备的电源标志得出的状态
        /// </summary>
        public WowDeviceState DeviceState
        {
            // Only Power decides this; State, Expired and the other flags play no part.
            get { return Power ? WowDeviceState.PowerOn : WowDeviceState.PowerOff; }
        }
    }
}
