/*
 * Stores a selected shape or text as clipboard data and pastes it back later. initAssetFromPPT
 * copies the selection, keeps a fixed set of clipboard formats chosen by pv, and serializes them
 * into the main file. CalSha1AndCreateThumbAndZip then stores that file, and its handler writes
 * thumbnails from the PNG format. use verifies the package, rebuilds a DataObject from the stored
 * formats, puts it on the clipboard and pastes it into the current slide.
 */
using System.Collections.Generic;
using PPTZS;
using System.Windows.Forms;
using System.IO;
using System;
using Microsoft.Office.Interop.PowerPoint;

namespace PPTZS
{
    public class ShapeAsset : Asset
    {
        public ShapeAsset()
        {
        }

        /// <summary>
        /// Copies each requested format from the clipboard into dic and removes it from findFormats
        /// as it is found. A read error or any format left over throws, so a true return means
        /// every format was found. findFormats ends up empty.
        /// </summary>
        private bool saveClipFormat2Dic(List<string> findFormats, Dictionary<string, object> dic)
        {
            IDataObject data = Clipboard.GetDataObject();
            string[] formats = data.GetFormats();
            foreach (string format in formats)
            {
                try
                {
                    int i = findFormats.IndexOf(format);
                    if (i >= 0)
                    {
                        object v = data.GetData(format);
                        dic.Add(format, v);
                        findFormats.RemoveAt(i);
                    }
                }
                catch
                {
                    throw new Exception("您当前选中的素材暂时不被支持！");
                }
            }
            //遍历集合中剩下的找不到的
            if (findFormats.Count != 0)
            {
                throw new Exception("您当前选中的素材暂时不被支持！");
            }
            return true;
        }

        public override void initAssetFromPPT()
        {
            // A text selection is copied as its whole shape range and relabelled as shapes, so the
            // saved row records ppSelectionShapes.
            if (row.ppSelectionType == PpSelectionType.ppSelectionText.ToString())
            {
                Microsoft.Office.Interop.PowerPoint.ShapeRange shapeRange = this.sel.ShapeRange;
                row.msoShapeType = this.sel.ShapeRange.Type.ToString();
                row.ppSelectionType = PpSelectionType.ppSelectionShapes.ToString();
                shapeRange.Copy();
            }
            else
            {
                 this.sel.Copy();
            }
            List<string> findFormats;
            // A pv of 11 keeps PNG plus the drawing-shape format; any other value keeps the GVML
            // format plus PNG. PNG is needed in both cases because the thumbnails are made from
            // it.
            if (row.pv == 11)
            {
                findFormats = new List<string>() { "PNG", "Office Drawing Shape Format" };
            }
            else
            {
                findFormats = new List<string>() { "Art::GVML ClipFormat", "PNG" };
            }

            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!saveClipFormat2Dic(findFormats, dic))
            {
                return;
            }
            // A GUID-named folder holds the file until CalSha1AndCreateThumbAndZip moves it to the
            // sha1 folder.
            string tempDir = Path.Combine(BaseDir, Guid.NewGuid().ToString("D"));
            Directory.CreateDirectory(tempDir);
            //获取流文件路径
            string tempFile = Path.Combine(tempDir, getMainFilename());
            //序列化保存文件
            if (!CommonTool.serialAndCompressObject(dic, tempFile))
            {
                return;
            }
            
            // Set before storing, so verify expects exactly one pair of thumbnails.
            row.slideCount = 1;
            
            CalSha1AndCreateThumbAndZip(tempFile, () =>
            {
                this.rebuildThumbFile(dic);
            });
        }

        /// <summary>
        /// Writes the stored PNG stream to a temporary file, scales it with limits of 600 by 600
        /// for the slide thumbnail and 150 by 150 for the ribbon thumbnail, then deletes the
        /// temporary file. The PNG entry must be a MemoryStream, or the cast throws.
        /// </summary>
        private bool rebuildThumbFile(Dictionary<string, object> dic)
        {
            string tempPNG = Path.Combine(UnpackDir, "Temp1.PNG");
            using (FileStream fileStream = new FileStream(tempPNG, FileMode.Create))
            {
                using (MemoryStream memstream = (MemoryStream)dic["PNG"])
                {
                    memstream.WriteTo(fileStream);
                }
            }
            CommonTool.ResizeImage(tempPNG, FirstSlideThumb, 600, 600);
            CommonTool.ResizeImage(tempPNG, this.RibbonThumb, 150, 150);
            File.Delete(tempPNG);
            return true;
        }

        //粘贴素材到PPT中
        public override void use()
        {
            // If verification fails or throws, nothing is pasted and nothing is reported.
            try
            {
                if (!this.verify())
                {
                    return;
                }
            }
            catch
            {
                return;
            }
            //直接赋值clipboard
            Dictionary<string, object> dic = (Dictionary<string, object>)CommonTool.unSerialAndUnCompressObject(MainFile);
            PPTDebug.Instance.output("count=" + dic.Count.ToString());
            DataObject dro = new System.Windows.Forms.DataObject();
            // Each stored format is set back under its original name, so PowerPoint sees the same
            // clipboard content it produced.
            foreach (KeyValuePair<string, object> pair in dic)
            {
                PPTDebug.Instance.output(pair.Key);
                dro.SetData(pair.Key, pair.Value);
            }
            bool reConnected = false;
            // Setting the clipboard and pasting get two tries. The first exception leads to one
            // silent retry. The second shows a message asking the user to close screen
            // word-capture tools, then gives up.
            while (true)
            {
                try
                {
                    Clipboard.SetDataObject(dro);
                    ppt.Activate();
                    PPTGuider.Instance.Paste2CurrentSlide();
                    break;
                }
                catch (Exception err)
                {
                    if (!reConnected)
                    {
                        reConnected = true;
                        continue;
                    }
                    MessageBox.Show("异常:" + err.Message + "\r\n请您确定是否开启了有道词典、金山词霸等屏幕取词工具，请先暂时关闭该类软件后再继续使用PPT助手，避免该异常发生！");
                    break;
                }
            }
        }

        /// <summary>
        /// Regenerates thumbnails from the stored PNG format. A shape has only the first slide's
        /// pair, which matches slideCount 1.
        /// </summary>
        protected override bool RebuildThumbs()
        {
            //取文件，转换为图片，将图片存入缩略图目录
            Dictionary<string, object> dic = (Dictionary<string, object>)CommonTool.unSerialAndUnCompressObject(MainFile);
            return rebuildThumbFile(dic);
        }
    }
}
