/*
 * Dialog for drawing per-camera search areas on a 32 by 16 grid over a recent snapshot of the
 * selected camera, and for collecting them as encoded hitmap strings keyed by camera Guid. The
 * caller fills dicHitmap through SetDicHitmap, which marks those cameras red in the entity tree.
 * Each tree selection change first saves or removes the grid of the camera that was shown, then
 * clears the grid, loads a snapshot and redraws the new camera's stored area. Mouse handlers turn
 * a drag into a snapped yellow outline and, on release, show or hide the covered cells. Confirm
 * saves the shown grid once more and closes with DialogResult true.
 */
using AICameraClient.Controls;
using AICameraClient.Dialogs;
using AICameraClient.Localization;
using AICameraClient.Model;
using AICameraClient.Properties;
using AICameraCommon;
using AICameraCommon.Log;
using AICameraCommon.Models;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries.Video;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// Interaction logic for AreaSettingPopup.xaml
    /// </summary>
    public partial class AreaSettingPopup : Window
    {
        private IEngine m_sdkEngine { get; set; }
        private readonly MediaPlayer m_mediaPlayer = new MediaPlayer();

        /// <summary>
        /// Indexed [column, row]: the first index runs 0 to 31 across, the second 0 to 15 down.
        /// Each cell is one Rectangle, and its Visibility is the only record of whether that cell
        /// belongs to the area.
        /// </summary>
        private Rectangle[,] searchRect = new Rectangle[GridWidthSize, GridHeightSize];
        private const int GridWidthSize = 32;
        private const int GridHeightSize = 16;
        private bool _mouseIsDown;
        private Point startPoint;
        private Point movePoint;
        private Rectangle moveRectangle;
        /// <summary>
        /// Camera whose grid is currently shown. The selection handler reads it before replacing
        /// it, so the outgoing camera's drawing is saved under that camera's own Guid.
        /// </summary>
        private Guid selectedCamGuid;
        /// <summary>
        /// Camera Guid to encoded hitmap string. It stays null until SetDicHitmap runs, and the
        /// selection and confirm handlers use it without a null check, so SetDicHitmap must be
        /// called before the dialog is used.
        /// </summary>
        public Dictionary<Guid, string> dicHitmap;
        private Language LanguageInstance;

        public AreaSettingPopup(IEngine sdkEngine)
        {
            InitializeComponent();

            m_sdkEngine = sdkEngine;
            m_tree.IsCheckable = false;
            m_tree.EntityFilter = new List<EntityType> { EntityType.Camera, EntityType.CameraSequence, EntityType.Area };
            m_tree.Initialize(m_sdkEngine);
            m_tree.LoadTree(GetPluginConfig());
            m_tree.SelectedItemChanged += M_tree_SelectedItemChanged;

            InitSearchMaskRect();

            // The grid cells are added to the canvas before this outline, so the outline is drawn
            // above them.
            moveRectangle = new Rectangle();
            moveRectangle.Stroke = System.Windows.Media.Brushes.Yellow;
            moveRectangle.Fill = System.Windows.Media.Brushes.Transparent;
            canvas.Children.Add(moveRectangle);

            LanguageInstance = AICameraClient.Localization.Language.GetInstance();
            // Reads every label from the Language singleton, so it has to run after
            // LanguageInstance is set.
            SetLanguage();
        }

        private PluginConfig GetPluginConfig()
        {
            PluginConfig aiCameraConfig = PluginConfig.GetDefaultConfig();

            // Scans all roles for the AI camera plugin. If several match, the last one's
            // configuration wins, and a role with a blank configuration yields the default config.
            var roleList = m_sdkEngine.GetEntities(EntityType.Role);
            if (roleList == null) return aiCameraConfig;
            foreach (Genetec.Sdk.Entities.Role role in roleList)
            {
                if (role == null) continue;
                if (role.Type != RoleType.Plugin || role.SubType != Globals.AICameraPluginGuid) continue;
                aiCameraConfig = string.IsNullOrWhiteSpace(role.SpecificConfiguration) ? PluginConfig.GetDefaultConfig() :
                    SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration);
            }

            return aiCameraConfig;
        }

        public void SetDicHitmap(List<string> lstCamGuidForHitmap, List<string> lstHitmap)
        {
            // Pairs the two lists by index, so lstHitmap[i] is the area of camera
            // lstCamGuidForHitmap[i]. Guid.Parse throws on a malformed entry and Dictionary.Add
            // throws on a repeated camera. With either list null, the dictionary is left empty
            // rather than null.
            dicHitmap = new Dictionary<Guid, string>();
            if (lstCamGuidForHitmap != null && lstHitmap != null)
            {
                for (int i = 0; i < lstCamGuidForHitmap.Count; i++)
                {
                    dicHitmap.Add(Guid.Parse(lstCamGuidForHitmap[i]), lstHitmap[i]);
                }
            }
            SetTreeNode();
        }

        private void SetTreeNode()
        {
            // Marks each camera that has a stored area. A camera can appear at more than one tree
            // node, so every node returned by GetItem is marked.
            foreach (KeyValuePair<Guid, string> item in dicHitmap)
            {
                foreach (EntityTree.EntityItem node in m_tree.GetItem(item.Key))
                {
                    node.IsRedFontColor = true;
                }
            }
        }

        private void M_tree_SelectedItemChanged(object sender, EventArgs e)
        {
            // Runs after the selection has moved, while selectedCamGuid still names the previously
            // shown camera. Its grid is saved, replaced or removed first, and only then is the
            // grid cleared and the new entity loaded.
            List<EntityTree.EntityItem> itemList = m_tree.GetItem(selectedCamGuid);
            if (itemList.Count > 0)
            {
                // Any visible cell counts as an area. An empty grid removes the camera's entry and
                // its red mark.
                if (GetCanvasHasRect())
                {
                    itemList[0].IsRedFontColor = true;
                    if (dicHitmap.ContainsKey(selectedCamGuid)) dicHitmap[selectedCamGuid] = GetCanvasStrHitmap();
                    else
                    {
                        // At most four cameras can hold areas. A fifth camera's drawing is dropped
                        // with a message, it stays unmarked, and the selection still moves on.
                        if (dicHitmap.Count == 4)
                        {
                            itemList[0].IsRedFontColor = false;
                            CustomMessageWindow.Show(LanguageInstance.GetText("IDS_CMS_AREA_SETTING_MAX"), string.Empty, EMessageType.Information);
                        }
                        else
                        {
                            dicHitmap.Add(selectedCamGuid, GetCanvasStrHitmap());
                        }
                    }
                }
                else
                {
                    itemList[0].IsRedFontColor = false;
                    if (dicHitmap.ContainsKey(selectedCamGuid)) dicHitmap.Remove(selectedCamGuid);
                }
            }

            // Both modes are switched off, so a newly shown camera never starts in drawing mode.
            btnToggleAdd.IsChecked = false;
            btnToggleDelete.IsChecked = false;
            HiddenCanvasRect();

            Camera selectedCam = m_sdkEngine.EntityManager.GetEntity(Guid.Parse(m_tree.SelectedItem.ToString())) as Camera;
            // Sequences and areas are in the tree too but are not cameras. For them the grid and
            // thumbnail are hidden, and selectedCamGuid keeps the last camera.
            if (selectedCam == null)
            {
                btnToggleAdd.IsEnabled = false;
                btnToggleDelete.IsEnabled = false;
                btnDeleteAll.IsEnabled = false;
                m_thumbnailImage.Visibility = Visibility.Hidden;
                canvas.Visibility = Visibility.Hidden;
                return;
            }
            selectedCamGuid = selectedCam.Guid;

            btnToggleAdd.IsEnabled = true;
            btnToggleDelete.IsEnabled = true;
            btnDeleteAll.IsEnabled = true;
            m_thumbnailImage.Visibility = Visibility.Visible;
            canvas.Visibility = Visibility.Visible;

            // This call is not awaited. The stored mask is drawn right away, and the snapshot
            // replaces the image when the query finishes, unless another camera was selected.
            SetSelectedCameraThumbnail();
            if (dicHitmap.ContainsKey(selectedCamGuid)) SetSearchMaskRect(dicHitmap[selectedCamGuid]);           
        }

        private async Task SetSelectedCameraThumbnail()
        {
            // The Guid is captured before the await. If the selection changed meanwhile, the
            // result is dropped, so a slow query cannot show one camera's snapshot under another
            // camera's area. A failed query is logged and, like an empty result, shows the
            // disconnect image.
            var camGuid = selectedCamGuid;
            byte[] data = null;
            try
            {
                data = await GetThumbnailForSequence();
            }
            catch (Exception ex)
            {
                GenetecLogger.WriteLine("AreaSettingPopup thumbnail query exception " + ex);
            }
            if (camGuid != selectedCamGuid) return;
            if (data == null || data.Length == 0) SetDefaultImage();
            else SetImage(data);
        }

        private async Task<byte[]> GetThumbnailForSequence()
        {
            VideoThumbnailQuery query = m_sdkEngine.ReportManager.CreateReportQuery(ReportType.VideoThumbnail) as VideoThumbnailQuery;
            // If the report manager does not return a VideoThumbnailQuery, null comes back and the
            // default image is shown.
            if (query != null)
            {
                query.QueryTimeout = 100000;
                query.AddTimestampRange(new Guid(m_tree.SelectedItem.ToString()), DateTime.UtcNow.AddSeconds(-30), DateTime.UtcNow, 1, 640);

                // FromAsync wraps the Begin/End query pair in a Task, so the caller awaits the
                // server instead of blocking on it.
                QueryCompletedEventArgs args = await Task.Factory.FromAsync(query.BeginQuery(null, null),
                    asyncResult => { return query.EndQuery(asyncResult); });

                // Only the first row is used. A Thumbnail value that is not a byte array also
                // gives null, and so the default image.
                if (args.Data == null || args.Data.Rows.Count == 0) return null;
                return args.Data.Rows[0]["Thumbnail"] as byte[];
            }
            return null;
        }

        private void SetDefaultImage()
        {
            BitmapImage bitmapImage = new BitmapImage();

            System.Drawing.Bitmap bitmapImageSource = Resource1.img_disconnect;
            using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
            {
                // Bitmap to MemoryStream
                bitmapImageSource.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // Rewound because Save leaves the position at the end of the stream, where the
                // decoder would read nothing.
                memory.Position = 0;

                // Decode and load the image
                bitmapImage.BeginInit();
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole image during EndInit, which lets the stream be disposed
                // right after the using block.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = null;
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();
            }

            bitmapImageSource.Dispose();
            // Freezing makes the bitmap immutable before it becomes the Image source.
            bitmapImage.Freeze();

            m_thumbnailImage.Source = bitmapImage;
        }

        private void SetImage(byte[] imageData)
        {
            BitmapImage bitmapImage = new BitmapImage();

            using (System.IO.MemoryStream memory = new System.IO.MemoryStream(imageData))
            {
                memory.Position = 0;

                // Decode and load the image
                bitmapImage.BeginInit();
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = null;
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();
            }
            bitmapImage.Freeze();

            m_thumbnailImage.Source = bitmapImage;
        }

        private void BtnToggleAdd_Checked(object sender, RoutedEventArgs e)
        {
            // Add and Delete exclude each other, but both may be off, and then Canvas_MouseDown
            // ignores presses.
            if (btnToggleAdd.IsChecked.Value) btnToggleDelete.IsChecked = false;
        }

        private void BtnToggleDelete_Checked(object sender, RoutedEventArgs e)
        {
            if (btnToggleDelete.IsChecked.Value) btnToggleAdd.IsChecked = false;
        }

        private void BtnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (CustomMessageWindow.Show(LanguageInstance.GetText("IDS_CMS_DELETE_ALL"),
                LanguageInstance.GetText("IDS_CMS_AREA_DELETE_ALL"), EMessageType.Question,
                LanguageInstance.GetText("IDS_CMS_CONFIRM"),
                LanguageInstance.GetText("IDS_CMS_CANCEL")) != EWindowResult.Action)
            {
                return;
            }

            // Only the grid is cleared here. dicHitmap changes when the selection moves or Confirm
            // is pressed, and both then find no visible cell and remove the camera's entry.
            HiddenCanvasRect();
        }

        private void InitSearchMaskRect()
        {
            // Cell size comes from the canvas size divided by 32 and 16, while the mouse handlers
            // use fixed 20 by 30 pixel cells. The two agree only for a 640 by 480 canvas.
            for (int i = 0; i < GridWidthSize; i++)
            {
                for (int j = 0; j < GridHeightSize; j++)
                {
                    Rectangle r = new Rectangle();
                    r.Width = canvas.Width / GridWidthSize;
                    r.Height = canvas.Height / GridHeightSize;
                    r.Stroke = System.Windows.Media.Brushes.LightSkyBlue;
                    r.Fill = System.Windows.Media.Brushes.LightSkyBlue;
                    r.Opacity = 0.5;
                    r.Visibility = Visibility.Hidden;
                    Canvas.SetLeft(r, i * canvas.Width / GridWidthSize);
                    Canvas.SetTop(r, j * canvas.Height / GridHeightSize);
                    canvas.Children.Add(r);

                    searchRect[i, j] = r;
                }
            }
        }

        private void SetSearchMaskRect(string strHitmap)
        {
            ObjHitmap hitmap = new ObjHitmap();
            hitmap.SetBase64(strHitmap);
            // Each row is one 32-bit value with column 0 in the highest bit, so column x tests
            // 0x80000000 >> x. A row of 0xC0000000 shows columns 0 and 1, and a row of 1 shows
            // only column 31. Every cell is set, so earlier content is fully overwritten.
            uint firstColumnBit = 0x80000000;
            for (int y = 0; y < GridHeightSize; y++)
            {
                for (int x = 0; x < GridWidthSize; x++)
                {
                    searchRect[x, y].Visibility = ((hitmap.lstHitmap[y] & (firstColumnBit >> x)) != 0) ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        private void HiddenCanvasRect()
        {
            for (int x = 0; x < GridWidthSize; x++)
            {
                for (int y = 0; y < GridHeightSize; y++)
                {
                    searchRect[x, y].Visibility = Visibility.Hidden;
                }
            }
        }

        private bool GetCanvasHasRect()
        {
            for (int x = 0; x < GridWidthSize; x++)
            {
                for (int y = 0; y < GridHeightSize; y++)
                {
                    if (searchRect[x, y].Visibility == Visibility.Visible) return true;
                }
            }
            return false;
        }

        private string GetCanvasStrHitmap()
        {
            ObjHitmap hitmap = new ObjHitmap();
            for (int x = 0; x < GridWidthSize; x++)
            {
                for (int y = 0; y < GridHeightSize; y++)
                {
                    if (searchRect[x, y].Visibility == Visibility.Visible)
                    {
                        // Each visible cell is passed as a one-cell box from (x, y) to (x + 1, y +
                        // 1).
                        hitmap.SetBoxForClient(x, y, x + 1, y + 1);
                    }
                }
            }
            return hitmap.GetBase64();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Saves the shown grid the same way the selection handler does. The difference is that
            // when four other cameras already hold areas, the dialog stays open so the user can
            // clear the grid or cancel.
            if (m_tree.GetItem(selectedCamGuid).Count > 0)
            {
                if (GetCanvasHasRect())
                {
                    if (dicHitmap.ContainsKey(selectedCamGuid)) dicHitmap[selectedCamGuid] = GetCanvasStrHitmap();
                    else
                    {
                        if (dicHitmap.Count == 4)
                        {
                            CustomMessageWindow.Show(LanguageInstance.GetText("IDS_CMS_AREA_SETTING_MAX"), string.Empty, EMessageType.Information);
                            return;
                        }
                        dicHitmap.Add(selectedCamGuid, GetCanvasStrHitmap());
                    }
                }
                else
                {
                    if (dicHitmap.ContainsKey(selectedCamGuid)) dicHitmap.Remove(selectedCamGuid);
                }
            }
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false does not undo dicHitmap changes already made by earlier selection
            // switches.
            DialogResult = false;
            Close();
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing does nothing unless Add or Delete is on.
            if (!btnToggleAdd.IsChecked.Value && !btnToggleDelete.IsChecked.Value) return;

            _mouseIsDown = true;
            startPoint = e.GetPosition(canvas);
            // A release without a move marks the cell under the press point.
            Canvas_MouseMove(sender, e);
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_mouseIsDown) return;

            movePoint = e.GetPosition(canvas);
            int startX = 0, endX = 0;
            // Snaps the outline outward to whole cells 20 pixels wide. Dragging right floors the
            // start and ceils the end: from x 25 to x 61 gives 20 to 80, which is three cells.
            // Dragging left swaps the rounding, so from 61 to 25 gives 80 to 20, the same span.
            if (startPoint.X <= movePoint.X)
            {
                startX = (int)Math.Floor(startPoint.X / 20) * 20;
                endX = (int)Math.Ceiling(movePoint.X / 20) * 20;
            }
            else
            {
                startX = (int)Math.Ceiling(startPoint.X / 20) * 20;
                endX = (int)Math.Floor(movePoint.X / 20) * 20;
            }

            int startY = 0, endY = 0;
            // Same snapping for rows, 30 pixels tall.
            if (startPoint.Y <= movePoint.Y)
            {
                startY = (int)Math.Floor(startPoint.Y / 30) * 30;
                endY = (int)Math.Ceiling(movePoint.Y / 30) * 30;
            }
            else
            {
                startY = (int)Math.Ceiling(startPoint.Y / 30) * 30;
                endY = (int)Math.Floor(movePoint.Y / 30) * 30;
            }

            moveRectangle.Width = Math.Abs(endX - startX);
            moveRectangle.Height = Math.Abs(endY - startY);
            // A point lying exactly on a grid line rounds to the same value both ways, so a press
            // at x 40 gives 40 to 40. The size is then forced to one cell, so the cell to the
            // right or below is still marked.
            if(moveRectangle.Width == 0) moveRectangle.Width = 20;
            if (moveRectangle.Height == 0) moveRectangle.Height = 30;

            moveRectangle.Visibility = Visibility.Visible;
            // The outline's corner is the smaller of the two snapped values, whichever way the
            // drag went.
            if (startX <= endX) Canvas.SetLeft(moveRectangle, startX);
            else Canvas.SetLeft(moveRectangle, endX);
            if (startY <= endY) Canvas.SetTop(moveRectangle, startY);
            else Canvas.SetTop(moveRectangle, endY);
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_mouseIsDown) return;
            // Add on means show the covered cells. Otherwise Delete must be on, since MouseDown
            // required one toggle, and the cells are hidden.
            bool isChecked = btnToggleAdd.IsChecked.Value;

            // Converts the outline back to cell indices with an exclusive end, so left 20 and
            // width 60 give columns 1 to 3.
            int startX = (int)Canvas.GetLeft(moveRectangle) / 20;
            int endX = (int)(Canvas.GetLeft(moveRectangle) + moveRectangle.Width) / 20;
            int startY = (int)Canvas.GetTop(moveRectangle) / 30;
            int endY = (int)(Canvas.GetTop(moveRectangle) + moveRectangle.Height) / 30;
            for (int x = startX; x < endX; x++)
            {
                for (int y = startY; y < endY; y++)
                {
                    if (isChecked) searchRect[x, y].Visibility = Visibility.Visible;
                    else searchRect[x, y].Visibility = Visibility.Hidden;
                }
            }

            _mouseIsDown = false;
            moveRectangle.Visibility = Visibility.Hidden;
        }

        private void Canvas_MouseEnter(object sender, MouseEventArgs e)
        {
            // A release outside the canvas raises no MouseUp here. Re-entering with the button up
            // therefore cancels the pending drag without changing any cell.
            if(e.LeftButton == MouseButtonState.Released)
            {
                _mouseIsDown = false;
                moveRectangle.Visibility = Visibility.Hidden;
            }
        }

        #region Localization

        public void SetLanguage()
        {
            Title = LanguageInstance.GetText("IDS_CMS_AREA_SETTING");
            tblAdd.Text = LanguageInstance.GetText("IDS_CMS_ADD");
            tblDelete.Text = LanguageInstance.GetText("IDS_CMS_DELETE");
            tblDeleteAll.Text = LanguageInstance.GetText("IDS_CMS_DELETE_ALL");
            tblCancel.Text = LanguageInstance.GetText("IDS_CMS_CANCEL");
            tblConfirm.Text = LanguageInstance.GetText("IDS_CMS_CONFIRM");
        }

        #endregion

    }
}
