using System;
using System.Windows;

namespace EasyConnect.UI.Wizard
{
    public class WizardDataKey
    {
        public const String CmdKey = "CmdKey";
        public const String NewVM = "NewVM";
        public const String AdmVM = "AdmVM";

        public const String IDnUsername = "IDnUsername";
    }

    //页面复用编辑时 传递CmdKey为CmdKey_Edit 为新建时可为null
}
