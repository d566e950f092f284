/*
 * Starts the updater only when the command line names an application and a version, and only as
 * the single running copy for that name. OnStartup reads the switches, shuts down if -name or -ver
 * is missing, and then takes a session-local mutex and a Global\ mutex named after the
 * application. If either already existed, this copy shuts down. The static fields keep both
 * mutexes held for the life of the process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
using Utility;
using System.Windows.Threading;
using System.Security.Principal;

namespace LiveUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static Mutex _mutex = null;

        static Mutex _globalMutex = null;

        public string argName { get; set; }

        public string argVer { get; set; }

        public bool bActive { get; set; }

        public string argLang { get; set; }

        public string argClassName { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            bool createdNewGlobal;

            string appName = "";

            // Switches that take a value consume the next argument through ++i. Unknown arguments
            // are skipped, and a repeated switch keeps its last value. For example, "-name X -ver
            // 1.0 -active" gives argName X, argVer 1.0 and bActive true.
            for (int i = 0; i < e.Args.Count(); i++)
            {
                if (e.Args[i] == "-name")
                {
                    this.argName = e.Args[++i];
                    appName = this.argName + "_LiveUpdate_{063BF263-D93E-45DF-B890-6C495201BB90}";
                }
                else if (e.Args[i] == "-ver")
                {
                    this.argVer = e.Args[++i];
                }
                else if (e.Args[i] == "-active")
                {
                    this.bActive = true;
                }
                else if (e.Args[i] == "-lang")
                {
                    this.argLang = e.Args[++i];
                }
                else if (e.Args[i] == "-classname")
                {
                    this.argClassName = e.Args[++i];
                }
            }

            if (this.argName == null || this.argVer == null)
            {
                Shutdown();
                return;
            }

            _mutex = new Mutex(true, appName, out createdNew);
            // The Global\ name is shared across sessions, so a copy running in another session
            // also blocks this one.
            _globalMutex = new Mutex(true, "Global\\" + appName, out createdNewGlobal);
            if (!createdNew || !createdNewGlobal)
            {
                Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {

        }
    }
}
