// Stands in for the product's web server: update info, asset upload and download, net-assets and ad pages, presentation share.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace ServerStandIn
{
    class Program
    {
        static string _data;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        const string Script = @"function x() { return window.external; }
function cb(j) { document.getElementById('m').innerText = j; }
function dl(i) { x().RequestNC(JSON.stringify({ method: 'DownloadFile', sha1: A[i][0], url: '/files/' + A[i][0] + '.zip', token: A[i][0], callback: 'cb' }), true); }
function cc(i) { cb(x().RequestNC(JSON.stringify({ method: 'CancelDownload', token: A[i][0] }), false)); }
function vf(i) { var a = A[i]; cb(x().AssetVerify(a[0], a[1], a[2], a[3], a[4]) ? 'Verified' : 'Not verified'); }
function us(i, o) { var a = A[i]; x().AssetUse(a[0], a[1], a[2], a[3], a[4], o); }
";

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            _data = Path.GetFullPath(args.Length > 1 ? args[1] : "server-data");
            foreach (string dir in new[] { "assets", "files", "share" })
            {
                Directory.CreateDirectory(Path.Combine(_data, dir));
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int c;
            while ((c = s.ReadByte()) >= 0 && c != '\n')
            {
                sb.Append((char)c);
            }
            return sb.ToString().TrimEnd('\r');
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream s = client.GetStream())
                {
                    Handle(s);
                }
            }
            catch
            {
            }
        }

        static void Handle(NetworkStream s)
        {
            string[] line = ReadLine(s).Split(' ');
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string h = ReadLine(s); h != ""; h = ReadLine(s))
            {
                int i = h.IndexOf(':');
                headers[h.Substring(0, i)] = h.Substring(i + 1).Trim();
            }
            if (headers.ContainsKey("Expect"))
            {
                Write(s, Latin1.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            }
            string len;
            byte[] body = new BinaryReader(s).ReadBytes(headers.TryGetValue("Content-Length", out len) ? int.Parse(len) : 0);
            string method = line[0];
            string path = Uri.UnescapeDataString(line[1].StartsWith("http") ? new Uri(line[1]).AbsolutePath : line[1].Split('?')[0]);
            string host = headers["Host"];
            string type = "text/plain; charset=utf-8";
            string text = null;
            byte[] reply = null;

            if (method == "GET" && path == "/update.xml")
            {
                string file = Path.Combine(_data, "update.xml");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Update>\n  <Version></Version>\n  <Detail></Detail>\n  <AppUrl></AppUrl>\n</Update>\n");
                }
                type = "text/xml";
                reply = File.ReadAllBytes(file);
            }
            else if (method == "POST" && path == "/upload")
            {
                string form = Encoding.UTF8.GetString(body);
                string sha1 = HttpUtility.ParseQueryString(form)["sha1"];
                File.WriteAllText(Path.Combine(_data, "assets", sha1 + ".form"), form);
                text = "http://" + host + "/upload/" + sha1;
            }
            else if (method == "POST" && path.StartsWith("/upload/"))
            {
                string sha1 = path.Substring(8);
                Directory.CreateDirectory(Path.Combine(_data, "files", sha1));
                using (ZipArchive zip = new ZipArchive(FilePart(body)))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        e.ExtractToFile(Path.Combine(_data, "files", e.Name.EndsWith(".zip") ? "" : sha1, e.Name), true);
                    }
                }
                text = "1";
            }
            else if (method == "POST" && path == "/Index/Index/UploadFromClient")
            {
                string id = Guid.NewGuid().ToString("N");
                string dir = Path.Combine(_data, "share", id);
                Directory.CreateDirectory(dir);
                MemoryStream part = FilePart(body);
                File.WriteAllBytes(dir + ".zip", part.ToArray());
                using (ZipArchive zip = new ZipArchive(part))
                {
                    foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)))
                    {
                        e.ExtractToFile(Path.Combine(dir, e.Name), true);
                    }
                }
                text = "http://" + host + "/share/" + id;
            }
            else if (method == "GET" && path == "/assets")
            {
                type = "text/html; charset=utf-8";
                text = AssetsPage();
            }
            else if (method == "GET" && path == "/ad")
            {
                type = "text/html; charset=utf-8";
                text = "<html><head><meta charset=\"utf-8\"></head><body style=\"margin:0\" onload=\"window.external.ShowAD(true, document.getElementById('ad').offsetHeight)\">"
                    + "<div id=\"ad\" style=\"height:60px;background:#eef;font:16px sans-serif;text-align:center;line-height:60px\">"
                    + Directory.GetFiles(Path.Combine(_data, "assets"), "*.form").Length + " assets shared on the server</div></body></html>";
            }
            else if (method == "GET" && (path.StartsWith("/files/") || path.StartsWith("/share/")))
            {
                string local = Path.Combine(_data, path.Substring(1));
                if (File.Exists(local))
                {
                    type = local.EndsWith(".zip") ? "application/zip" : local.EndsWith(".jpg") ? "image/jpeg" : "image/png";
                    reply = File.ReadAllBytes(local);
                }
                else if (path.StartsWith("/share/") && Directory.Exists(local))
                {
                    type = "text/html; charset=utf-8";
                    text = "<html><head><meta charset=\"utf-8\"></head><body style=\"background:#333;text-align:center\">"
                        + string.Concat(Directory.GetFiles(local).Select(Path.GetFileName).OrderBy(n => n.Length).ThenBy(n => n).Select(n => "<p><img src=\"" + path + "/" + n + "\" style=\"max-width:100%\"></p>"))
                        + "</body></html>";
                }
            }

            if (text != null)
            {
                reply = Encoding.UTF8.GetBytes(text);
            }
            Write(s, Latin1.GetBytes((reply == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0" : "HTTP/1.1 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: " + reply.Length) + "\r\nConnection: close\r\n\r\n"));
            if (reply != null)
            {
                Write(s, reply);
            }
        }

        static void Write(Stream s, byte[] data)
        {
            s.Write(data, 0, data.Length);
        }

        static MemoryStream FilePart(byte[] body)
        {
            string s = Latin1.GetString(body);
            int start = s.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            int end = s.IndexOf("\r\n" + s.Substring(0, s.IndexOf("\r\n", StringComparison.Ordinal)), start, StringComparison.Ordinal);
            return new MemoryStream(body, start, end - start);
        }

        static string AssetsPage()
        {
            StringBuilder js = new StringBuilder("var A = [];\n");
            StringBuilder html = new StringBuilder("<p><a href=\"#\" onclick=\"window.external.ReConnectServer(); return false;\">Reconnect server</a> <span id=\"m\"></span></p>");
            int i = 0;
            foreach (string file in Directory.GetFiles(Path.Combine(_data, "assets"), "*.form").OrderByDescending(File.GetLastWriteTime))
            {
                NameValueCollection r = HttpUtility.ParseQueryString(File.ReadAllText(file));
                int n = int.Parse(r["slide_count"]);
                js.Append("A.push([" + string.Join(", ", new[] { r["sha1"], r["ppSelectionType"], r["pv"], r["password"] }.Select(v => HttpUtility.JavaScriptStringEncode(v, true))) + ", " + n + "]);\n");
                html.AppendFormat("<div style=\"margin:8px 0\"><img src=\"/files/{0}/1.PNG\" width=\"160\" align=\"left\"><b>{1}</b><br>{2}<br>{3}, {4} slide(s)<br>"
                    + "<button onclick=\"dl({5})\">Download</button> <button onclick=\"cc({5})\">Cancel</button> <button onclick=\"vf({5})\">Verify</button> <button onclick=\"us({5}, false)\">Use</button>{6}<br clear=\"all\"></div>",
                    HttpUtility.UrlPathEncode(r["sha1"]), HttpUtility.HtmlEncode(r["title"]), HttpUtility.HtmlEncode(r["note"]), HttpUtility.HtmlEncode(r["type"]), n, i,
                    r["ppSelectionType"] == "ppSelectionSlides" ? " <button onclick=\"us(" + i + ", true)\">Open</button>" : "");
                i++;
            }
            return "<html><head><meta charset=\"utf-8\"><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><title>Net assets</title><script>\n" + Script + js
                + "</script></head><body style=\"font:14px sans-serif\">" + html + "</body></html>";
        }
    }
}
