/*
 * Connects the hosted web page to the add-in. Registered as the browser's ObjectForScripting, so
 * page script can call AssetUse, AssetVerify and RequestNC directly. RequestNC takes a JSON
 * request with a "method" field and dispatches it to SQLite, the download manager or nothing. It
 * answers with a status/info/data JSON string, either returned directly or, in async mode, passed
 * to the script function named in the request's "callback" field. CallJS moves script calls onto
 * the browser's thread so background work can report back.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace PPTZS
{
    //用Newtonsoft.Json打包一次json传递给net，后端解析json调用接口，返回CJsonResult打包的json给js
    [ComVisibleAttribute(true)]
    public class JSHelper
    {
        /// <summary>
        /// A status of 1 means success and 0 means failure. data is spliced into the reply as raw
        /// JSON, which is why its default is the two-character literal "" (an empty JSON string).
        /// </summary>
        private class CJsonResult
        {
            public int status { get; set; }
            public string info { get; set; }
            public Object data { get; set; }

            public CJsonResult(int status)
            {
                this.status = status;
                this.info = string.Empty;
                this.data = "\"\"";
            }
        }

        private delegate void CallJSDelegate(string function_name, object[] ps);

        private WebBrowser _wb;
        private DownloadManager _dlMgr;

        public JSHelper(WebBrowser hostWB)
        {
            _wb = hostWB;
            // The helper registers itself for scripting before creating the download manager,
            // which receives this helper.
            _wb.ObjectForScripting = this;

            _dlMgr = new DownloadManager(this);
        }

        //直接插入
        public void AssetUse(string sha1, string ppSelectionType, string pv, string password, int slideCount, bool isOpen)
        {
            // isOpen only matters for slide assets; every other kind pastes through use. An
            // unknown ppSelectionType gives a null asset.
            Asset asset = Asset.fromData(sha1, ppSelectionType, pv, password, slideCount);
            if (isOpen && asset is SlideAsset)
            {
                SlideAsset slideAsset = (SlideAsset)asset;
                slideAsset.Open();
            }
            else
            {
                asset.use();
            }
        }

        public Boolean AssetVerify(string sha1, string ppSelectionType, string pv, string password, int slideCount)
        {
            Asset asset = Asset.fromData(sha1, ppSelectionType, pv, password, slideCount);
            Boolean result = true;
            try
            {
                // Any exception is reported as false, including the one thrown when an unknown
                // type yields a null asset.
                result = asset.verify();
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public string RequestNC(string json, bool async)
        {
            // In async mode this returns an empty string at once, and the result arrives only
            // through the callback. Sync mode returns the JSON reply directly.
            if (async)
            {
                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += new DoWorkEventHandler(bg_DoWork);
                bg.RunWorkerAsync(json);
                return string.Empty;
            }
            else
            {
                return RequestNCMain(json, false);
            }
        }

        public void ReConnectServer()
        {
            ServerSelector.Instance.reconnectServer();
            _wb.Navigate(ServerSelector.Instance.mainUrl);
        }

        public void CallJS(string function_name, Object[] ps)
        {
            if (function_name == null)
                return;
            // A call from another thread is re-invoked on the browser's thread, because the
            // WebBrowser document can only be touched there.
            if (_wb.InvokeRequired)
            {
                CallJSDelegate d = new CallJSDelegate(CallJS);
                _wb.Invoke(d, new object[] { function_name, ps });
            }
            else
            {
                _wb.Document.InvokeScript(function_name, ps);
            }
        }
        public void CallBack(string function_name, int status, string info, string data)
        {
            try
            {
                if (function_name != string.Empty)
                {
                    // info is escaped for JavaScript, but data goes in unescaped and must already
                    // be valid JSON. An empty function name sends nothing, and errors are ignored.
                    string json = string.Format("{{\"status\":{0}, \"info\":\"{1}\", \"data\":{2}}}", status, HttpUtility.JavaScriptStringEncode(info), data);
                    CallJS(function_name, new object[] { json });
                }
            }
            catch
            {

            }
        }

        private string RequestNCMain(string json, bool async)
        {
            CJsonResult r = new CJsonResult(1);
            Newtonsoft.Json.Linq.JObject jo = null;
            try
            {
                // Missing keys, invalid JSON or a failing call all end in the catch, which turns
                // them into status 0 with the exception message.
                jo = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
                string method = jo["method"].ToString();
                switch (method)
                {
                    case "SQLiteExecuteReader":
                        r.data = SQLiteHelper.Instance.GetJson(jo["sql"].ToString());
                        break;
                    case "SQLiteExecute":
                        int rowsAffected = SQLiteHelper.Instance.ExecuteNonQuery(jo["sql"].ToString());
                        // A write that changes at least one row tells the asset manager window to
                        // refresh, if it is open.
                        if (rowsAffected > 0)
                        {
                            if (FrmAssetManager.instance != null)
                            {
                                FrmAssetManager.instance.refreshShow();
                            }
                        }
                        // The count is inserted without quotes, so data reaches the page as a JSON
                        // number.
                        r.data = rowsAffected.ToString();
                        break;
                    case "DownloadFile":
                        // The callback name is passed on to the download manager. This reply only
                        // shows whether starting the download threw.
                        _dlMgr.DownloadFile(jo["sha1"].ToString(), jo["url"].ToString(), jo["token"].ToString(), jo["callback"].ToString());
                        break;
                    case "CancelDownload":
                        r.status = _dlMgr.CancelDownload(jo["token"].ToString());
                        break;
                    case "UseAsset":
                        break;
                    case "OpenAsset":
                        break;
                    default:
                        r.status = 0;
                        r.info = PPTZSMain.Properties.Resources.invokeFailed;
                        break;
                }
            }
            catch (Exception e)
            {
                r.status = 0;
                r.info = e.Message;
            }

            // The reply has the same shape as CallBack's, so page script can parse synchronous and
            // asynchronous results the same way.
            string result = string.Format("{{\"status\":{0}, \"info\":\"{1}\", \"data\":{2}}}", r.status, HttpUtility.JavaScriptStringEncode(r.info), r.data);
            if (async)
            {
                try
                {
                    // If parsing failed, jo is null and the thrown exception is ignored, so no
                    // callback is made.
                    string callback = jo["callback"].ToString();
                    CallJS(callback, new object[] { result });
                }
                catch
                {

                }
            }
            return result;
        }

        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            string json = (string)e.Argument;
            RequestNCMain(json, true);
        }
    }
}
