/*
 * An xunit class fixture starts the server program once for the whole class on a free loopback
 * port, points the shared AppConfig and ServerSelector at it, and kills it when the class is done.
 * Each test starts the add-in on a fresh deck through its own Connect, answers dialogs with Ui,
 * and checks results in the server's data folder or through JSHelper requests. Tests change
 * AppConfig settings that later tests read, so they set or restore the ones they rely on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using PPTZSMain.Properties;
using Xunit;

namespace PPTZS.Tests
{
    public class NetworkTests : IClassFixture<NetworkTests.Server>
    {
        /// <summary>Starts the server stand-in on a free loopback port and points the add-in at it.</summary>
        public class Server : IDisposable
        {
            public readonly string Data = Path.Combine(TestEnv.Dir, "server");
            readonly Process process;

            public Server()
            {
                // Port 0 asks the system for any free port; the listener is stopped again so the
                // server process can bind that number.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                process = Process.Start(new ProcessStartInfo("mono", Path.Combine(ProgramRunner.BinDir, "ServerStandIn.exe") + " " + port + " " + Data) { UseShellExecute = false });
                // The address is written before reconnectServer is called, so the reconnect uses
                // this server.
                AppConfig.Instance.DefaultServer = "127.0.0.1:" + port;
                ServerSelector.Instance.reconnectServer();
                // A refused connection throws SocketException, which counts as not listening yet,
                // and Until retries for up to ten seconds.
                TestEnv.Until(() =>
                {
                    try
                    {
                        new TcpClient("127.0.0.1", port).Close();
                        return true;
                    }
                    catch (SocketException)
                    {
                        return false;
                    }
                });
            }

            public void Dispose()
            {
                process.Kill();
            }
        }

        readonly Server server;
        /// <summary>
        /// xunit builds a new instance per test, so each test gets its own Connect while the Server
        /// fixture is shared.
        /// </summary>
        readonly Connect connect = new Connect();
        ApplicationClass app;

        public NetworkTests(Server server)
        {
            // Init does nothing itself, but touching TestEnv runs its static constructor, which
            // sets the config and registry paths first.
            TestEnv.Init();
            this.server = server;
            // Update checks stay off so Start shows no update window; the update test turns them
            // on for its own run.
            AppConfig.Instance.AutoUpdate = false.ToString();
        }

        void Start()
        {
            app = TestEnv.Start(connect, TestEnv.UniqueDeck());
        }

        /// <summary>Adds the first slide with "share" ticked and waits until the server holds the asset.</summary>
        Asset Share(string title)
        {
            Start();
            app.SelectSlides(1);
            // The success message is off because Ui.Run gets just one answer, for the add dialog.
            AppConfig.Instance.ShowAddSuccessMessage = false.ToString();
            Ui.Run(() => connect.OnAdd(null), Ui.Fill("btnOK", "tbTitle", title, "cbShare", "True"));
            Asset asset = TestEnv.NewestAsset();
            // Waiting for 1.PNG under the newest asset's sha1 holds the test until the server has
            // the upload.
            TestEnv.WaitForFile(Path.Combine(server.Data, "files", asset.row.sha1, "1.PNG"));
            return asset;
        }

        static JObject Request(JSHelper js, string method, string sha1 = null, string token = "t", string sql = null)
        {
            var json = new JObject { ["method"] = method, ["sha1"] = sha1, ["url"] = "/files/" + sha1 + ".zip", ["token"] = token, ["callback"] = "cb", ["sql"] = sql };
            return JObject.Parse(js.RequestNC(json.ToString(), false));
        }

        [Fact]
        public void AnAssetAddedWithShareTickedIsUploaded()
        {
            Asset asset = Share("shared slide");
            // The server keeps the posted form url-encoded, so the title's space shows as +.
            Assert.Contains("title=shared+slide", File.ReadAllText(Path.Combine(server.Data, "assets", asset.row.sha1 + ".form")));
            Assert.Equal(File.ReadAllBytes(asset.ZipFile), File.ReadAllBytes(Path.Combine(server.Data, "files", asset.row.sha1 + ".zip")));
        }

        [Fact]
        public void ANetAssetIsDownloadedOnceCancelledVerifiedAndUsed()
        {
            Asset asset = Share("net slide");
            // These are copied out before delete; the zip path later shows the file gone and then
            // downloaded again.
            string sha1 = asset.row.sha1, pv = asset.row.pv.ToString(), password = asset.row.password, zip = asset.ZipFile;
            asset.delete();
            // A large (sparse) file on the server keeps a download running long enough to cancel it.
            using (FileStream f = File.Create(Path.Combine(server.Data, "files", "big.zip")))
            {
                // 64 << 20 is 67,108,864 bytes.
                f.SetLength(64 << 20);
            }
            var js = new JSHelper(new WebBrowser());
            string big = Path.Combine(AppConfig.Instance.DownloadPath, "big.zip");
            Request(js, "DownloadFile", "big");
            // big.zip appearing in DownloadPath shows the first download is running before the
            // second request and the cancel.
            TestEnv.Until(() => File.Exists(big));
            Request(js, "DownloadFile", sha1);
            // Status 1 means a download was cancelled; the partial big.zip is then removed and the
            // sha1 zip is not there. A second cancel with nothing running gives 0.
            Assert.Equal(1, (int)Request(js, "CancelDownload")["status"]);
            TestEnv.Until(() => !File.Exists(big));
            Assert.False(File.Exists(zip));
            Assert.Equal(0, (int)Request(js, "CancelDownload")["status"]);

            Request(js, "DownloadFile", sha1);
            long size = new FileInfo(Path.Combine(server.Data, "files", sha1 + ".zip")).Length;
            // The file can exist before it is complete, so the wait also compares its length with
            // the server's copy.
            TestEnv.Until(() => File.Exists(zip) && new FileInfo(zip).Length == size);
            Assert.True(js.AssetVerify(sha1, "ppSelectionSlides", pv, password, 1));
            Presentation p = app.ActivePresentation;
            js.AssetUse(sha1, "ppSelectionSlides", pv, password, 1, false);
            // The two-slide deck plus the one-slide asset gives 2 + 1 = 3, and slide 3 carries
            // slide 1's unique text.
            Assert.Equal(3, p.Slides.Count);
            Assert.Equal(p.Slides[1].Shapes[0].Text, p.Slides[3].Shapes[0].Text);
            // With true, the asset opens as a new presentation holding its one slide instead of
            // being inserted into p.
            js.AssetUse(sha1, "ppSelectionSlides", pv, password, 1, true);
            Assert.NotSame(p, app.ActivePresentation);
            Assert.Equal(1, app.ActivePresentation.Slides.Count);
        }

        [Fact]
        public void RequestNCReachesTheLibraryRefusesUnknownMethodsAndReconnects()
        {
            var js = new JSHelper(new WebBrowser());
            JObject r = Request(js, "NoSuchMethod");
            Assert.Equal(0, (int)r["status"]);
            Assert.Equal(Resources.invokeFailed, (string)r["info"]);
            // The unterminated string makes SQLite fail; its error text, quoting the bad token,
            // comes back in info.
            Assert.Contains("\"'a\"", (string)Request(js, "SQLiteExecuteReader", sql: "select 'a")["info"]);
            // A fresh GUID keeps the row apart from others; data holds the affected row count for
            // SQLiteExecute and an array of row objects keyed by column for SQLiteExecuteReader.
            string title = Guid.NewGuid().ToString();
            Assert.Equal(1, (int)Request(js, "SQLiteExecute", sql: "insert into assetType(title) values('" + title + "')")["data"]);
            Assert.Equal(title, (string)Request(js, "SQLiteExecuteReader", sql: "select * from assetType where title='" + title + "'")["data"][0]["title"]);
            Assert.Equal(1, (int)Request(js, "SQLiteExecute", sql: "delete from assetType where title='" + title + "'")["data"]);

            string saved = AppConfig.Instance.DefaultServer;
            AppConfig.Instance.DefaultServer = "localhost:1";
            js.ReConnectServer();
            Assert.Equal("http://localhost:1/assets", ServerSelector.Instance.mainUrl);
            AppConfig.Instance.DefaultServer = saved;
            js.ReConnectServer();
        }

        [Fact]
        public void AListedUpdateShowsItsWindowAtStartElseTheCheckSaysNoUpdate()
        {
            // The recording xdg-open first in PATH makes what the add-in opens land in a file.
            string opened = TestEnv.FakeOpener();
            string xml = Path.Combine(server.Data, "update.xml");
            File.WriteAllText(xml, "<Update><Version>9.9</Version><Detail>new</Detail><AppUrl>http://share.example/setup.exe</AppUrl></Update>");
            AppConfig.Instance.AutoUpdate = true.ToString();
            bool shown = false;
            var seen = Ui.Run(() =>
            {
                Start();
                // Until pumps window messages, which lets Ui's timer tick and answer the update
                // window Start brings up.
                TestEnv.Until(() => shown);
            }, f =>
            {
                shown = true;
                Ui.Fill("btnUpdate")(f);
            });
            AppConfig.Instance.AutoUpdate = false.ToString();
            Assert.Equal(new[] { Resources.updateTitle }, seen);
            Assert.Equal("http://share.example/setup.exe", TestEnv.WaitForFile(opened));

            // Without update.xml the check finds nothing: the second answer closes the message box
            // and cancels settings, so seen[1] is the message text.
            File.Delete(xml);
            seen = Ui.Run(() => connect.OnSettings(null), Ui.Fill("btnCheckUpdate"), f =>
            {
                f.DialogResult = DialogResult.OK;
                System.Windows.Forms.Application.OpenForms.OfType<FrmSettings>().Single().DialogResult = DialogResult.Cancel;
            });
            Assert.Equal(Resources.notNeedUpdate, seen[1]);
        }

        [Fact]
        public void SharingThePresentationOpensItsPageOnTheServer()
        {
            string opened = TestEnv.FakeOpener();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            string old = Environment.GetEnvironmentVariable("http_proxy");
            // http_proxy routes the add-in's and WebClient's HTTP requests through the local
            // server.
            Environment.SetEnvironmentVariable("http_proxy", "http://" + AppConfig.Instance.DefaultServer);
            try
            {
                Start();
                connect.OnShare(null);
                string url = TestEnv.WaitForFile(opened);
                Assert.StartsWith("http://share.example/share/", url);
                string page = new WebClient().DownloadString(url);
                Assert.Contains(new Uri(url).AbsolutePath + "/2.jpg", page);
            }
            finally
            {
                // Both the variable and the saved DefaultWebProxy are put back so later tests skip
                // the proxy.
                Environment.SetEnvironmentVariable("http_proxy", old);
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
