/*
 * Keys under which wizard pages pass data through WizardData, and the command values stored under
 * CmdKey.
 */
using System;
using System.Windows;

namespace EasyConnect.UI.Wizard
{
    public class WizardDataKey
    {
        public const String CmdKey = "CmdKey";
        public const String NewVM = "NewVM";
        public const String AdmVM = "AdmVM";

        /// <summary>
        /// Page_CloudID_Ask stores the existing connections' title list under this key.
        /// </summary>
        public const String IDnUsername = "IDnUsername";

        public const String CmdKey_AddConnection_ADM = "CmdKey_AddConnection_ADM";
        public const String CmdKey_CreateDrive = "CmdKey_CreateDrive";
        public const String CmdKey_Edit = "CmdKey_Edit";
    }

    //页面复用编辑时 传递CmdKey为CmdKey_Edit 为新建时可为null
}
