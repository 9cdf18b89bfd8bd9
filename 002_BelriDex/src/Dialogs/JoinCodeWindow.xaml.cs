/*
 * Keeps one shared QR-code panel showing how to join the current polling session, and stops it
 * from taking focus when clicked. ShowWindow, CloseWindow and ToggleWindow manage a single static
 * instance. Each ShowWindow call refreshes the QR image, join code and domain text from
 * PollingServer and TorveFen. A native extended style and a message hook keep clicks from
 * activating the window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using DojoPolling;
using QRCoder;
using RemotePollLib;
using PelvoZo;
using PelriZa.Account;
using Application = System.Windows.Application;

namespace BelriDex.Dialogs
{
    /// <summary>
    /// Interaction logic for JoinCodeWindow.xaml
    /// </summary>
    public partial class JoinCodeWindow : JaldeRix
    {
        private static JoinCodeWindow _instance;

        /// <summary>
        /// A closed WPF window has no presentation source or a disposed one, so a stale instance
        /// counts the same as no instance.
        /// </summary>
        public static bool IsShowing()
        {
            return !(_instance == null ||
                     PresentationSource.FromVisual(_instance) == null ||
                     PresentationSource.FromVisual(_instance).IsDisposed);
        }

        public static void ToggleWindow()
        {
            if (IsShowing())
                CloseWindow();
            else
                ShowWindow();
        }

        
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        const int GWL_EXSTYLE = (-20);
        const int WS_EX_NOACTIVATE = 0x08000000;
        const int WM_MOUSEACTIVATE = 0x0021;
        const int MA_NOACTIVATE = 3;

        
        /// <summary>
        /// Reuses a live instance; otherwise it builds a new window, since a closed window cannot
        /// be shown again.
        /// </summary>
        public static void ShowWindow()
        {
            if (_instance == null ||
                PresentationSource.FromVisual(_instance) == null ||
                PresentationSource.FromVisual(_instance).IsDisposed)
            {
                _instance = new JoinCodeWindow();
            }

            _instance.imgQRCode.Source = BitmapToImageSource(GenerateQRCode());
            // The code text is the literal "unknown" unless the server exists and reports a
            // connection.
            if (PollingServer.Instance != null && PollingServer.IsServerConnected)
            {
                _instance.txtCode.Text = PollingServer.Instance.JoinCode;
            }
            else
            {
                _instance.txtCode.Text = "unknown";
            }

            _instance.txtUrl.Text = TorveFen.PollingDomain;
            _instance.Show();
            _instance.Activate();
        }

        public static void CloseWindow()
        {
            if (_instance != null)
            {
                _instance.Close();
                _instance = null;
            }
        }

        private JoinCodeWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // OR-ing in WS_EX_NOACTIVATE keeps the existing extended styles and asks Windows not
            // to bring this window to the foreground on click.
            SetWindowLong(helper.Handle, GWL_EXSTYLE, GetWindowLong(helper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);

            var area = SystemParameters.WorkArea;
            // The default placement sits against the right edge of the work area, 50 pixels above
            // its bottom. RestoreWindowLocation runs afterwards, so any location it sets wins.
            this.Left = area.Right - this.Width;
            this.Top = area.Bottom - this.Height - 50;

            SystemSettings.RestoreWindowLocation(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            // The hook needs the HWND, which exists only from OnSourceInitialized onward, not in
            // the constructor.
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // Answering WM_MOUSEACTIVATE with MA_NOACTIVATE lets clicks reach the window
                // without activating it; every other message passes through unhandled.
                case WM_MOUSEACTIVATE:
                    handled = true;
                    return (IntPtr)MA_NOACTIVATE;
            }
            return IntPtr.Zero;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            var helper = new WindowInteropHelper(this);
            // The style is applied again on each activation, including the Activate() call in
            // ShowWindow.
            SetWindowLong(helper.Handle, GWL_EXSTYLE, GetWindowLong(helper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }

        public static Bitmap GenerateQRCode()
        {
            var manualUrl = "https://us.poll.example";
            if (PollingServer.Instance != null && PollingServer.IsServerConnected)
            {
                string shorturl = TorveFen.ShortCutServer;
                // When connected, the QR code points at the shortcut server path
                // /c/{CourseId}/{ClassId}; otherwise it points at the root of the polling domain
                // over https.
                manualUrl = string.Format("{0}/c/{1}/{2}", shorturl, PollingServer.Instance.CourseId, PollingServer.Instance.ClassId);
            }
            else
            {
                var server = TorveFen.PollingDomain;
                manualUrl = string.Format("https://{0}/", server);
            }

            using (var qrGenerator = new QRCodeGenerator())
            {
                using (var qrCodeData = qrGenerator.CreateQrCode(manualUrl, QRCodeGenerator.ECCLevel.M))
                {
                    using (var qrCode = new QRCode(qrCodeData))
                    {
                        // Uses error-correction level M and 20 pixels per QR module; the finished
                        // Bitmap outlives the using blocks that dispose the generator objects.
                        return qrCode.GetGraphic(20);
                    }
                }
            }
        }

        private static BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit decode the whole stream at once, which is why the
                // MemoryStream can be disposed when the using block ends.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }
    }
}
