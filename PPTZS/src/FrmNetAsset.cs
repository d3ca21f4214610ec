/*
 * Shows the server's asset pages in a browser and keeps the open window in a static field, where
 * other code can reach it. A WebBrowser subclass hooks the browser's DWebBrowserEvents2 connection
 * point so that a failed navigation raises a NavigateError event. The sink receives the COM call,
 * turns its arguments into event args, lets the window handle them and passes the cancel flag
 * back. The window answers an error by showing a local page with a reconnect link.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PPTZS
{
    /// <summary>
    /// The net-assets window: the server's asset pages in a browser that reaches the add-in
    /// through JSHelper.
    /// </summary>
    public class FrmNetAsset : System.Windows.Forms.Form
    {
        private NavigateErrorWebBrowser browser;

        /// <summary>
        /// Points at the most recently created window; closing a window sets it back to null.
        /// </summary>
        public static FrmNetAsset instance;

        public FrmNetAsset()
        {
            instance = this;
            InitializeComponent();
            new JSHelper(this.browser);
            this.browser.Navigate(ServerSelector.Instance.mainUrl);
        }

        private void InitializeComponent()
        {
            this.browser = new NavigateErrorWebBrowser();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.Name = "browser";
            this.browser.ScriptErrorsSuppressed = true;
            this.browser.NavigateError += new WebBrowserNavigateErrorEventHandler(this.browser_NavigateError);
            // 
            // FrmNetAsset
            // 
            this.ClientSize = new System.Drawing.Size(1000, 680);
            this.Controls.Add(this.browser);
            this.Name = "FrmNetAsset";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = global::PPTZSMain.Properties.Resources.netAssets;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmNetAsset_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Replaces the failed page with a local one whose link reconnects through JSHelper.
        /// </summary>
        private void browser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            // The meta tag declares UTF-8 so the resource text displays correctly; the link calls
            // ReConnectServer on window.external, the scripting object set up for this browser.
            this.browser.DocumentText = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body><p>"
                + global::PPTZSMain.Properties.Resources.connectFailed
                + " <a href=\"#\" onclick=\"window.external.ReConnectServer();return false;\">"
                + global::PPTZSMain.Properties.Resources.reconnect + "</a></p></body></html>";
        }

        private void FrmNetAsset_FormClosed(object sender, FormClosedEventArgs e)
        {
            instance = null;
        }
    }

    /// <summary>
    /// A WebBrowser that raises NavigateError, which the browser reports only through its
    /// DWebBrowserEvents2 connection point.
    /// </summary>
    public class NavigateErrorWebBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie cookie;

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            // Attached after the base sink, so the control's usual events keep working alongside
            // this one.
            cookie = new AxHost.ConnectionPointCookie(this.ActiveXInstance, new NavigateErrorSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // The null check lets DetachSink run when no cookie was made; disconnecting first
            // releases the sink before the base detach.
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        internal void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            if (NavigateError != null)
            {
                NavigateError(this, e);
            }
        }
    }

    /// <summary>
    /// The browser calls NavigateError on this sink when a navigation fails.
    /// </summary>
    public class NavigateErrorSink : StandardOleMarshalObject, DWebBrowserEvents2
    {
        private NavigateErrorWebBrowser browser;

        public NavigateErrorSink(NavigateErrorWebBrowser browser)
        {
            this.browser = browser;
        }

        public void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
        {
            WebBrowserNavigateErrorEventArgs e = new WebBrowserNavigateErrorEventArgs((string)URL, (string)frame, (int)statusCode, cancel);
            browser.OnNavigateError(e);
            // Copies the handler's choice back through the ref parameter, which is how the browser
            // learns whether to cancel.
            cancel = e.Cancel;
        }
    }
}
