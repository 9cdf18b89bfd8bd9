using System.Windows;
using Dojo360.Dialogs;

namespace Dojo360
{
    /// <summary>
    /// The program's start: sets up the modules and the region, signs in a remembered user and
    /// shows the dashboard. Closing the dashboard ends the program.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Prompts shown before the dashboard exists must not end the program when they close.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            ControlModule.Initialize();
            PelvoZo.SystemSettings.Load();
            if (!ControlModule.SetupRegion())
            {
                ControlModule.Terminate();
                Shutdown();
                return;
            }
            ControlModule.CheckRememberMe();

            MainWindow = new DashboardWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // ControlModule.Terminate runs when the dashboard closes.
            CefSharp.Cef.Shutdown();
            base.OnExit(e);
        }
    }
}
