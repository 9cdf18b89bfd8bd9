using CefSharp;
using NLog;
using System;
using System.Windows.Forms;

namespace EllaRia
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Logging is set up before LoginForm, whose constructor already initializes CEF.
            LanbeRo.LogModule.Initialize("login", null, new Version(1, 0, 0), LogLevel.Debug);
            LoginForm login = new LoginForm();

            // Allow for URL cmd line param to point to devo etc.
            if (args.Length == 0)
            {
                Cef.Shutdown();
                return;
            }

            login.accountServerUrl = args[0];
            if (args.Length > 1)
            {
                login.userId = args[1];
            }

            // Cef.Shutdown must run on the thread that called Cef.Initialize, here the main thread
            // after the form closes.
            Application.Run(login);

            // Make sure everything cleans up
            // https://github.com/cefsharp/CefSharp/wiki/General-Usage#cef-shutdown
            Cef.Shutdown();
        }
    }
}
