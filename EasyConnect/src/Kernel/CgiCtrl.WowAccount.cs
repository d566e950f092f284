/*
 * Two account steps for remote wake. GetWowInfomation reads the NAS's WOW settings through the
 * portal settings CGI, and LoginWowOrbweb logs in to the remote service with a form POST. Each
 * method copies fields into the caller's WowInfo only when its request succeeds, and returns the
 * CGI error code as a long. The User and Token stored by the login are what GetWowDevices later
 * joins into its authorization string.
 */
using System;
using System.Collections.Generic;
using BaseCGI;
using System.Net.Http;
namespace EasyConnect.Kernel
{
    ////////////////////////////////////////////////////////////////////////////
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Success sets CanWOW to true, and any missing JSON key becomes an empty string through
        /// TryGetValue's default. On failure info is left as it was, so CanWOW keeps whatever value
        /// it already had.
        /// </summary>
        public long GetWowInfomation(ref WowInfo info)
        {
            string strPath = "/portal/apis/settings/wow.cgi?act=get";
            string strParam = string.Format("sid={0}", SID);
            strParam += string.Format("&tab={0}", "wow");

            CGIResult ret = this.Send_Request(this.WebSite, strPath, strParam);
            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                info.CanWOW = true;
                info.Username = Convert.ToString(TryGetValue(ret.JsonData, "username", ""));
                info.Password = Convert.ToString(TryGetValue(ret.JsonData, "password", ""));
                info.Display = Convert.ToString(TryGetValue(ret.JsonData, "display", ""));
                info.DeviceID = Convert.ToString(TryGetValue(ret.JsonData, "device_id", ""));

            }

            return (long)ret.ErrorCode;
        }

        //登录orbweb
        public long LoginWowOrbweb(string strUser, string strPwd, ref WowInfo info)
        {
            
            string strPath = "https://orbweb.me/api/v1/member/login/";
            
            List<KeyValuePair<string, string>> listPostArgs = new List<KeyValuePair<string, string>>();
            listPostArgs.Add(new KeyValuePair<string, string>("username", strUser));
            listPostArgs.Add(new KeyValuePair<string, string>("password", strPwd));

            // The credentials go form-encoded, e.g. username=a%40b&password=x, with the fourth
            // Send_Request argument left empty because there is no token yet.
            FormUrlEncodedContent formUrlEncodedContent = new FormUrlEncodedContent(listPostArgs);
            CGIResult ret = this.Send_Request("POST", strPath, formUrlEncodedContent,"");
            

            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                
                // These two values are the credentials GetWowDevices needs; if the keys are
                // missing they are stored as empty strings.
                info.User = Convert.ToString(TryGetValue(ret.JsonData, "user", ""));
                info.Token = Convert.ToString(TryGetValue(ret.JsonData, "token", ""));
                
            }

            return (long)ret.ErrorCode;
        }
    }
    ////////////////////////////////////////////////////////////////////////////
}
