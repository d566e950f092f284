/*
 * Reads and writes the SFTP service settings through the portal's sftp.cgi endpoint. Each call
 * sends the session id from SID to WebSite via Send_Request and returns the CGI error code cast to
 * long. GetSFTP fills the caller's SftpInfo only on success, and SetSFTP sends the enable flag and
 * port.
 */
using System;
using System.Dynamic;
using Utility;

namespace EasyConnect.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public long GetSFTP(ref SftpInfo info)
        {
            const string CGI = "/portal/apis/services/sftp.cgi?act=get";
            var Params = string.Format("sid={0}", SID);
            BaseCGI.CGIResult result = Send_Request(WebSite, CGI, Params);
            // On any failure info is left untouched, so the caller keeps its previous values.
            if (BaseCGI.CGIErrorCode.SUCCESS == result.ErrorCode)
            {
                // A missing "enable" key reads as false.
                info.IsEnable = Convert.ToBoolean(TryGetValue(result.JsonData, "enable", false));
                info.Port = Convert.ToString(TryGetValue(result.JsonData, "port"));

                dynamic list = TryGetValue(result.JsonData, "list");
                if (list != null)
                {
                    for (var index = 0; index < list.Count; index++)
                    {
                        NasFileInfo item = new NasFileInfo();
                        item.Name = Convert.ToString(TryGetValue(list[index], "name"));
                        item.Path = Convert.ToString(TryGetValue(list[index], "path"));
                    }
                }
            }

            return (long)result.ErrorCode;
        }

        public long SetSFTP(bool isEnable, int port)
        {
            const string CGI = "/portal/apis/services/sftp.cgi?act=set";
            var Params = string.Format("sid={0}", SID);
            // bool.ToString gives "True" or "False", so lowercasing sends "true" or "false".
            Params += string.Format("&enable={0}", isEnable.ToString().ToLower());
            Params += string.Format("&port={0}", port);

            BaseCGI.CGIResult result = Send_Request(WebSite, CGI, Params);

            long ret = 0;
            // With only a default case, every error code, including success, is returned
            // unchanged.
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }

            return ret;
        }
    }
}
