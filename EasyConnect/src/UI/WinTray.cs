using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Utility;

namespace EasyConnect.UI
{
    /// <summary>
    /// The program's icon in the notification area, with its menu: Open shows the main window, Exit ends the
    /// program. MainWindow hooks the items and the icon's double click.
    /// </summary>
    public class WinTray
    {
        public NotifyIcon        TrayIcon      { get; private set; }
        public ToolStripMenuItem MenuItem_Open { get; private set; }
        public ToolStripMenuItem MenuItem_Exit { get; private set; }

        public WinTray(Stream iconStream)
        {
            MenuItem_Open = new ToolStripMenuItem();
            MenuItem_Exit = new ToolStripMenuItem();

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(MenuItem_Open);
            menu.Items.Add(MenuItem_Exit);

            TrayIcon = new NotifyIcon();
            TrayIcon.Icon = new Icon(iconStream);
            TrayIcon.Text = LanguageControl.GetString("str_aec_title") ?? "EZ Connect";
            TrayIcon.ContextMenuStrip = menu;
            TrayIcon.Visible = true;
        }
    }
}
