/*
 * Defines private constant paths to portal CGI endpoints: one for the file explorer, one for the
 * SFTP service and three under settings.
 */
using System;

namespace EasyConnect.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        private const String PATH_FE = "/portal/apis/fileExplorer/fileExplorer.cgi";
        private const String PATH_SFTP = "/portal/apis/services/sftp.cgi";
        /// <summary>
        /// These last three differ only in the script name.
        /// </summary>
        private const String PATH_EZROUTER = "/portal/apis/settings/ezrouter.cgi";
        private const String PATH_CLOUDID = "/portal/apis/settings/cloudid.cgi";
        private const String PATH_WOW = "/portal/apis/settings/wow.cgi";
    }
}
