/*
 * Models a saved asset and the files that belong to it. AssetRow holds the record's fields and a
 * dirty flag. Asset wraps a row and builds every disk path from the download folder and the row's
 * sha1. The fromData overloads pick the concrete subclass from a selection-type string and fill
 * the row from a PowerPoint selection, a database reader, an existing row or loose values. verify
 * makes sure the zip exists, unpacks it once if needed and has the subclass rebuild missing
 * thumbnails. save writes the row only when it is dirty. Upload posts metadata first, then sends a
 * zip of the package and thumbnails to the URL the server returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using PPTZS;
using System.ComponentModel;
using PPTZSMain.Properties;
using System.Net;
using System.Security.Cryptography;
using System.Collections;
using System.Globalization;
using System.Web;

namespace PPTZS
{
    /// <summary>
    /// A plain record of one asset. Every setter sets isChange, but only when the new value differs
    /// from the stored one. Because fromData fills fields through these setters, a row loaded from
    /// the database comes back marked as changed for any value that differs from its default.
    /// </summary>
    [Serializable]
    public class AssetRow
    {
        /// <summary>
        /// -1 marks a row that has never been inserted. save inserts when id is negative and
        /// updates otherwise, and delete only removes a database row when id is above zero.
        /// </summary>
        private int _id = -1;
        private string _sha1 = string.Empty;
        private string _title = string.Empty;
        private string _note = string.Empty;
        private int _slidecount;
        private string _time = string.Empty;
        private int _type_id;
        private int _pv;
        private string _ppSelectionType = string.Empty;
        private int _size;
        private string _msoShapeType = string.Empty;
        private string _password = string.Empty;

        /// <summary>
        /// Only save clears this flag, after a successful write. Setting a value back to its
        /// earlier content still leaves the flag set.
        /// </summary>
        public bool isChange = false;

        public int id
        {
            get 
            { return _id; }
            set 
            {
                // Comparing before assigning keeps isChange false when the same value is written
                // again. Every other setter in this class follows the same pattern.
                if (_id != value)
                {
                    isChange = true;
                    _id = value; 
                }
            }
        }
        public string sha1
        {
            get { return _sha1; }
            set 
            { 
                if (_sha1 != value)
                {
                    isChange = true;
                    _sha1 = value;
                }
            }
        }
        public string title
        {
            get { return _title; }
            set 
            { 
                if (_title != value)
                {
                    isChange = true;
                    _title = value;
                }
            }
        }
        public string note
        {
            get { return _note; }
            set 
            { 
                if (_note != value)
                {
                    isChange = true;
                    _note = value;
                }
            }
        }
        public int slideCount
        {
            get { return _slidecount; }
            set 
            { 
                if (_slidecount != value)
                {
                    isChange = true;
                    _slidecount = value;
                }
            }
        }
        public string time
        {
            get { return _time; }
            set 
            { 
                if (_time != value)
                {
                    isChange = true;
                    _time = value;
                }
            }
        }
        public int type_id
        {
            get { return _type_id; }
            set 
            { 
                if (_type_id != value)
                {
                    isChange = true;
                    _type_id = value;
                }
            }
        }
        public int pv
        {
            get { return _pv; }
            set 
            { 
                if (_pv != value)
                {
                    isChange = true;
                    _pv = value;
                }
            }
        }
        public string ppSelectionType
        {
            get { return _ppSelectionType; }
            set 
            { 
                if (_ppSelectionType != value)
                {
                    isChange = true;
                    _ppSelectionType = value;
                }
            }
        }
        public int size
        {
            get { return _size; }
            set {
                if (_size != value)
                {
                    isChange = true;
                    _size = value;
                }
            }
        }
        public string msoShapeType
        {
            get { return _msoShapeType; }
            set 
            { 
                if (_msoShapeType != value)
                {
                    isChange = true;
                    _msoShapeType = value;
                }
            }
        }
        public string password
        {
            get { return _password; }
            set 
            { 
                if (_password != value)
                {
                    isChange = true;
                    _password = value;
                }
            }
        }
    }

    /// <summary>
    /// Subclasses supply use, RebuildThumbs and initAssetFromPPT. This base class owns the row, the
    /// path layout, verification, persistence, deletion and upload.
    /// </summary>
    public abstract class Asset
    {
        public AssetRow row;

        private string _basedir;
        private System.ComponentModel.BackgroundWorker bwUpload;
        public abstract void use();
        protected abstract bool RebuildThumbs();
        public abstract void initAssetFromPPT();

        protected string BaseDir
        {
            get
            {
                // The path is read from AppConfig once and then cached, so a later change to the
                // configured download path does not affect this instance.
                if (_basedir == null)
                {
                    _basedir = AppConfig.Instance.DownloadPath;
                }
                return _basedir;
            }
        }

        /// <summary>
        /// Both properties read through the PPTGuider singleton on every access, so they reflect
        /// the current application and selection rather than a snapshot.
        /// </summary>
        protected Microsoft.Office.Interop.PowerPoint.Application ppt { get { return PPTGuider.Instance.ppt; } }
        protected Microsoft.Office.Interop.PowerPoint.Selection sel { get { return PPTGuider.Instance.Selection; } }

        /// <summary>
        /// An empty value makes MainFile fall back to the computed name. verify sets this field
        /// when it finds a presentation file with another name in the unpack folder.
        /// </summary>
        private string _mainFile = string.Empty;
        public Asset()
        {
            row = new AssetRow();
        }

        /// <summary>
        /// Starts the upload on a BackgroundWorker and returns at once. The catch only covers
        /// creating and starting the worker; nothing that happens inside bwUpload_DoWork comes back
        /// to this method.
        /// </summary>
        public void Upload()
        {
            try
            {
                bwUpload = new BackgroundWorker();
                bwUpload.DoWork += new DoWorkEventHandler(bwUpload_DoWork);
                bwUpload.RunWorkerAsync();
            }
            catch (Exception)
            {

                
            }
        }

        /// <summary>
        /// Runs in two phases. First it posts the row's metadata as a form body to the configured
        /// upload URL and reads the response text as the file destination. Then it posts a zip of
        /// the package and all thumbnails to that destination.
        /// </summary>
        private void bwUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Net.WebClient myWebClient = new System.Net.WebClient();
            string uploadUrl = string.Empty;
            try
            {
                // Turns type_id into its title from assetType, so the server receives the type
                // name rather than the local id.
                string type = (string)SQLiteHelper.Instance.ExecuteScalar("select title from assetType where id=" + row.type_id);
                type = HttpUtility.UrlEncode(type);
                string note = HttpUtility.UrlEncode(row.note);
                string title = HttpUtility.UrlEncode(row.title);
                // Only type, note and title are URL-encoded. sha1, pv, the selection and shape
                // types, password and the numbers go into the body as they are.
                string postUrl = string.Format("sha1={0}&note={1}&title={2}&slide_count={3}&type={4}&pv={5}&ppSelectionType={6}&msoShapeType={7}&password={8}&size={9}", row.sha1, note, title, row.slideCount, type, row.pv, row.ppSelectionType, row.msoShapeType, row.password, row.size);
                myWebClient.Headers.Add("content-type", "application/x-www-form-urlencoded");
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postUrl);
                // Any exception from the query or this request ends the upload with no report.
                byte[] buffer = myWebClient.UploadData(ServerSelector.Instance.uploadURL, data);
                uploadUrl = System.Text.Encoding.UTF8.GetString(buffer);
            }
            catch
            {

                return;
            }
            // If the reply is empty or does not begin with "http", no zip is built and nothing
            // more is sent.
            if (string.IsNullOrEmpty(uploadUrl) || !uploadUrl.StartsWith("http"))
            {
                return;
            }
            string tfile = Path.Combine(BaseDir, row.sha1 + "_upload.zip");
            ArrayList list = new ArrayList();
            // The list holds the stored package zip plus both PNGs for each slide. For example,
            // with slideCount 2 it holds five paths: the zip, ribbon1.PNG, 1.PNG, ribbon2.PNG and
            // 2.PNG.
            list.Add(ZipFile);
            for (int i = 1; i <= row.slideCount; i++)
            {
                list.Add(Path.Combine(UnpackDir, "ribbon" + i.ToString() + ".PNG"));
                list.Add(Path.Combine(UnpackDir, i.ToString() + ".PNG"));
            }
           
            // This zip gets an empty password, unlike the package zip, which uses row.password.
            CommonTool.zip(list, tfile, "");
            if (File.Exists(tfile))
            {
                try
                {
                    // The loop runs for i = 1 and i = 0, so the file is posted at most twice. It
                    // stops after the first reply that is exactly "1".
                    for (int i = 1; i >= 0; i--)
                    {
                        byte[] responseArray = myWebClient.UploadFile(uploadUrl, "POST", tfile);
                        string result = System.Text.Encoding.UTF8.GetString(responseArray);
                        if (result == "1")
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // The temporary zip is deleted whether the posts succeed, fail or throw.
                    File.Delete(tfile);
                }
            }
        }

        /// <summary>
        /// When sha1 is set, removes the package zip and the unpacked folder, ignoring errors on
        /// each. It then deletes the database row only if the row was ever inserted.
        /// </summary>
        public void delete()
        {
            if (!string.IsNullOrEmpty(row.sha1))
            {
                string tfile = Path.Combine(BaseDir, row.sha1 + ".zip");
                if (File.Exists(tfile))
                {
                    try
                    {
                        File.Delete(tfile);
                    }
                    catch
                    {
                    }
                }
                
                string tdir = Path.Combine(BaseDir, row.sha1);
                if (Directory.Exists(tdir))
                {
                    try
                    {
                        Directory.Delete(tdir, true);
                    }
                    catch
                    {
                    }
                }
            }
            if (row.id > 0)
            {
                SQLiteHelper.Instance.Delete("assets", "id=" + row.id.ToString());
            }
        }

        /// <summary>
        /// Builds an asset from the current PowerPoint selection. Throws when the active
        /// presentation is read-only. Returns null for any selection that is not slides, shapes or
        /// text.
        /// </summary>
        public static Asset fromPPT()
        {
            if (PPTGuider.Instance.ppt.ActivePresentation.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                throw new Exception("Documento atual como somente leitura e não pode ser extraído material!");
            }

            Asset asset = fromData(PPTGuider.Instance.Selection.Type.ToString());
            if (asset == null)
            {
                return null;
            }

            // Shapes record their shape-range type and text records msoTextEffect. For slides,
            // msoShapeType stays an empty string.
            if (asset.row.ppSelectionType == PpSelectionType.ppSelectionShapes.ToString())
            {
                asset.row.msoShapeType = PPTGuider.Instance.Selection.ShapeRange.Type.ToString();
            }
            else if (asset.row.ppSelectionType == PpSelectionType.ppSelectionText.ToString())
            {
                asset.row.msoShapeType = Microsoft.Office.Core.MsoShapeType.msoTextEffect.ToString();
            }
            else if (asset.row.ppSelectionType != PpSelectionType.ppSelectionSlides.ToString())
            {
                return null;
            }

            // The application Version is parsed with invariant culture and converted to int, so
            // "16.0" becomes 16. Convert.ToInt32 rounds a fractional part rather than cutting it
            // off.
            asset.row.pv = Convert.ToInt32(Convert.ToDouble(PPTGuider.Instance.ppt.Version, CultureInfo.InvariantCulture));
            // The subclass captures the selection here. In ShapeAsset this step also fills
            // slideCount, sha1, password and size.
            asset.initAssetFromPPT();
            return asset;
        }

        /// <summary>
        /// Maps a selection-type string to a subclass: slides to SlideAsset, shapes or text to
        /// ShapeAsset, and the literal ppSelectionTemplate to TemplateAsset. Anything else returns
        /// null. The string is stored unchanged, so a text selection starts out as ppSelectionText.
        /// </summary>
        private static Asset fromData(string assetType)
        {
            Asset asset = null;
            if (assetType == PpSelectionType.ppSelectionSlides.ToString())
            {
                asset = new SlideAsset();
            }
            else if (assetType == PpSelectionType.ppSelectionShapes.ToString() || assetType == PpSelectionType.ppSelectionText.ToString())
            {
                asset = new ShapeAsset();
            }
            else if (assetType == "ppSelectionTemplate")
            {
                asset = new TemplateAsset();
            }
            if (asset == null)
            {
                return null;
            }
            asset.row.ppSelectionType = assetType;
            return asset;
        }

        /// <summary>
        /// Ends with a directory separator, so callers can append file names to it.
        /// </summary>
        public string UnpackDir
        {
            get
            {
                return Path.Combine(BaseDir, row.sha1 + Path.DirectorySeparatorChar);
            }
        }

        public string MainFile
        {
            get
            {
                // An explicitly set path wins. Otherwise the result is "1.pptx" or "1.ppt" inside
                // UnpackDir, chosen by getMainFilename.
                if (_mainFile != string.Empty)
                {
                    return _mainFile;
                }
                return Path.Combine(UnpackDir, getMainFilename());
            }
            set
            {
                _mainFile = value;
            }
        }

        public List<string> SlideThumbs
        {
            get
            {
                List<string> list = new List<string>();
                // Builds a new list on every read, with one path per slide numbered from 1. An
                // empty list results when slideCount is zero.
                for (int i = 1; i <= row.slideCount; i++)
                {
                    list.Add(Path.Combine(UnpackDir, i.ToString()+".PNG"));
                }
                return list;
            }
        }

        public string FirstSlideThumb
        {
            get
            {
                return Path.Combine(UnpackDir, "1.PNG");
            }
        }

        public string RibbonThumb
        {
            get
            {
                return Path.Combine(UnpackDir, "ribbon1.PNG");
            }
        }
        public List<string> RibbonThumbs
        {
            get
            {
                List<string> list = new List<string>();
                for (int i = 1; i <= row.slideCount; i++)
                {
                    list.Add(Path.Combine(UnpackDir, "ribbon"+i.ToString()+".PNG"));
                }
                return list;
            }
        }

        public string ZipFile
        {
            get
            {
                // The package zip sits beside the unpack folder, not inside it: BaseDir/<sha1>.zip
                // next to BaseDir/<sha1>/.
                return Path.Combine(BaseDir, row.sha1 + ".zip");
            }
        }

        /// <summary>
        /// Reads columns by position, so it depends on the assets table's order: id, sha1, note,
        /// title, slide count, time, type_id, pv, selection type, shape type, password, size.
        /// Column 8 is read first because it decides the subclass.
        /// </summary>
        public static Asset fromData(IDataReader rs)
        {
            Asset asset = fromData(rs.GetString(8));
            if (asset == null)
            {
                return null;
            }
            asset.row.id = rs.GetInt32(0);
            asset.row.sha1 = rs.GetString(1);
            asset.row.note = rs.GetString(2);
            asset.row.title = rs.GetString(3);
            asset.row.slideCount = rs.GetInt32(4);
            asset.row.time = rs.GetString(5);
            asset.row.type_id = rs.GetInt32(6);
            asset.row.pv = rs.GetInt32(7);
            asset.row.msoShapeType = rs.GetString(9);
            asset.row.password = rs.GetString(10);
            asset.row.size = rs.GetInt32(11);
            return asset;
        }
        /// <summary>
        /// The given row replaces the new one rather than being copied, so the caller and the asset
        /// share the same instance.
        /// </summary>
        public static Asset fromData(AssetRow row)
        {
            Asset asset = fromData(row.ppSelectionType);
            if (asset == null)
            {
                return null;
            }
            asset.row = row;
            return asset;
        }
        /// <summary>
        /// Builds an asset that has no local table entry: id stays -1, and pv text is converted the
        /// same way fromPPT converts the application version.
        /// </summary>
        public static Asset fromData(string sha1, string ppSelectionType, string pv, string password, int slideCount)
        {
            Asset asset = fromData(ppSelectionType);
            if (asset == null)
            {
                return null;
            }
            asset.row.sha1 = sha1;
            asset.row.pv = Convert.ToInt32(Convert.ToDouble(pv, CultureInfo.InvariantCulture));
            asset.row.password = password;
            asset.row.slideCount = slideCount;
            return asset;
        }
        /// <summary>
        /// Hands the first matching record to the reader overload. Returns null when no row matches
        /// or the stored type is unknown.
        /// </summary>
        public static Asset fromData(int asset_id)
        {
            Asset asset = null;
            string sql = string.Format("select * from assets where id={0}", asset_id);
            SQLiteHelper.Instance.ExecuteReader(sql, delegate(IDataReader rs)
            {
                if (rs.Read())
                {
                    asset = fromData(rs);
                }
            });
            return asset;
        }
        /// <summary>
        /// A pv of 11 gives the .ppt extension and any other value gives .pptx. The base name is
        /// always "1".
        /// </summary>
        protected string getMainFilename()
        {
            string ext = ".pptx";
            if (row.pv == 11)
            {
                ext = ".ppt";
            }
            return "1" + ext;
        }

        /// <summary>
        /// Returns true only when three things hold: the zip exists, a presentation file is found
        /// in UnpackDir (unzipping at most once to produce it), and every slide has both PNGs after
        /// any rebuild.
        /// </summary>
        public bool verify()
        {
            if (!File.Exists(ZipFile))
            {
                return false;
            }

            bool has_unpack = false;
            // This loop passes at most twice: scan the folder, unzip, scan again. If the file is
            // still missing after the unzip, verify returns false.
            while (!File.Exists(MainFile))
            {
                try
                {
                    // Takes the first file whose extension contains "pot" or "ppt", so MainFile
                    // can end up as a template file rather than 1.pptx. If the folder does not
                    // exist yet, this throws; the error is ignored and the code goes on to unzip.
                    string[] files = Directory.GetFiles(this.UnpackDir);
                    foreach (string f in files)
                    {
                        if (Path.GetExtension(f).Contains("pot") || Path.GetExtension(f).Contains("ppt"))
                        {
                            this.MainFile = f;
                            break;
                        }
                    }
                }
                catch
                {

                }
                
                if (File.Exists(MainFile))
                {
                    break;
                }
                if (has_unpack)
                {
                    return false;
                }

                // The row's password opens the package zip, which CalSha1AndCreateThumbAndZip
                // created with that same password.
                CommonTool.unzip(ZipFile, UnpackDir, row.password);
                has_unpack = true;
            }

            for (int i = 1; i <= row.slideCount; i++)
            {
                string slidepng = Path.Combine(UnpackDir, i.ToString() + ".PNG");
                string ribbonpng = Path.Combine(UnpackDir, "ribbon" + i.ToString() + ".PNG");
                if (!File.Exists(slidepng) || !File.Exists(ribbonpng))
                {
                    // RebuildThumbs is called once for each slide whose pair of PNGs is
                    // incomplete. A single false result fails the whole verification.
                    if (!RebuildThumbs())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gives the same file as FirstSlideThumb but builds the path without UnpackDir's trailing
        /// separator. Returns an empty string when sha1 or BaseDir is empty.
        /// </summary>
        public string getThumb()
        {
            string ret = string.Empty;
            if (row.sha1 != string.Empty && BaseDir != string.Empty)
            {
                string tdir = Path.Combine(BaseDir, row.sha1);
                ret = Path.Combine(tdir, "1.PNG");
            }
            return ret;
        }

        protected delegate void CreateSnapShotHandler();
        /// <summary>
        /// Hashes the temporary main file and rejects it if a zip with that hash already exists.
        /// Otherwise it stores sha1 and a password derived from it on the row, zips the file under
        /// that password and records the zip size. It then moves the temporary folder to UnpackDir.
        /// </summary>
        protected void CalSha1AndCreateThumbAndZip(string tempMainFile, CreateSnapShotHandler handler)
        {
            //创建文件夹名字
            string tempDir = Path.GetDirectoryName(tempMainFile);
            string sha1 = CommonTool.GetSHA1Hash(tempMainFile);
            string zipFile = Path.Combine(BaseDir, sha1 + ".zip");
            // Identical content produces the same sha1, so an existing zip means this content was
            // already captured.
            if (File.Exists(zipFile))
            {
                throw new Exception(Resources.sameAssets);
            }
            row.sha1 = sha1;
            row.password = CommonTool.getPasswordFromSha1(sha1);
            CommonTool.zip(tempMainFile, zipFile, row.password);
            if (File.Exists(zipFile))
            {
                FileInfo fi = new FileInfo(zipFile);
                // size holds the zip length cast to int. It keeps its earlier value if no zip was
                // produced.
                row.size = (int)fi.Length;
            }
            // Must come after row.sha1 is set, because UnpackDir is built from it. Directory.Move
            // throws if the destination folder already exists.
            Directory.Move(tempDir, UnpackDir);
            if( handler!=null )
            {
                // The handler runs after the move, so it writes thumbnails into the final sha1
                // folder.
                handler();
            }
        }

        /// <summary>
        /// Writes only when isChange is set: a negative id inserts a row, any other id updates it.
        /// time is always stamped with the current local time, not taken from row.time. On failure
        /// isChange stays set, so a later save tries again.
        /// </summary>
        public bool save()
        {
            bool ret = true;
            if (row.isChange)
            {
                Dictionary<string, string> vs = new Dictionary<string, string>();
                vs.Add("sha1", row.sha1);
                vs.Add("title", row.title);
                vs.Add("slide_count", row.slideCount.ToString());
                vs.Add("time", DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss"));
                vs.Add("type_id", row.type_id.ToString());
                vs.Add("pv", row.pv.ToString());
                vs.Add("ppSelectionType", row.ppSelectionType);
                vs.Add("msoShapeType", row.msoShapeType);
                vs.Add("password", row.password);
                vs.Add("size", row.size.ToString());
                vs.Add("note", row.note);
                if (row.id < 0)
                {
                    ret = SQLiteHelper.Instance.Insert("assets", vs);
                    if (ret)
                    {
                        // Reads the new id back as the highest id with this sha1. The id setter
                        // sets isChange again, and the assignment that follows clears it.
                        row.id = Convert.ToInt32(SQLiteHelper.Instance.ExecuteScalar("select max(id) from assets where sha1=@p0", new[] { row.sha1 }));
                    }
                }
                else
                {
                    ret = SQLiteHelper.Instance.Update("assets", vs, "id=" + row.id.ToString());
                }
                row.isChange = !ret;
            }
            return ret;
        }
    }
}
