/*
 * Receives the NavigateError event of a web browser control through a dispatch-only COM event
 * interface and passes it on as .NET event data. The handler delegate gets the url, frame, status
 * code and cancel flag; Cancel is the only settable property, so a handler can change it after
 * construction.
 */
namespace PPTZS
{
    using Microsoft.Office.Interop.PowerPoint;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// The dispatch id routes NavigateError calls here. URL, frame and statusCode arrive as
        /// boxed objects, and cancel is in/out so the handler's answer goes back to the browser.
        /// </summary>
        [DispId(0x10f)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
    }

    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    /// <summary>
    /// The data of DWebBrowserEvents2.NavigateError.
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
            Cancel = cancel;
        }

        public string Url { get; private set; }
        public string Frame { get; private set; }
        public int StatusCode { get; private set; }
        public bool Cancel { get; set; }
    }
}
