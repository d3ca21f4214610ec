/*
 * Starts background file downloads and reports their progress, cancellation, failure or completion
 * to script callbacks through JSHelper. DownloadFile resolves the target path from a SHA-1 value
 * and records the task under its token in a shared dictionary. It passes the callback name, token
 * and file name as the WebClient user state, which both event handlers unpack. The completion
 * handler removes the token again, so a token can be reused once its download ends. CancelDownload
 * only asks the WebClient to stop; the cleanup happens later in the completion handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.ComponentModel;


namespace PPTZS
{
    public class DownloadManager
    {
        /// <summary>
        /// Active downloads keyed by caller token; an entry lives from DownloadFile until the
        /// completion handler runs.
        /// </summary>
        Dictionary<string, dlTask> _dlTasks;
        JSHelper _js;
        public DownloadManager(JSHelper js)
        {
            _js = js;
            _dlTasks = new Dictionary<string, dlTask>();
        }
        public void DownloadFile(string sha1, string url, string token,string progress_callback)
        {
            if (url.StartsWith("/"))
            {
                url = "http://" + AppConfig.Instance.DefaultServer + url;
            }
            var localFile = getLocalFileName(sha1);
            var fileName = Path.GetFileName(localFile);
            NameValueCollection extraData = new NameValueCollection(4);
            extraData.Add("call_back", progress_callback);
            extraData.Add("token", token);
            extraData.Add("filename", fileName);
            extraData.Add("sha1", sha1);
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
            dlTask dl_info = new dlTask(url,fileName,wc);
            try
            {
                // Dictionary.Add throws on an existing key, so a second request with a token still
                // in progress gets a status 0 callback instead of starting another download.
                _dlTasks.Add(token, dl_info);
            }
            catch (ArgumentException)
            {
                _js.CallBack(progress_callback,0, PPTZSMain.Properties.Resources.samedownload, "\"\"");
                return;
            }
            try
            {
                wc.DownloadFileAsync(new Uri(url), localFile, extraData);
            }
            catch
            {
                // Removing the entry when starting fails lets the same token be used again before
                // the exception is passed on.
                _dlTasks.Remove(token);
                throw;
            }
        }

        /// <summary>
        /// Returns 1 when a running download for the token was asked to cancel, and 0 when the
        /// token is unknown or cancelling threw.
        /// </summary>
        public int CancelDownload(string token)
        {
            dlTask dl_info = null;
            try
            {
                dl_info = _dlTasks[token];
                dl_info.wc.CancelAsync();
            }
            catch
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Builds the callback payload by plain formatting: for example, token "t1", type
        /// "Progress", data 40 and filename "a.zip" give {
        /// "token":"t1","callback_type":"Progress","data":40, "filename":"a.zip" }.
        /// </summary>
        private string makeDownloadJson(string token,string callback_type,int data=0,string filename="")
        {
            string json = string.Format("{{ \"token\":\"{0}\",\"callback_type\":\"{1}\",\"data\":{2}, \"filename\":\"{3}\" }}",
                token,
                callback_type,
                data,
                filename);
            return json;
        }
        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            NameValueCollection extraData = (NameValueCollection)e.UserState;
            var call_back = extraData["call_back"];
            var token = extraData["token"];
            var filename = extraData["filename"];

            _dlTasks.Remove(token);

            // A cancelled download reports success, then tries to delete the partial file; any
            // failure while deleting is ignored.
            if (e.Cancelled)
            {
                _js.CallBack(call_back,1, PPTZSMain.Properties.Resources.cancelSuccess,makeDownloadJson(token,"Cancel",0,filename));

                try
                {
                    string filepath = Path.Combine(AppConfig.Instance.DownloadPath, filename);
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                catch
                {
                }
                return;
            }
            if (e.Error != null)
            {
                _js.CallBack(call_back,0, e.Error.Message,makeDownloadJson(token,"Error",0,filename));
                return;
            }
            _js.CallBack(call_back,1, PPTZSMain.Properties.Resources.downloadFinish,makeDownloadJson(token,"Completed",0,filename));
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            NameValueCollection extraData = (NameValueCollection)e.UserState;
            var call_back = extraData["call_back"];
            var token = extraData["token"];
            var filename = extraData["filename"];

            _js.CallBack(call_back,1, PPTZSMain.Properties.Resources.progress,makeDownloadJson(token,"Progress",e.ProgressPercentage,filename));
        }

        /// <summary>
        /// Maps a SHA-1 value to "&lt;DownloadPath&gt;/&lt;sha1&gt;.zip" and creates the folder if
        /// needed. The full path must start with the full download folder plus a trailing
        /// separator. A value that resolves outside that folder, such as one containing "..\",
        /// therefore throws ArgumentException. The separator also stops a sibling folder such as
        /// "dl2" from matching "dl". An empty DownloadPath means the current directory.
        /// </summary>
        private string getLocalFileName(string sha1)
        {
            var downloadPath = AppConfig.Instance.DownloadPath;
            var localFile = Path.Combine(downloadPath, sha1 + ".zip");
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(downloadPath) ? "." : downloadPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            if (!Path.GetFullPath(localFile).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("sha1");
            }
            var folder = Path.GetDirectoryName(localFile);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return localFile;
        }
    }

}
