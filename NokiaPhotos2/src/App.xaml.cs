/*
 * Runs the WPF application through the Visual Basic single-instance host, so later launches are
 * handled by the process that is already running. The first launch clears a leftover shutdown-time
 * registry value and builds and initializes the App. It then parses any command-line arguments
 * into NPUIGlobals before NPUIGlobals.Init, and blocks in app.Run. Each later launch reaches
 * OnStartupNextInstance in the running process. That method parses the new arguments, records the
 * launch target in NPUIGlobals, asks the existing MainWindow to open a detailed view, folder
 * import or RSS import, and brings the window forward.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Microsoft.VisualBasic.ApplicationServices;

using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos
{
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private App app = null;

        public SingleInstanceManager()
            : base()
        {
            // Makes the base class route every later launch to OnStartupNextInstance here instead
            // of starting a second process.
            IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            // an unexpected shutdown might have left a left over shutdown time
            // remove it to start with a clean slate
            try
            {
                // If the key is missing (OpenSubKey then yields null) or cannot be opened for
                // writing, the exception is swallowed and startup continues.
                Microsoft.Win32.RegistryKey hkData = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Nokia\\NokiaPhotos",true);
                hkData.DeleteValue(App.NP_REGVAL_SHUTDOWNTIME, false);


            }catch { }

            using (NPPerformanceTimer totalAppStartupTimer = new NPPerformanceTimer("Create & initialize application"))
            {
                app = new App();
                app.InitializeComponent();
            }

            using (NPPerformanceTimer totalAppStartupTimer = new NPPerformanceTimer("NPUIGlobals.Init()"))
            {
                if (e.CommandLine.Count > 0)
                {
                    try
                    {
                        // If parsing throws, CommandLineArgs is not assigned, but Init below still
                        // runs.
                        NPUIGlobals.CommandLineArgs = ApplicationUtilities.ParseCmdArgs(e.CommandLine);
                    }
                    catch (Exception)
                    {
                    }
                }
                NPUIGlobals.Init();
            }
            // Blocks until the WPF application shuts down; only then does OnStartup reach its
            // return.
            app.Run();

            // 5. Return **false** to shut down the bootstrapper.
            // Otherwise, set your main window manually to prevent the
            // Windows Presentation Foundation from shutting down when
            // the MainWindow closes.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);

            // 5. React to other application instance behavior.
            //    Here we woke an existing window and passed in
            //    the command-line arguments.
            if (eventArgs.CommandLine.Count > 0)
            {
                // Copies the host's argument collection into an array to hand it to ParseCmdArgs.
                String[] args = new String[eventArgs.CommandLine.Count];

                int i = 0;
                foreach (string arg in eventArgs.CommandLine)
                {
                    args[i++] = arg;
                }

                // Now, process the arguments just like the default behavior.
                Dictionary<string, string> cmdArgsDict = ApplicationUtilities.ParseCmdArgs(args);
                // Only one key is acted on, checked in the order view, import, rss; arguments
                // carrying both view and import open only the detailed view.
                if (cmdArgsDict.ContainsKey("view"))
                {
                    String viewId = cmdArgsDict["view"];

                    NPUIGlobals.LaunchToData = viewId;
                    NPUIGlobals.LaunchToType = NPUIGlobals.eLaunchToType.LaunchToDetailedView;

                    (app.MainWindow as MainWindow).LaunchDetailedView(ref viewId);
                }
                else if (cmdArgsDict.ContainsKey("import"))
                {
                    String folderList = cmdArgsDict["import"];

                    NPUIGlobals.LaunchToData = folderList;
                    NPUIGlobals.LaunchToType = NPUIGlobals.eLaunchToType.LaunchToFolderImport;

                    (app.MainWindow as MainWindow).LaunchFolderImport(ref folderList);
                }
                else if (cmdArgsDict.ContainsKey("rss"))
                {

                    String folderList = cmdArgsDict["rss"];

                    NPUIGlobals.LaunchToData = folderList;
                    NPUIGlobals.LaunchToType = NPUIGlobals.eLaunchToType.LaunchToRSSImport;

                    (app.MainWindow as MainWindow).LaunchRssImport(ref folderList);
                }
            }


            // Runs on every later launch, even one without arguments, so a second start always
            // brings the existing window forward and restores it if minimized.
            app.Activate();
            if (app.MainWindow.WindowState ==  WindowState.Minimized) 
            {
                app.MainWindow.WindowState = WindowState.Normal;
            }
        }
    }
}
