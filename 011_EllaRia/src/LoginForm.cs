/*
 * Shows an embedded Chromium sign-in page and reports the outcome as one JSON line on standard
 * output when the form closes. The constructor initializes CEF and clears cookies. The Load
 * handler then creates the browser at the device authentication page and starts a polling timer.
 * Each address change is passed to the UI thread, where CheckLoginCompleted counts either a URL
 * ending in the success path or both token cookies for the account server as a finished sign-in,
 * copies that server's cookies into the result and closes the form. A main-frame HTTP error or a
 * page that does not load in time closes the form with an error, and closing with no result
 * reports a cancel.
 */
using CefSharp;
using CefSharp.Internals;
using CefSharp.WinForms;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace EllaRia
{
    public class LoginForm : Form
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        // GUI
        private System.ComponentModel.IContainer components;
        private CefSharp.WinForms.ChromiumWebBrowser brwLogin;
        private System.Windows.Forms.Label lblWait;
        private System.Windows.Forms.Timer tmrLogin;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Label lblUrl;
        private System.Windows.Forms.Label lblVersion;
        /// <summary>
        /// Stays null until a success, error or timeout sets it. FormClosing writes whatever is
        /// here, substituting a cancel result when it is null.
        /// </summary>
        internal LoginResult result;
        /// <summary>
        /// organization and userId are read only in DisplayLoginPage, so they must be set before
        /// the form is shown.
        /// </summary>
        internal string organization;
        internal string userId;
        private string currentAddress = String.Empty;
        internal DateTime startTime;
        /// <summary>
        /// This default is replaced by the first command-line argument. Cookie domains are matched
        /// against this string by substring.
        /// </summary>
        internal string accountServerUrl = "https://account.test.vendor.example";

        /// <summary>
        /// Set from CEF callbacks by a finished main-frame load or by loading going idle. Only the
        /// timer reads it.
        /// </summary>
        private bool hasLoadedPage = false;

        private delegate void CheckLoginCompletedDelegate(string location);
        private CheckLoginCompletedDelegate myCheckLoginCompletedDelegate;
        private delegate void CloseDelegate();
        private delegate void UpdateDelegate();
        private CloseDelegate myCloseDelegate;
        private UpdateDelegate myUpdateDelegate;

        private static string successPage = "/authenticate/success";

        /// <summary>
        /// Recomputed on every address change. Once it is true, later main-frame loads are no
        /// longer checked for HTTP errors.
        /// </summary>
        private bool hasCompletedLogin = false;

        /// <summary>
        /// Seconds allowed for the first page to load, counted from startTime. Time the user spends
        /// signing in afterwards is not limited, because the timer stops once the page has loaded.
        /// </summary>
        static int LOGIN_TIMEOUT = 120;      // 120 seconds

        public LoginForm()
        {
            // This setting governs System.Net connections made by this process, not the requests
            // Chromium makes itself.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            
            InitializeComponent();

            CefSettings s = new CefSettings();

            s.SetOffScreenRenderingBestPerformanceArgs();
            s.LogFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\CefSharp_login.log";
            s.LogSeverity = LogSeverity.Info;
            // The cache sits under roaming AppData and persists between runs.
            s.CachePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\login\\cache";

            // This must run before any ChromiumWebBrowser exists, and the browser is only created
            // later in DisplayLoginPage.
            Cef.Initialize(s);

            // Stored cookies are cleared before any page loads, because CheckLoginCompleted treats
            // the presence of the token cookies as a finished sign-in.
            Cef.GetGlobalCookieManager().DeleteCookies("", "");

            // These delegates are built once and reused by every BeginInvoke from CEF threads.
            myCloseDelegate = new CloseDelegate(CloseMethod);
            myUpdateDelegate = new UpdateDelegate(UpdateMethod);
            myCheckLoginCompletedDelegate = new CheckLoginCompletedDelegate(CheckLoginCompleted);
        }

        private void UpdateMethod()
        {
            lblUrl.Text = currentAddress;
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            DisplayLoginPage();
            // The timer was started just before, but its first tick cannot run until this handler
            // returns, because both run on the UI thread.
            startTime = DateTime.Now;
        }

        private void DisplayLoginPage()
        {
            // For example, organization 7 and userId u give ?organizationId=7&userId=u, userId
            // alone gives ?userId=u, and neither gives no query.
            string startUrl = accountServerUrl + "/authenticate/device";
            string queryString = null;

            if (!String.IsNullOrEmpty(organization))
            {
                queryString = "organizationId=" + organization;
            }
            if (!String.IsNullOrEmpty(userId))
            {
                if (queryString != null)
                    queryString += "&";
                queryString += "userId=" + userId;
            }
            if (!String.IsNullOrEmpty(queryString))
            {
                startUrl += "?" + queryString;
            }

            brwLogin = new ChromiumWebBrowser(startUrl);
            brwLogin.Dock = DockStyle.Fill;
            Controls.Add(brwLogin);
            // With Dock set to Fill, bringing the browser to the front makes it dock last, so it
            // takes the space that pnlBottom leaves.
            brwLogin.BringToFront();

            // This two-letter code, for example en, becomes the Accept-Language header on every
            // request.
            string cultureCode = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            brwLogin.MenuHandler = new MenuHandler();
            RequestHandler rh = new RequestHandler(cultureCode, new RequestHandler.RedirectEventHandler(Redirect_Handler));
            brwLogin.RequestHandler = rh;

            // No subscriber is attached to OfflineShortCutPressed, so Ctrl+Alt+O is only flagged
            // as a shortcut here.
            KeyboardHandler kh = new KeyboardHandler();
            brwLogin.KeyboardHandler = kh;

            brwLogin.LoadingStateChanged += BrwLogin_LoadingStateChanged;
            brwLogin.LoadError += BrwLogin_LoadError;
            brwLogin.FrameLoadEnd += BrwLogin_FrameLoadEnd;
            brwLogin.AddressChanged += BrwLogin_AddressChanged;

            // The designer sets no Interval, so the timer ticks at the WinForms default of 100 ms.
            tmrLogin.Start();
        }

        private void BrwLogin_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            logger.Trace($"Navigated to '{e.Address}'");
            // Written here on a CEF thread and read by UpdateMethod on the UI thread.
            currentAddress = e.Address;

            // Can't call directly because we are in a different thread. If we don't invoke then when we try to read the cookies then the other thread would lock its own data and that would timeout.
            BeginInvoke(myCheckLoginCompletedDelegate, e.Address);
            BeginInvoke(myUpdateDelegate);          // Handle on UI thread... 
        }

        /// <summary>
        /// Only main-frame loads before sign-in completes are judged. Status below 200 or 400 and
        /// above closes with an error, as in LoadHandler. A status of zero or less still counts as
        /// loaded.
        /// </summary>
        private void BrwLogin_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (e.Frame.IsMain && (hasCompletedLogin == false))
            {
                if (e.HttpStatusCode > 0)
                {
                    if ((e.HttpStatusCode < 200) || (e.HttpStatusCode >= 400))
                    {
                        logger.Error($"Load error {e.HttpStatusCode} for '{e.Url}'");
                        tmrLogin.Stop();

                        result = new LoginResult();
                        result.result = "error";
                        result.errorReason = $"HttpStatus code {e.HttpStatusCode.ToString()} when accessing '{e.Url}'";

                        // The result is set first so that FormClosing sees a non-null result and
                        // does not replace it with cancel.
                        BeginInvoke(myCloseDelegate);
                        return;
                    }
                }

                if (e.HttpStatusCode <= 0)
                {
                    logger.Error($"Load issue {e.HttpStatusCode} for '{e.Url}'");
                    hasLoadedPage = true;
                }
                else
                {
                    logger.Info($"Load {e.HttpStatusCode.ToString()} for '{e.Url}'");
                    hasLoadedPage = true;
                }
            }
        }

        private void BrwLogin_LoadError(object sender, LoadErrorEventArgs e)
        {
        }

        private void BrwLogin_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Any end of loading, for any frame or status, counts as a loaded page for the timer.
            if (e.IsLoading == false)
            {
                hasLoadedPage = true;
            }
        }

        private void CheckLoginCompleted(string location)
        {
            // Reset on each call, so each new address is judged on its own.
            hasCompletedLogin = false;
            if (location.EndsWith(successPage))
            {
                // This is the OLD login page. 3RD PARTY was able to do a 302 redirect when the login page was on the same ASPNET web project. We can't redirect to 
                // a different subdomain without the AirWatch certification
                hasCompletedLogin = true;
            }

            // Both names must be found. A fresh list is passed because HasCookies removes each
            // name it finds.
            if (HasCookies(new List<string> { "A_T", "I_T" }))     // Access and Id Tokens
            {
                hasCompletedLogin = true;
            }

            if (hasCompletedLogin)
            {
                logger.Info("Completed login");
                // BuildLoginResult reads the cookies again with a longer wait, so a success
                // reached through the URL alone still gets whatever cookies exist.
                BuildLoginResult();
                BeginInvoke(myCloseDelegate);
            }
        }

        /// <summary>
        /// Checks for the existance of all cookies with the given name. If all of them exist then return TRUE.
        /// </summary>
        /// <param name="cookieNames"></param>
        /// <returns></returns>
        private bool HasCookies(List<string> cookieNames)
        {
            CookieVisitor cookieVisitor = new CookieVisitor();
            Cef.GetGlobalCookieManager().VisitUrlCookies(accountServerUrl, true, cookieVisitor);

            // Hate to do this, but the visitor pattern doesn't seem to work
            DateTime startTime = DateTime.Now;
            // If no cookie is visited at all, IsDone stays false and the loop runs the full 200
            // ms. DoEvents pumps UI messages, so other queued delegates can run inside this loop.
            while ((cookieVisitor.IsDone == false) && ((DateTime.Now - startTime).TotalMilliseconds < 200))
            {
                System.Windows.Forms.Application.DoEvents();
            }

            if ((cookieVisitor != null) && (cookieVisitor.Exception == null))
            {
                foreach (System.Net.Cookie cookie in cookieVisitor.Cookies)
                {
                    // The match is a substring test against accountServerUrl, so a domain equal to
                    // the server's host, or a leading-dot parent domain that appears in the URL,
                    // counts. A name already removed is skipped, so duplicates are harmless.
                    if (accountServerUrl.Contains(cookie.Domain) && cookieNames.Contains(cookie.Name))
                    {
                        cookieNames.Remove(cookie.Name);
                    }
                }
            }

            // After an empty visit or a visitor exception, the names remain in the list and the
            // result is false.
            return (cookieNames.Count == 0);
        }

        #region Handlers

        private void Redirect_Handler(string location)
        {
            logger.Trace($"Redirect to '{location}'");
        }

        #endregion Handlers

        private void CloseMethod()
        {
            Close();
        }

        private void LoginForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            logger.Trace("Closing Login form");
            if (result == null)
            {
                result = new LoginResult();
                result.result = "cancel";
            }

            // The whole result is written as one JSON object with the fields result, errorReason
            // and cookies. Flush pushes it out before the process can exit after Application.Run
            // returns.
            Console.WriteLine(JsonConvert.SerializeObject(result));
            Console.Out.Flush();
            logger.Trace("Sent output");
        }

        private void BuildLoginResult()
        {
            logger.Trace("Building login results");

            result = new LoginResult();
            result.result = "success";

            CookieVisitor cookieVisitor = new CookieVisitor();
            Cef.GetGlobalCookieManager().VisitUrlCookies(accountServerUrl, true, cookieVisitor);

            // Hate to do this, but the visitor pattern doesn't seem to work
            DateTime startTime = DateTime.Now;
            // This waits up to 1000 ms, and if the visit has not finished by then, the cookies
            // read so far are used and the result still says success.
            while ((cookieVisitor.IsDone == false) && ((DateTime.Now - startTime).TotalMilliseconds < 1000))
            {
                System.Windows.Forms.Application.DoEvents();
            }

            if (cookieVisitor == null)
            {
                logger.Error("Unable to read authentication cookies");

                result.result = "error";
                result.errorReason = "Unabled to read authentication cookies";
            }
            else if (cookieVisitor.Exception != null)
            {
                logger.Error("Exception reading authentication cookies");
                result.result = "error";
                result.errorReason = "Exception attempting to read authentication cookies";
            }
            else
            {
                int i = 0;
                // i advances only when a cookie is kept, because RemoveAt shifts the next cookie
                // into slot i. For example, with [other-domain, server-domain], the first is
                // removed, the second moves to slot 0, is kept, and the loop ends at i = 1.
                while (i < cookieVisitor.Cookies.Count)
                {
                    if (accountServerUrl.Contains(cookieVisitor.Cookies[i].Domain) == false)
                    {
                        cookieVisitor.Cookies.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                // When no cookie matches, result.cookies stays null and is written as null in the
                // JSON.
                if (cookieVisitor.Cookies.Count > 0)
                {
                    result.cookies = new List<LoginCookie>();
                    foreach (System.Net.Cookie cookie in cookieVisitor.Cookies)
                    {
                        result.cookies.Add(new LoginCookie(cookie.Name, cookie.Value, cookie.Domain));
                    }
                }
            }
        }

        private void tmrLogin_Tick(object sender, EventArgs e)
        {
            if (hasLoadedPage == true)
            {
                logger.Trace("Page finished loading");

                // The timer stops for good here, so the timeout below no longer applies once the
                // page has shown.
                tmrLogin.Stop();
                lblWait.Visible = false;
            }
            else if (DateTime.Now > startTime.AddSeconds(LOGIN_TIMEOUT))
            {
                logger.Error("Timed out loading page");

                result = new LoginResult();
                result.result = "error";
                result.errorReason = "timeout";
                // Tick runs on the UI thread, so Close can be called directly, unlike the
                // BeginInvoke used from CEF callbacks.
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the labels and panel from resources and wires Load, FormClosing, FormClosed and
        /// the timer's Tick. The timer itself gets no settings here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.lblWait = new System.Windows.Forms.Label();
            this.tmrLogin = new System.Windows.Forms.Timer(this.components);
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.lblUrl = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblWait
            // 
            resources.ApplyResources(this.lblWait, "lblWait");
            this.lblWait.Name = "lblWait";
            // 
            // tmrLogin
            // 
            this.tmrLogin.Tick += new System.EventHandler(this.tmrLogin_Tick);
            // 
            // pnlBottom
            // 
            this.pnlBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlBottom.Controls.Add(this.lblUrl);
            this.pnlBottom.Controls.Add(this.lblVersion);
            resources.ApplyResources(this.pnlBottom, "pnlBottom");
            this.pnlBottom.Name = "pnlBottom";
            // 
            // lblUrl
            // 
            resources.ApplyResources(this.lblUrl, "lblUrl");
            this.lblUrl.Name = "lblUrl";
            // 
            // lblVersion
            // 
            resources.ApplyResources(this.lblVersion, "lblVersion");
            this.lblVersion.Name = "lblVersion";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.lblWait);
            this.Name = "LoginForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoginForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LoginForm_FormClosed);
            this.Load += new System.EventHandler(this.LoginForm_Load);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
