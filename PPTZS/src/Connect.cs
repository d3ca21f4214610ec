/*
 * Serves as the COM add-in PowerPoint loads: it builds the ribbon tab from an XML string and sends
 * each ribbon callback to one PPTZSGuider created on connection. The five buttons each call one
 * guider method. The two galleries share callback names and are told apart by control.Id.
 * GetItemCount queries the assets table and caches that gallery's list in items, and the label, id
 * and image callbacks index into the cached list, so the count must be fetched before them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace PPTZS
{
    [ComVisible(true), Guid("B62FAE05-E117-4EDE-8AA1-A55968AC9E64"), ProgId("PPTZS.Connect")]
    public class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        PPTZSGuider guider;
        /// <summary>
        /// Keyed by gallery id, "galAssets" or "galSlides"; each count request replaces that
        /// gallery's entry.
        /// </summary>
        Dictionary<string, List<Asset>> items = new Dictionary<string, List<Asset>>();

        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            // The Application object PowerPoint passes in is stored on PPTGuider.Instance, where
            // the rest of the add-in reaches it.
            PPTGuider.Instance.ppt = (Application)Application;
            guider = new PPTZSGuider();
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        public string GetCustomUI(string RibbonID)
        {
            // Both galleries share these attributes. invalidateContentOnDrop makes Office ask for
            // the count again each time a gallery drops down. The get... names must match the
            // public methods below, which Office finds by name.
            string gallery = @" size=""large"" columns=""3"" itemWidth=""75"" itemHeight=""75"" invalidateContentOnDrop=""true"" getItemCount=""GetItemCount"" getItemLabel=""GetItemLabel"" getItemImage=""GetItemImage"" getItemID=""GetItemID""";
            return @"<customUI xmlns=""http://schemas.microsoft.com/office/2006/01/customui""><ribbon><tabs><tab id=""tabPPTZS"" label=""PPT助手""><group id=""grpPPTZS"" label=""PPT助手"">
<button id=""btnAdd"" label=""添加到素材库"" size=""large"" onAction=""OnAdd""/>
<button id=""btnManager"" label=""素材管理"" size=""large"" onAction=""OnManager""/>
<button id=""btnNet"" label=""网上素材"" size=""large"" onAction=""OnNet""/>
<button id=""btnShare"" label=""分享演示文稿"" size=""large"" onAction=""OnShare""/>
<button id=""btnSettings"" label=""设置"" size=""large"" onAction=""OnSettings""/>
<gallery id=""galAssets"" label=""素材库"" onAction=""OnUseAsset""" + gallery + @"/>
<gallery id=""galSlides"" label=""幻灯片素材"" onAction=""OnOpenAsset""" + gallery + @"/>
</group></tab></tabs></ribbon></customUI>";
        }

        public void OnAdd(IRibbonControl control)
        {
            guider.copy2AssetsLib();
        }

        public void OnManager(IRibbonControl control)
        {
            guider.ShowAssetManager();
        }

        public void OnNet(IRibbonControl control)
        {
            guider.GetAssetFromNet();
        }

        public void OnShare(IRibbonControl control)
        {
            guider.SharePPT();
        }

        public void OnSettings(IRibbonControl control)
        {
            guider.ShowSettings();
        }

        // The slide gallery lists only slide assets; the library is read again each time a gallery opens.
        public int GetItemCount(IRibbonControl control)
        {
            List<Asset> list = new List<Asset>();
            SQLiteHelper.Instance.ExecuteReader("select * from assets order by id desc", rs =>
            {
                while (rs.Read())
                {
                    Asset asset = Asset.fromData(rs);
                    // The test compares text with the enum member's name. Example: an asset whose
                    // ppSelectionType is "ppSelectionShapes" is listed in galAssets but not in
                    // galSlides.
                    if (control.Id == "galAssets" || asset.row.ppSelectionType == PpSelectionType.ppSelectionSlides.ToString())
                        list.Add(asset);
                }
            });
            items[control.Id] = list;
            return list.Count;
        }

        public string GetItemLabel(IRibbonControl control, int index)
        {
            return items[control.Id][index].row.title;
        }

        public string GetItemID(IRibbonControl control, int index)
        {
            return items[control.Id][index].row.id.ToString();
        }

        public Image GetItemImage(IRibbonControl control, int index)
        {
            try
            {
                // If the thumbnail cannot be loaded for any reason, including a missing file, the
                // shared AssetLoss.png is shown instead.
                return Image.FromFile(items[control.Id][index].RibbonThumb);
            }
            catch
            {
                return Image.FromFile(AppConfig.Instance.AssetLossFile);
            }
        }

        public void OnUseAsset(IRibbonControl control, string selectedId, int selectedIndex)
        {
            // selectedId is the string that GetItemID built from row.id, so parsing it gives that
            // id back.
            guider.UseAssetById(int.Parse(selectedId));
        }

        public void OnOpenAsset(IRibbonControl control, string selectedId, int selectedIndex)
        {
            guider.OpenAssetById(int.Parse(selectedId));
        }
    }
}
