using System;
using System.Windows;

namespace EasyConnect
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The argument Windows starts the program with at sign-in (the start-with-Windows setting
        /// registers it); MainWindow then starts hidden in the tray and connects.
        /// </summary>
        public const string AutoStartArg = "-autostart";

        protected override void OnStartup(StartupEventArgs e)
        {
            Application.Current.Properties["IsAutoStart"] = Array.Exists(e.Args, arg => string.Equals(arg, AutoStartArg, StringComparison.OrdinalIgnoreCase));

            base.OnStartup(e);
        }
    }
}
