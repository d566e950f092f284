/*
 * Declares the native entry points of ASTComCGI.dll for the rest of the program. Each one is a
 * static extern using the Cdecl convention, and each returns a native-sized integer that callers
 * must turn into data themselves. Text is passed as strings, and the list-style calls also take an
 * int by reference. Strings without an attribute use default marshaling, while most webSite
 * parameters are sent as UTF-16.
 */
using System;
using System.Runtime.InteropServices;

namespace EasyConnect.Kernel
{
    /// <summary>
    /// Holds only static extern declarations and has no state, so calls can be made in any order
    /// from here.
    /// </summary>
    public  class CgiCtrlDll
    {
        /// <summary>
        /// Each import below repeats the library name as a literal, so changing this constant does
        /// not change which library is loaded.
        /// </summary>
        const string DllImport = "ASTComCGI.dll"; 

        /// <summary>
        /// With Cdecl the caller clears the arguments after the call, so every parameter list here
        /// must match the native export exactly or the stack ends up unbalanced.
        /// </summary>
        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint GetNasInfo
        (
            string strCloudID
         );

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint GetWowStatus(string strUser, string password);

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint DaltaniaWakeUpWowDevice(string strUser, string password);

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint NasEventsList();

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint NasEventsLongPolling
        (
            string stamp,
            string timer
            );
        
            [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint GetLocalUserInfo(string strUser);
        
        
      


                /// <summary>
                /// A single call mixes encodings: webSite is marshaled as a UTF-16 pointer and sid
                /// as default narrow text.
                /// </summary>
                [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetWowInfomation
        (
            [MarshalAs(UnmanagedType.LPWStr)]string webSite,
            string sid
         );

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_LoginWowOrbweb
        (
            string strUser,
            string strPwd
         );

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetWowDevices
        (
            string byteAuth
         );

       
         [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_OrbwebWakeupWowDevice
        (
            string strKA,
            string strWUP
         );

        /// <summary>
        /// DataLength is passed as the address of the caller's int, so any value the native side
        /// writes there is what the caller reads after return; the same holds on the other ref int
        /// calls.
        /// </summary>
        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetTreeList
        (
            ref int DataLength, string node
         );

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetFileList
        (
           ref int DataLength, string node, [MarshalAs(UnmanagedType.LPWStr)] string webSite, string sid
         );

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetSFTP
        (
           ref int DataLength, [MarshalAs(UnmanagedType.LPWStr)] string webSite, string sid
         );

        /// <summary>
        /// Both the enable flag and the port go across as text, so the caller must format them as
        /// strings first.
        /// </summary>
        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_SetSFTP
        (
           string isEnable, string port, [MarshalAs(UnmanagedType.LPWStr)] string webSite, string sid
         );

        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetPortForwardList
        (
           ref int DataLength, [MarshalAs(UnmanagedType.LPWStr)] string webSite, string sid
         );




        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_SetPortForwardingList
        (
           string portList, [MarshalAs(UnmanagedType.LPWStr)] string webSite, string sid
         );

        /// <summary>
        /// Unlike the other webSite parameters, this one has no LPWStr attribute and is marshaled
        /// with default narrow encoding.
        /// </summary>
        [DllImport("ASTComCGI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AEC_GetServiceStateList
                (
           ref int DataLength,string webSite
         );
    }
}
