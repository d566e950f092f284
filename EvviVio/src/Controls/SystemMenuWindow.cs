/*
 * Adds the items of SystemMenuItemCollection to the window's title-bar system menu and keeps the
 * window on screen when display settings change. On Loaded it takes the system menu handle,
 * appends a separator and the items, and hooks WndProc. WndProc hands a chosen item to its view
 * model and rewrites item titles each time the menu opens. Items must be in the collection before
 * Loaded, because they are inserted only then. The window also remembers its size while the
 * primary screen is wider than tall. When display settings change, it restores that size and then
 * clamps its size and position.
 */
using EvviVio.MVVM.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace EvviVio.Controls
{
    public class SystemMenuWindow : Window
    {

        public const int WM_SYSCOMMAND = 0x112;
        public const int WM_INITMENUPOPUP = 279;

        public const int MF_SEPARATOR = 0x800;
        public const int MF_BYPOSITION = 0x400;
        public const int MF_STRING = 0x0;
        public const int MF_BYCOMMAND = 0x00000;

        /// <summary>
        /// Handle of this window's system menu, set on Loaded and compared with the menu handle in
        /// WM_INITMENUPOPUP.
        /// </summary>
        private IntPtr systemMenu;
        /// <summary>
        /// Last width and height seen while the primary screen was landscape. Zero until one is
        /// recorded, which keeps On_SystemEvents_DisplaySettingsChanged from restoring.
        /// </summary>
        private double _atWideScreenWidth;
        private double _atWideScreenHeight;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool ModifyMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);
        public ObservableCollection<SystemMenuItemVM> SystemMenuItemCollection
        {
            get;
            set;
        }

        public SystemMenuWindow()
        {
            var workSize = SystemParameters.PrimaryScreenWidth;
            var workHeight = SystemParameters.PrimaryScreenHeight;
            if (this.Width > workSize)
            {
                this.Width = workSize;
            }
            // Portrait screens record nothing, so a landscape size survives a rotation to portrait
            // and back.
            if (workSize > workHeight)
            {
                _atWideScreenHeight = this.Height;
                _atWideScreenWidth = this.Width;
            }

            SystemEvents.DisplaySettingsChanged += On_SystemEvents_DisplaySettingsChanged;
            // The event is static: a closed window leaves it, so it is not kept alive by it.
            this.Closed += (sender, e) => SystemEvents.DisplaySettingsChanged -= On_SystemEvents_DisplaySettingsChanged;
            this.Loaded += new RoutedEventHandler(On_SystemMenuWindow_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(On_SystemMenuWindow_SizeChanged);
            SystemMenuItemCollection = new ObservableCollection<SystemMenuItemVM>();
        }

        private void On_SystemMenuWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var wndHelper = new WindowInteropHelper(this);
            // Passing false returns the menu in use for changing, rather than resetting it to the
            // default system menu.
            systemMenu = GetSystemMenu(wndHelper.Handle, false);
            if (SystemMenuItemCollection.Count > 0)
            {
                // Position -1 with MF_BYPOSITION appends at the end; the separator is added only
                // when at least one item follows it.
                InsertMenu(systemMenu, -1, MF_SEPARATOR | MF_BYPOSITION, 0, string.Empty);
            }
            foreach (SystemMenuItemVM mvm in SystemMenuItemCollection)
            {
                // Without MF_BYPOSITION the position is read as a command identifier. Each item's
                // ID is also its command identifier, which WndProc later matches in wParam.
                InsertMenu(systemMenu, mvm.ID, MF_STRING, mvm.ID, mvm.StringTitle);
            }
            var hwndsource = HwndSource.FromHwnd(wndHelper.Handle);
            // Hooked once the menu is built, so commands for the added items reach WndProc.
            hwndsource.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // wParam carries the chosen command; IDs not in the collection, such as the
                // standard Move or Close, are left unhandled for default processing.
                case WM_SYSCOMMAND:
                    var selMenuItem = SystemMenuItemCollection.
                                      Where(mi => mi.ID == (int)wParam).FirstOrDefault();
                    if (selMenuItem != null)
                    {
                        selMenuItem.MenuItemClicked();
                        handled = true;
                    }
                    break;
                // wParam is the handle of the menu about to open. Titles are rewritten from the
                // view models each time, so a changed StringTitle shows the next time the menu
                // opens.
                case WM_INITMENUPOPUP:
                    if (systemMenu == wParam)
                    {
                        foreach (SystemMenuItemVM mvm in SystemMenuItemCollection)
                        {
                            ModifyMenu(systemMenu, mvm.ID, MF_STRING, mvm.ID, mvm.StringTitle);
                        }
                        handled = true;
                    }
                    break;
                default:
                    break;
            }
            // Zero is returned in every case; handled alone decides whether default processing
            // still sees the message.
            return IntPtr.Zero;
        }

        private void On_SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            var workSize = SystemParameters.PrimaryScreenWidth;
            var workHeight = SystemParameters.PrimaryScreenHeight;
            // The landscape size is restored first, when one was recorded, then width is clamped
            // before Left is moved, so Left stays at least 0 when the window fits. Example: screen
            // 1280 wide, Left 1000 and Width 500 give Left 780.
            if (workSize > workHeight && _atWideScreenWidth > 0)
            {
                this.Width = _atWideScreenWidth;
                this.Height = _atWideScreenHeight;
            }
            if (this.Width > workSize)
            {
                this.Width = workSize;
            }
            // Example: screen 1080 tall, Top 900 and Height 300 give Top 780.
            if (this.Top + this.Height > workHeight)
            {
                this.Top = workHeight - this.Height;
            }
            if (this.Left + this.Width > workSize)
            {
                this.Left = workSize - this.Width;
            }
        }

        private void On_SystemMenuWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var workSize = SystemParameters.PrimaryScreenWidth;
            var workHeight = SystemParameters.PrimaryScreenHeight;
            // Only landscape sizes are kept, matching the restore condition in
            // On_SystemEvents_DisplaySettingsChanged.
            if (workSize > workHeight)
            {
                   _atWideScreenWidth = e.NewSize.Width;
                   _atWideScreenHeight = e.NewSize.Height;
            }
        }
    }
}
