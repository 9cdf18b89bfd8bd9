/*
 * Shows the join details for the polling session (QR code, join code and polling domain) in one
 * shared window. It adds a panel listing remote-poll receiver channels whenever RemotePollServer
 * has any. Static ShowWindow and CloseWindow manage the single instance. The window subscribes to
 * RemotePollServer's static events while loaded, drops them while closing, and refreshes the
 * receivers panel on each change. After its first activation it also keeps its centre fixed when
 * content changes its size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using QRCoder;
using RemotePollLib;
using PelriZa.Account;

namespace BelriDex.Dialogs
{
    /// <summary>
    /// Interaction logic for JoinWindow.xaml
    /// </summary>
    public partial class JoinWindow : Window
    {
        private static JoinWindow _instance;
        private JoinWindow()
        {
            InitializeComponent();
        }

        public static void ShowWindow()
        {
            // A window closed through its own button leaves _instance set, so this
            // presentation-source check is what catches it and builds a fresh window.
            if (_instance == null ||
                PresentationSource.FromVisual(_instance) == null ||
                PresentationSource.FromVisual(_instance).IsDisposed)
            {
                _instance = new JoinWindow();
            }

            _instance.imgQRCode.Source = BitmapToImageSource(GenerateQRCode());
            // Unlike JoinCodeWindow, this checks the instance's ConnectedToSession rather than a
            // static connection flag.
            if (DojoPolling.PollingServer.Instance != null && DojoPolling.PollingServer.Instance.ConnectedToSession)
            {
                _instance.lblJoinCode.Text = DojoPolling.PollingServer.Instance.JoinCode;
            }
            else
            {
                _instance.lblJoinCode.Text = "unknown";
            }

            _instance.lblPollDomain.Text = TorveFen.PollingDomain;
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

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // These events are static, so leaving the handlers attached would keep the closed
            // window reachable and still called.
            RemotePollServer.StatusChanged -= RemotePollServer_StatusChanged;
            RemotePollServer.ReceiversChanged -= RemotePollServer_ReceiversChanged;
        }

        /// <summary>
        /// Stays false through the initial layout so that first sizing never moves the window; the
        /// first activation sets it.
        /// </summary>
        private bool hasLoaded = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RemotePollServer.StatusChanged += RemotePollServer_StatusChanged;
            RemotePollServer.ReceiversChanged += RemotePollServer_ReceiversChanged;
            UpdateRemotePoll();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            hasLoaded = true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (hasLoaded)
            {
                // A zero previous height marks the first real layout, which is not treated as a
                // resize.
                if (sizeInfo.PreviousSize.Height > 0)
                {
                    if(sizeInfo.HeightChanged)
                        Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;

                    if(sizeInfo.WidthChanged)
                        Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void UpdateRemotePoll()
        {
            // The receivers panel appears only when the server is connected and has at least one
            // receiver; channel names are joined with ", ".
            if (RemotePollServer.IsConnected && RemotePollServer.Receivers.Count > 0)
            {
                lblChannels.Text = RemotePollServer.GetChannelDisplay(", ");
                pnlReceivers.Visibility = Visibility.Visible;
            }
            else
            {
                pnlReceivers.Visibility = Visibility.Collapsed;
            }
        }

        public static Bitmap GenerateQRCode()
        {
            var manualUrl = "https://us.poll.example";
            if (DojoPolling.PollingServer.Instance != null && DojoPolling.PollingServer.Instance.ConnectedToSession)
            {
                string shorturl = TorveFen.ShortCutServer;
                // Builds the same URL forms as JoinCodeWindow, but gated on ConnectedToSession.
                manualUrl = string.Format("{0}/c/{1}/{2}", shorturl, DojoPolling.PollingServer.Instance.CourseId, DojoPolling.PollingServer.Instance.ClassId);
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
                // OnLoad decodes during EndInit, so disposing the stream afterwards leaves the
                // image usable.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        private void TriggerUpdateRemotePoll(object data)
        {
            UpdateRemotePoll();
        }

        private void RemotePollServer_ReceiversChanged(object sender, EventArgs e)
        {
            // Receiver changes reach the controls through a Post to the context from GetUIContext,
            // and a null context skips the update. StatusChanged below calls UpdateRemotePoll
            // directly instead.
            var ctx = RemotePollServer.GetUIContext();
            ctx?.Post(TriggerUpdateRemotePoll, null);
        }

        private void RemotePollServer_StatusChanged(object sender, EventArgs e)
        {
            UpdateRemotePoll();
        }
    }
}
