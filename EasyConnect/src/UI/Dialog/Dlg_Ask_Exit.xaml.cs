using EvviVio.Controls;

namespace EasyConnect.UI.Dialog
{
    /// <summary>
    /// Asks before exiting while connections are up: OK or Cancel.
    /// </summary>
    public partial class Dlg_Ask_Exit : BaseDialog
    {
        public Dlg_Ask_Exit()
        {
            InitializeComponent();
        }
    }
}
