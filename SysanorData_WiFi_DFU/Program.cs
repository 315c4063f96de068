using System;
using System.Windows.Forms;
using System.Diagnostics;
using SimpleLogger.Logging.Handlers;
using SimpleLogger;

namespace SysanorData_WiFi_DFU
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Logging to console window on .Trace() .Error() .Info() .Warn()
            Logger.LoggerHandlerManager.AddHandler(new ConsoleLoggerHandler());
            
            // Check SysanorData Studio is running
            if (Process.GetProcessesByName("SysanorData Studio").Length > 0)
            {
                // Checked before any form is created, so the update window never opens while the
                // studio application holds the loggers.
                MessageBox.Show("SysanorData Studio needs to be closed before this program can be run." +
                    Environment.NewLine + Environment.NewLine +
                    "Please close SysanorData Studio and try again."
                    , "Stainless Steel Logger DFU - Close SysanorData Studio"
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Exits without starting the message loop; the user must rerun the tool after
                // closing the studio.
                return;
            }

            Application.EnableVisualStyles();
            // Must be called before the first window is created, or Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DoDFUForm());
        }
    }
}
