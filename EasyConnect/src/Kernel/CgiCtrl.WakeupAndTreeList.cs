/*
 * Two request helpers on the CGI controller. The first sends each WOW device's keep-alive and wake
 * pattern to a remote wake service as PUT requests. The second asks the NAS file explorer CGI for
 * one directory's entries and keeps only the folders. Both go through the base class Send_Request
 * and return its error code as a long, so callers compare the result with CGIErrorCode.SUCCESS.
 * WakeupWowDevice reads WOW_Alive and WOW_Pattern, which GetWowDevices fills, so the device list
 * has to be loaded first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.AccessControl;
using BaseCGI;
using System.Web.Script.Serialization;
using ASTComAPI;

namespace EasyConnect.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Sends one PUT per device in info.DeviceList and keeps going after a failure. The result
        /// is the first failing response's code. If nothing failed, it is the last response's code.
        /// With an empty list, it is the ErrorCode of a CGIResult that no request filled.
        /// </summary>
        public long WakeupWowDevice(WowInfo info)
        {
            string url = "https://wow.orbweb.me/wow/";

            CGIResult resp = new CGIResult();
            CGIResult failed = null;

            foreach (WowDeviceInfo device in info.DeviceList)
            {
                string alive = device.WOW_Alive;
                string pattern =  device.WOW_Pattern;
                // The JSON body is built by concatenation; for alive "30" and pattern "abc" it
                // reads { "ka" : "30", "wup" : "abc" }.
                string jstring = "{ " + "\"ka\" : \"" + alive + "\", " + "\"wup\" : \"" + pattern + "\" }";

                var body = new StringContent(jstring);

                // The fourth argument is the authorization string, where GetWowDevices passes
                // Base64 credentials; no authorization is sent here.
                resp = base.Send_Request("PUT", url, body, "");
                if (CGIErrorCode.SUCCESS != resp.ErrorCode)
                {
                    // Only the first failure is kept, so later results, good or bad, don't change
                    // the code that is returned.
                    failed = failed ?? resp;
                    if (CGIErrorCode.HTTP_CLIENT_ERROR == resp.ErrorCode)
                    {
                        HttpResponseMessage response = resp.Information as HttpResponseMessage;
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.BadRequest:
                                break;
                            case HttpStatusCode.NotFound:
                                break;
                        }
                    }
                }
            }
            return (long)(failed ?? resp).ErrorCode;
        }

        /// <summary>
        /// Lists the subfolders of node on the NAS. An empty node asks for the share folder root
        /// with the home folder shown. folderList is cleared and refilled only on success, so on
        /// failure the caller's list keeps its earlier contents.
        /// </summary>
        public long GetTreeList(string node, ref List<NasFileInfo> folderList)
        {
            string url = "/portal/apis/fileExplorer/fileExplorer.cgi?act=file_list";
            string Param = string.Format("sid={0}", base.SID);

            if (node == "")
            {
                Param += string.Format("&path={0}", "share_folders");
                Param += string.Format("&showhome={0}", "true");
            }
            else
            {
                // The node is escaped as one query value, e.g. /Public/My Docs becomes
                // %2FPublic%2FMy%20Docs.
                Param += string.Format("&path={0}", Uri.EscapeDataString(node));
            }
            CGIResult resp = base.Send_Request(base.WebSite, url, Param, null);
            if (CGIErrorCode.SUCCESS == resp.ErrorCode)
            {
                folderList.Clear();
                dynamic data = resp.JsonData["data"];
                int i = 0;
                while(data.Count > i)
                {

                    // Entries whose is_dir is not 1 are files and are skipped; each folder keeps
                    // its display filename and its full file_path.
                    if (Convert.ToInt32(data[i]["is_dir"]) == 1)
                    {
                        string name = Convert.ToString(data[i]["filename"]);
                        string path = Convert.ToString(data[i]["file_path"]);

                        NasFileInfo fileInfo = new NasFileInfo();
                        fileInfo.Name = name;
                        fileInfo.Path = path;
                        fileInfo.Type = PathType.Folder;

                        folderList.Add(fileInfo);
                    }
                    i++;
                }   
            }

            return (long)resp.ErrorCode;
        }
    }
}
