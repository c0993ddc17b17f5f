/*
 * Keeps the editor's ordered list of ClipData objects and answers lookups by clip ID, by visible Z
 * order and by list index. Temporary text and image clips are built here: each takes the lowest
 * free ID, image clips get their files written into a per-ID data folder, and both are appended
 * through AddTail and then made the active selection. Selection state and Z order are linked:
 * SetSelectedState calls SetZOrder, which reshuffles the Z values of visible clips so the chosen
 * clip ends at visible count minus one. DeleteClips hides selected clips rather than removing them
 * and renumbers the rest, while WasteAbnormalClips drops non-text clips whose files are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TalvoNo;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using XPSControls;
using System.IO.Compression;
using TalvoNo.Utility;
using Size = System.Windows.Size;
using Point = System.Windows.Point;


namespace TalvoNo.Editor
{
    /// <summary>
    /// クリップ専用のリストクラス
    /// </summary>
    class ClipListHelper
    {
        /// <summary>
        /// サムネイル生成用のビットマップサイズの係数
        /// </summary>
        private const double thumbZoom = 0.5;
        /// <summary>
        /// クリップ最大枚数
        /// </summary>
        private const int clipCountMax = 99;

        /// <summary>
        /// クリップデータのリストを取得
        /// </summary>
        public List<ClipData> ClipList
        {
            get { return clipList; }
            set { clipList = value; }
        }
        /// <summary>
        /// テンポラリークリップのクリップＩＤのリストを取得
        /// </summary>
        public List<int> TempClipIDList
        {
            get { return tempClipIDList; }
            set { tempClipIDList = value; }
        }


        /// <summary>
        /// Backing list for ClipList; the list-taking constructor stores the caller's list
        /// reference, so additions and removals made here are seen through that reference too.
        /// </summary>
        private List<ClipData> clipList = new List<ClipData>();


        /// <summary>
        /// Caps for thumbnail size in CreateThumbnailBitmap; half of each side is also the
        /// threshold below which the thumbnail falls back to thumbZoom scaling.
        /// </summary>
        private Size thumbBmpSize = new Size(400, 300);


        /// <summary>
        /// IDs of appended clips that are not text and whose AddIndex is not -1, in the order
        /// AddTail appended them.
        /// </summary>
        private List<int> tempClipIDList = new List<int>();


        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public ClipListHelper()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="clipList"></param>
        public ClipListHelper(List<ClipData> clipList)
        {
            this.clipList = clipList;
        }
        /// <summary>
        /// 指定されたクリップＩＤに対するクリップデータオブジェクトを取得します
        /// </summary>
        /// <param name="ID">検索対象のクリップＩＤ</param>
        /// <returns>クリップＩＤに対応するクリップデータオブジェクト</returns>
        public ClipData GetClipDataFromID(int ID)
        {
            // Linear scan that includes hidden clips; the first clip whose source ID matches wins,
            // and null means no clip has that ID.
            foreach (ClipData clipData in clipList)
            {
                if (clipData.EditedData.SourceData.ID == ID)
                {
                    return clipData;
                }
            }
            return null;
        }
        /// <summary>
        /// 指定されたＺオーダー値に対するクリップデータオブジェクトを取得します
        /// </summary>
        /// <param name="zOrder">検索対象のＺオーダー値</param>
        /// <returns>Ｚオーダー値に対応するクリップデータオブジェクト</returns>
        public ClipData GetClipDataFromZOrder(int zOrder)
        {
            // Only visible clips are considered, so hidden clips (DeleteClips leaves them at
            // ZOrder -1) never match; the first visible match in list order is returned.
            foreach (ClipData clipData in clipList)
            {
                if (clipData.EditedData.Visible)
                {
                    if (clipData.ZOrder == zOrder)
                    {
                        return clipData;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 指定されたインデックスのクリップデータオブジェクトを取得
        /// </summary>
        /// <param name="index">取得対象のインデックス</param>
        /// <returns>インデックスに対応するクリップデータオブジェクト</returns>
        public ClipData GetClipDataFromIndex(int index)
        {
            // Out-of-range indexes give null instead of throwing.
            if (!IsValidIndex(index))
            {
                return null;
            }
            return clipList[index];
        }
        /// <summary>
        /// クリップリストの全クリップ数を取得します
        /// </summary>
        /// <returns>クリップリストが保持している全クリップ数</returns>
        public int GetClipCount()
        {
            return clipList.Count;
        }
        /// <summary>
        /// クリップリストの画像クリップ数を取得します
        /// </summary>
        /// <returns>クリップリストが保持しているテキストクリップ以外のクリップ数</returns>
        public int GetImageClipCount()
        {
            // Only visible image clips are counted, whereas IsClipCountMax counts hidden image
            // clips too, so the two counts can differ after deletions.
            int count = 0;
            foreach (ClipData clip in clipList)
            {
                if (clip.GetClipType() == ClipTypes.Image && clip.EditedData.Visible)
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// クリップリストの表示状態になっているクリップの総数を取得します
        /// </summary>
        /// <returns>クリップリストが保持している表示状態のクリップ数</returns>
        public int GetVisibleClipCount()
        {
            int count = 0;
            foreach (ClipData clip in clipList)
            {
                if (clip.EditedData.Visible)
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// 次に登録したクリップの追加順序を返します。
        /// </summary>
        /// <returns>次に追加されるクリップの追加順序</returns>
        public int GetNextAddIndex()
        {
            // Starts at -1 so an empty list yields 0; otherwise the result is the largest AddIndex
            // plus one, e.g. AddIndex values 0, 3 and 1 give 4. Hidden clips are included, so
            // their add indexes are not handed out again.
            int index = -1;
            foreach (ClipData clip in clipList)
            {
                if (index < clip.AddIndex)
                    index = clip.AddIndex;
            }
            return ++index;
        }
        /// <summary>
        /// インデックスを指定してクリップ情報を更新
        /// </summary>
        /// <param name="index">クリップ情報更新対象のインデックス</param>
        /// <param name="clipData">更新対象のクリップ情報</param>
        /// <returns>クリップ情報更新に成功したならtrue、失敗なら false を返す</returns>
        public bool SetClipData(int index, ClipData clipData)
        {
            // Returns false for an index outside [0, Count) and leaves the list unchanged.
            if (!IsValidIndex(index))
            {
                return false;
            }
            clipList[index] = clipData;
            return true;
        }
        /// <summary>
        /// 指定されたインデックスが、有効な値かどうか
        /// （クリップリストの範囲内であるか）
        /// </summary> 
        /// <param name="index">検証対象のインデックス</param>
        /// <returns>インデックスが有効な値ならtrue、無効ならfalse</returns>
        public bool IsValidIndex(int index)
        {
            int count = clipList.Count;
            // Valid range is 0 through Count - 1; an empty list rejects every index.
            if (index < 0 || index >= count)
            {
                return false;
            }
            return true;
        }
        public int CreateId()
        {
            // Returns the smallest ID in 0 to 9999 not held by any clip, hidden ones included;
            // e.g. existing IDs 0, 1 and 3 give 2. Every probe rescans the list. When all 10000
            // IDs are taken the result is -1, which both insert methods treat as failure.
            for (int i = 0; i < 10000; ++i)
            {
                if (!IsExistsId(i))
                {
                    return i;
                }
            }
            return -1;
        }
        private bool IsExistsId(int id)
        {
            foreach (ClipData clip in clipList)
            {
                if (clip.EditedData.SourceData.ID == id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Gathers, from visible clips only, every control data entry whose PageNumber matches, in
        /// list order; eviction switches the source from ControlDataList to
        /// EvictionControlDataList.
        /// </summary>
        public ClipControlDataCollection GetClipDataCollectionOfPage(int pageNumber, bool eviction = false)
        {
            ClipControlDataCollection dataCollection = new ClipControlDataCollection();
            foreach (ClipData clip in clipList)
            {
                if (clip.EditedData.Visible)
                {
                    if (eviction)
                    {
                        foreach (ClipControlData data in clip.EvictionControlDataList)
                        {
                            if (data.PageNumber == pageNumber)
                            {
                                ClipControlData elem = new ClipControlData();
                                elem = data;
                                dataCollection.Add(elem);
                            }
                        }
                    }
                    else
                    {
                        foreach (ClipControlData data in clip.ControlDataList)
                        {
                            if (data.PageNumber == pageNumber)
                            {
                                ClipControlData elem = new ClipControlData();
                                elem = data;
                                dataCollection.Add(elem);
                            }
                        }
                    }
                }
            }
            return dataCollection;
        }
        /// <summary>
        /// Writes only when index is from 1 to Count - 1; index 0 and out-of-range indexes return
        /// without any change or report, unlike SetClipData, which accepts 0 and returns false on
        /// failure.
        /// </summary>
        public void Set(int index, ClipData clipData)
        {
            if (index <= 0 || clipList.Count <= index)
            {
                return;
            }
            clipList[index] = clipData;
        }
        public void Reverse(int startIndex, int clipCpint)
        {
            // List.Reverse over the given range; it throws when the range runs past the end of the
            // list. Z orders are not touched, only list positions.
            clipList.Reverse(startIndex, clipCpint);
        }
        public void InsertTextTemporaryClip(Size size, Point margin, int pageIndex, string text, Size editedSize)
        {
            ClipData clip = new ClipData();
            int newID = CreateId();
            // With no free ID the method returns without adding anything or telling the caller.
            if (newID == -1) return;
            clip.EditedData.SourceData.ID = newID;
            clip.EditedData.SourceData.Type = ClipTypes.Text;

            clip.EditedData.EditedSize = size;
            clip.EditedData.SourceData.OriginalSize = size;
            clip.EditedData.SourceData.BmpSize = new Size(0, 0);

            clip.EditedData.ClipZoom = 1.0;

            clip.PageNumber = pageIndex;
            // Pages are stacked vertically in page coordinates, so the top is the margin plus one
            // page height per earlier page; e.g. margin (20, 30), page height 1000 and pageIndex 2
            // give (20, 2030).
            clip.PageLeftTop = new Point(margin.X, margin.Y + editedSize.Height * pageIndex);
            clip.EditedData.Visible = true;

            clip.EditLeftTop = margin;
            clip.EditedData.Text = text;

            // 仮
            clip.EditedData.UnConfirmed = true;

            // Starts at the total clip count, hidden clips included; SetSelectedState at the end
            // replaces it with the top visible value.
            clip.ZOrder = ClipList.Count;

            // Uses the first family name of the main window's font as the default font; the break
            // stops after one name.
            foreach (string name in System.Windows.Application.Current.MainWindow.FontFamily.FamilyNames.Values)
            {
                clip.EditedData.FontInfo.FontName = name;
                break;
            }

            clip.SetClipControlData(editedSize);   // ポジションコントローラの設定

            // Text clips are never blocked by the image limit in AddTail, so this append always
            // succeeds.
            AddTail(clip);

            // 選択状態にする
            ClearSelection();
            // Must come after AddTail, because SetSelectedState finds the clip by ID in the list
            // and does nothing when it is absent; ClearSelection first leaves this as the only
            // selected clip.
            SetSelectedState(clip.EditedData.SourceData.ID, ClipSelectionMode.Normal, ClipSelectedState.Active);
        }

        /// <summary>
        /// 画像クリップを仮登録し、選択状態にします
        /// </summary>
        public ClipData InsertImageTemporaryClip(double paperZoom, Size size, Size sizeOriginal, Point margin, 
                                            int pageIndex, string FolderPath, double zoom, Size editedSize)
        {
            // Returns null when no ID is free or the scaled image exceeds ImageMaxInfo limits; in
            // the size case the data folder has already been created.
            ClipData clip = new ClipData();

            // 新規ＩＤ作成
            int newID = CreateId();
            if (newID == -1)
                return null;

            clip.EditedData.SourceData.ID = newID;
            clip.EditedData.SourceData.Type = ClipTypes.Image;

            clip.EditedData.ClipZoom = 1.0;
            clip.PageNumber = pageIndex;
            clip.PageLeftTop = new Point(margin.X, margin.Y + editedSize.Height * pageIndex);
            clip.EditedData.Visible = true;

            clip.EditLeftTop = new Point(0, 0);
            clip.EditedData.Text = "";

            // 仮
            clip.EditedData.UnConfirmed = false;

            clip.EditedData.SourceData.Title = Path.GetFileNameWithoutExtension(FolderPath);

            clip.ViewZoom = paperZoom;

                        clip.ZOrder = ClipList.Count;
            // A real AddIndex, as opposed to -1, makes AddTempClipID record this clip's ID in
            // TempClipIDList.
            clip.AddIndex = GetNextAddIndex();

            // フォルダを作る
            string dirPath = ApplicationConfigurations.DataFolderPath;
            int id = clip.EditedData.SourceData.ID;
            // The folder name is the ID padded to four digits, e.g. ID 7 gives \0007; CreateId
            // never returns more than 9999, so the name stays four digits.
            dirPath += string.Format("\\{0:D4}", id);
                
            System.IO.Directory.CreateDirectory(dirPath);

            // FolderPath is opened as an image file here, and its file name without extension
            // became the title above.
            Bitmap bmpOriginal = new Bitmap(FolderPath);
            double w = bmpOriginal.Width * zoom;
            double h = bmpOriginal.Height * zoom;
            // w and h are the image size after zoom; magni is a further shrink factor that stays
            // 1.0 when both sides already fit.
            double magni = 1.0;
            if (w > ImageMaxInfo.maxImageWidth)
            {
                // A too-wide image is shrunk to the maximum width; e.g. with a maximum of 2000 and
                // w = 4000, magni is 0.5, and the image is rejected if h * 0.5 is still too tall.
                magni = ImageMaxInfo.maxImageWidth / w;
                if ((h * magni) > ImageMaxInfo.maxImageHeight)
                {
                    MessageBoxEx.ShowMessage(Properties.Resources.messageImageSizeOver2, Properties.Resources.messageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
            }
            // The height is tested after the width scaling, so an image already fitted by the
            // width branch skips this branch.
            if ((h * magni) > ImageMaxInfo.maxImageHeight)
            {
                magni = ImageMaxInfo.maxImageHeight / h;
                if ((w * magni) > ImageMaxInfo.maxImageWidth)
                {
                    MessageBoxEx.ShowMessage(Properties.Resources.messageImageSizeOver2, Properties.Resources.messageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
            }
            // Both sides are scaled by the same factor, preserving the aspect ratio.
            w *= magni;
            h *= magni;
            clip.EditedData.EditedSize = new Size(w, h);
            clip.EditedData.SourceData.OriginalSize = clip.EditedData.EditedSize;
            // ClipZoom holds the reciprocal of the shrink, so an image halved to fit gets ClipZoom
            // 2.0 while EditedSize and OriginalSize hold the stored, shrunken pixel size.
            clip.EditedData.ClipZoom = 1.0/magni;
            // Bitmap sizes are truncated to whole pixels, e.g. 1333.7 becomes 1333.
            Bitmap bmp = new Bitmap((int)w, (int)h);
            Graphics graph = Graphics.FromImage(bmp);
            graph.InterpolationMode = InterpolationMode.Default;
            graph.DrawImage(bmpOriginal, 0, 0, (int)w, (int)h);
            // 0-0.jpg is an intermediate file: the XPS page and original.png are made from it,
            // CreateThumbnailBitmap reads it, and it is then deleted.
            bmp.Save(dirPath + "\\0-0.jpg", ImageFormat.Jpeg);

            EditXPS ed = new EditXPS();
            ed.CreateXPSFromImage(dirPath + "\\0-0.jpg", w, h, bmp.HorizontalResolution, bmp.VerticalResolution, dirPath + "\\0-0.xps");
            ed.CreatePNGImageFromJPG(dirPath + "\\0-0.jpg", dirPath + "\\original.png");

            bmpOriginal.Dispose();
            bmp.Dispose();

            // Must run before the JPEG is deleted, since the thumbnail is read from 0-0.jpg; the
            // returned thumbnail size is stored as BmpSize.
            clip.EditedData.SourceData.BmpSize = CreateThumbnailBitmap(dirPath, clip.EditedData.EditedSize);
            // A failed delete is ignored and the clip is still added.
            try
            {
                File.Delete(dirPath + "\\0-0.jpg");
            }
            catch
            {
            }

            clip.SetClipControlData(editedSize);   // ポジションコントローラの設定

            // AddTail refuses image clips once the image limit is reached; SetSelectedState then
            // finds no clip with this ID and changes nothing, but the clip is still returned.
            AddTail(clip);

            // 選択状態にする
            ClearSelection();
            SetSelectedState(id, ClipSelectionMode.Normal, ClipSelectedState.Active);

            return clip;
        }

        /// <summary>
        /// サムネイル用ビットマップファイル作成
        /// </summary>
        private Size CreateThumbnailBitmap(string FolderPath, Size size)
        {
            // factory maps the longer side of size onto the matching side of the 400 x 300 box; a
            // square compares heights. E.g. 1600 x 900 gives 400 / 1600 = 0.25 and a thumbnail of
            // 400 x 225.
            Rect rect = new Rect(0, 0, thumbBmpSize.Width, thumbBmpSize.Height);
            Rect rect2 = new Rect(0, 0, size.Width, size.Height);
            //ズーム率計算   
            double factory;
            if (rect2.Width > rect2.Height)
            {
                factory = rect.Width / rect2.Width;
            }
            else
            {
                factory = rect.Height / rect2.Height;
            }

            //ズーム率<1の場合はシュリンクする
            Size newSize = new Size(rect2.Width, rect2.Height);
            // Only shrinking is done; a clip smaller than the box, such as 300 x 200 with factory
            // 1.33, keeps its own size.
            if (factory < 1)
            {
                newSize = new Size(rect2.Width * factory, rect2.Height * factory);
                // When a side would fall under half the box, both sides are scaled by thumbZoom
                // instead; e.g. 2000 x 200 gives 400 x 40, 40 < 150, so the size becomes 1000 x
                // 100, and the cap below then cuts the width to 400.
                if (newSize.Width < ( thumbBmpSize.Width / 2 ) || newSize.Height < ( thumbBmpSize.Height / 2 ))
                {
                    newSize.Width = rect2.Width * thumbZoom;
                    newSize.Height = rect2.Height * thumbZoom;
                }
            }
            else    //クリップ編集エリアに原寸大描画かつ編集エリアより大きい場合、編集エリアの大きさにする
            {
                rect = rect2;
            }

            //サムネイルサイズが規定値オーバーするのを防ぐ
            if (newSize.Width > thumbBmpSize.Width)
                newSize.Width = thumbBmpSize.Width;
            if (newSize.Height > thumbBmpSize.Height)
                newSize.Height = thumbBmpSize.Height;

            // Reads the intermediate 0-0.jpg from the clip folder, so that file must still exist;
            // the result is written as thumb.bmp and the size returned becomes BmpSize.
            Bitmap bmp2 = new Bitmap(FolderPath + "\\0-0.jpg");
            Bitmap bmp = new Bitmap(bmp2, (int)newSize.Width, (int)newSize.Height);

            bmp.Save(FolderPath + "\\thumb.bmp", ImageFormat.Bmp);
            
            bmp.Dispose();
            bmp2.Dispose();
            return newSize;
        }
        /// <summary>
        /// クリップリストを初期化します（空のリストを生成）
        /// </summary>
        public void Clear()
        {
            // Only clipList is emptied; TempClipIDList keeps its IDs.
            clipList.Clear();
        }
        /// <summary>
        /// リストの末尾にクリップデータを追加
        /// </summary>
        /// <param name="clipData">追加対象のクリップデータ</param>
        public void AddTail(ClipData clipData)
        {
            // 画像クリップ数が規定数に達したら、終了
            if (clipData.GetClipType() == ClipTypes.Image)
            {
                // Image clips are refused without notice once clipCountMax image clips exist,
                // hidden ones counted; text clips are never limited.
                if (this.IsClipCountMax())
                    return;
            }
            clipList.Add(clipData);            

            // Must follow Add, because AddTempClipID reads the last list element as the clip just
            // added.
            AddTempClipID();
        }
        /// <summary>
        /// テンポラリークリップのクリップＩＤを保持します
        /// </summary>
        private void AddTempClipID()
        {
            // 最後に追加したクリップが画像クリップで、テンポラリーなら
            ClipData clip = ClipList[ClipList.Count - 1];
            // Text clips and clips whose AddIndex is -1 are not tracked as temporary.
            if (clip.GetClipType() == ClipTypes.Text || clip.AddIndex == -1)
                return;

            // テンポラリークリップ管理リストの要素数を取得
            int count = TempClipIDList.Count;

            // 末尾にクリップＩＤを保持する
            TempClipIDList.Add(clip.GetID());
        }

        /// <summary>
        /// クリップリストの中で選択状態であるクリップデータ群を要素に持つ
        /// クリップデータリストを返します
        /// </summary>
        /// <returns>クリップリスト中で選択状態であるクリップデータ群を要素に持つクリップデータリスト</returns>
        public List<ClipData> GetSelectedClipList()
        {
            List<ClipData> selectedClipList = new List<ClipData>();
            // Active and Selected both count as selected; hidden clips are included if their state
            // is set.
            foreach (ClipData clip in clipList)
            {
                if (clip.SelectedState == ClipSelectedState.Active ||
                    clip.SelectedState == ClipSelectedState.Selected)
                {
                    selectedClipList.Add(clip);
                }
            }
            return selectedClipList;
        }
        public ClipData GetActiveClip()
        {
            // Returns the first Active clip in list order, or null when none is active.
            foreach (ClipData clip in ClipList)
            {
                if (clip.SelectedState == ClipSelectedState.Active)
                {
                    return clip;
                }
            }
            return null;
        }
        /// <summary>
        /// クリップリスト中の全クリップ選択状態を解除します
        /// （選択状態を初期化します）
        /// </summary>
        public void ClearSelection()
        {
            foreach (ClipData clip in ClipList)
            {
                if (clip.SelectedState != ClipSelectedState.Nomal)
                {
                    clip.SelectedState = ClipSelectedState.Nomal;
                }
            }
        }
        /// <summary>
        /// クリップＩＤ群を指定してクリップの選択状態を指定状態にします
        /// </summary>
        /// <param name="clipId">クリップＩＤ群</param>
        public void SelectClips(int[] clipId, ClipSelectionMode mode)
        {
            // A null ID array leaves all selection states unchanged.
            if (clipId == null)
            {
                return;
            }

            foreach (ClipData clip in ClipList)
            {
                // The Active clip is never changed; every other clip becomes Selected if its ID is
                // in clipId and Nomal otherwise, so the call replaces the previous selection apart
                // from the active clip.
                if (clip.SelectedState != ClipSelectedState.Active)
                {
                    bool found = false;
                    foreach (int id in clipId)
                    {
                        found = false;
                        if (clip.GetID() == id)
                        {
                            // 選択状態として更新
                            clip.SelectedState = ClipSelectedState.Selected;
                            found = true;
                            break;
                        }
                    }
                    // クリップＩＤ群に存在していない場合、クリップデータの選択状態を
                    // 非選択状態に更新
                    if (!found)
                    {
                        clip.SelectedState = ClipSelectedState.Nomal;
                    }
                }
            }            
        }
        /// <summary>
        /// クリップＩＤとクリップ選択状態を指定してクリップリスト中の
        /// ＩＤと一致するクリップデータの選択状態を指定状態へ更新し、
        /// その他のクリップデータの選択状態は全て非選択状態にします
        /// </summary>
        /// <param name="clipID">クリップＩＤ</param>
        /// <param name="state">クリップ選択状態（選択・非選択の状態）</param>
        public void SetSelectedState(int clipID, ClipSelectionMode mode, ClipSelectedState state)
        {
            ClipData clip = GetClipDataFromID(clipID);
            // Unknown IDs change neither the selection nor any Z order.
            if (clip == null) return;

            // An Active clip is never demoted to Selected, though it can still be set to Nomal or
            // Active.
            if (clip.SelectedState != ClipSelectedState.Active)
            {
                clip.SelectedState = state;
            }
            else
            {
                if (state != ClipSelectedState.Selected)
                {
                    clip.SelectedState = state;
                }
            }
            // The Z order update runs even when the state was left as it was.
            SetZOrder(clip, mode);
        }
        /// <summary>
        /// 指定された選択状態のクリップＺオーダー値を一番上にします
        /// ただし、ＺオーダーはＵＩリストの順序とは逆の値にしています
        /// つまり数値大きい順に、一番上に表示されます
        /// </summary>
        private void SetZOrder(ClipData clipData, ClipSelectionMode mode)
        {
            if (clipData == null) return;
            // The old Z value is read before any clip is renumbered.
            int currentZOrder = clipData.ZOrder;

            // モードによるクリップのＺオーダー編集
            if (mode == ClipSelectionMode.Normal)
            {
                // Normal: every visible clip above the target drops by one to close its gap; e.g.
                // visible orders 0 to 4 with the target at 1 leave the others at 0, 1, 2, 3 and
                // the target then gets 4.
                foreach (ClipData clip in clipList)
                {
                    if (clip.EditedData.Visible)
                    {
                        if (clip.ZOrder >= currentZOrder)
                        {
                            if (clip.ZOrder > currentZOrder)
                            {
                                clip.ZOrder--;
                            }
                        }
                    }
                }
            }
            if (mode == ClipSelectionMode.Tab)
            {
                // Tab: every visible clip moves up one, and the clip at visibleCount - 1 wraps to
                // 0; the target's value is overwritten below.
                int max = GetVisibleClipCount();
                foreach (ClipData clip in clipList)
                {
                    if (clip.EditedData.Visible)
                    {
                        if (clip.ZOrder == (max - 1))
                        {
                            clip.ZOrder = 0;
                        }
                        else
                        {
                            clip.ZOrder++;
                        }
                    }
                }
            }
            if (mode == ClipSelectionMode.ShiftTab)
            {
                // ShiftTab: every visible order drops by one; with the bottom clip as target, as
                // GetNextSelectionClipId picks it, orders 0 to 4 become the others at 0 to 3 and
                // the target at 4.
                foreach (ClipData clip in clipList)
                {
                    if (clip.EditedData.Visible)
                    {
                        clip.ZOrder--;
                    }
                }
            }
            // アクティベートされたクリップは、必ず一番上になるようにＺオーダーを更新する
            int numberOfVisibleClips = GetVisibleClipCount();
            // The target always ends at visibleCount - 1, the topmost value, whichever mode ran.
            clipData.ZOrder = numberOfVisibleClips - 1;
        }
        /// <summary>
        /// クリップリスト中の全クリップの表示倍率を引数の
        /// 値に設定します
        /// </summary>
        /// <param name="viewZoom">表示倍率</param>
        public void SetViewZoom(double viewZoom)
        {
            // Hidden clips get the zoom as well.
            foreach (ClipData clip in clipList)
            {
                clip.ViewZoom = viewZoom;
            }
        }
        public void SetCaptured(GripTypes gripType, int clipID)
        {
            // Unknown IDs are ignored; the four trim grips map to Trimming, the four corner grips
            // to Zooming, Move to Moving, and any other grip clears the capture.
            ClipData clipData = GetClipDataFromID(clipID);
            if (clipData == null) return;

            switch (gripType)
            {
                case GripTypes.TrimTop:
                case GripTypes.TrimLeft:
                case GripTypes.TrimRight:
                case GripTypes.TrimBottom:
                    clipData.Capture = CaptureTypes.Trimming;
                    break;
                case GripTypes.ZoomLeftTop:
                case GripTypes.ZoomRightTop:
                case GripTypes.ZoomLeftBottom:
                case GripTypes.ZoomRightBottom:
                    clipData.Capture = CaptureTypes.Zooming;
                    break;
                case GripTypes.Move:
                    clipData.Capture = CaptureTypes.Moving;
                    break;
                default:
                    clipData.Capture = CaptureTypes.None;
                    break;
            }
        }
        public CaptureTypes IsClipCaptured(int clipID)
        {
            // Unknown IDs report no capture rather than failing.
            ClipData clipData = GetClipDataFromID(clipID);

            if (clipData == null)
            {
                return CaptureTypes.None;
            }
            return clipData.Capture;
        }
        public void SetCopyState(ClipData[] clips, ClipCopyState state)
        {
            // Null entries are skipped; the clips are updated whether or not they belong to this
            // list.
            foreach (ClipData clip in clips)
            {
                if(clip != null)
                {
                    clip.CopyState = state;
                }
            }
        }
        public void ClearCopyState()
        {

            foreach (ClipData clip in clipList)
            {
                if (clip != null)
                {
                    clip.CopyState = ClipCopyState.Normal;
                }
            }
        }
        public List<ClipData> GetClipDataListFromCopyState(ClipCopyState state)
        {
            List<ClipData> list = new List<ClipData>();
            // Hidden clips are included in the result.
            foreach (ClipData clip in clipList)
            {
                if (clip.CopyState == state)
                {
                    list.Add(clip);
                }
            }
            return list ;
        }

        public void DeleteClips()
        {
            // Deletion is soft: every visible clip in Selected or Active state is deselected,
            // hidden and given ZOrder -1, but stays in clipList so its ID is still taken by
            // CreateId.
            List<ClipData> sortingList = new List<ClipData>();

            foreach (ClipData clipData in clipList)
            {
                if (clipData.EditedData.Visible)
                {
                    if (clipData.SelectedState == ClipSelectedState.Nomal)
                    {
                        sortingList.Add(clipData);
                    }
                    else
                    {
                        clipData.SelectedState = ClipSelectedState.Nomal;
                        clipData.EditedData.Visible = false;
                        clipData.ZOrder = -1;
                    }
                }
            }

            // Remaining visible clips are sorted by Z order and renumbered from 0, keeping their
            // stacking order; e.g. orders 0, 2 and 5 become 0, 1 and 2.
            ClipSort.SortByZOrderAscending(sortingList);
            {
                int i = 0;
                foreach (ClipData clipData in sortingList)
                {
                    ClipData clip = GetClipDataFromID(clipData.GetID());
                    if (clip != null)
                    {
                        clip.ZOrder = i;
                    }
                    ++i;
                }
            }
        }
        /// <summary>
        /// 登録されている画像クリップの枚数が規定値以上かチェックする
        /// </summary>
        /// <returns></returns>
        public bool IsClipCountMax()
        {
            // 画像クリップ数をカウント
            int count = 0;
            // Hidden image clips count too; the result is true at 99 or more, so AddTail refuses
            // the 100th.
            foreach (ClipData clip in clipList)
            {
                if (clip.GetClipType() == ClipTypes.Image)
                {
                    count++;
                }
            }
            // 規定数以上の場合にtrueを返す
            if (count >= clipCountMax)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 指定したページにクリップが配置されているかチェックする
        /// </summary>
        /// <returns></returns>
        public bool IsClipExistsOnPage(int pageNumber)
        {
            // A clip with several control data entries on the page counts more than once, but only
            // zero versus nonzero matters.
            int clipCount = 0;
            foreach (ClipData clip in clipList)
            {
                if (clip.EditedData.Visible)
                {
                    foreach (ClipControlData data in clip.ControlDataList)
                    {
                        if (data.PageNumber == pageNumber)
                        {
                            clipCount++;
                        }
                    }
                }
            }
            if (clipCount <= 0 )
                return false;

            return true;
        }
        public void OffsetPageNumber(int pageNumber, int pageCount, ClipPageOffsetMode mode, Size editedSize)
        {
            // Visible clips on or after pageNumber, including those on the deleted page itself,
            // move to the previous page number and one page height up; e.g. page height 1000 moves
            // a clip on page 3 at Y 3050 to page 2 at Y 2050. Hidden clips are left as they are.
            if (mode == ClipPageOffsetMode.PageDelete)
            {
                foreach (ClipData clip in clipList)
                {
                    if (clip.EditedData.Visible && clip.PageNumber >= pageNumber)
                    {
                        clip.PageNumber -= 1;
                        clip.PageLeftTop = new Point(clip.PageLeftTop.X, clip.PageLeftTop.Y - editedSize.Height);
                        clip.SetClipControlData(editedSize);
                    }
                }
            }
            // Insertion is the mirror case: affected clips move one page later and one page height
            // down, and control data is rebuilt for the new page.
            if (mode == ClipPageOffsetMode.PageInsert)
            {
                foreach (ClipData clip in clipList)
                {
                    if (clip.EditedData.Visible && clip.PageNumber >= pageNumber)
                    {
                        clip.PageNumber += 1;
                        clip.PageLeftTop = new Point(clip.PageLeftTop.X, clip.PageLeftTop.Y + editedSize.Height);
                        clip.SetClipControlData(editedSize);
                    }
                }

            }
        }


        public int GetNextSelectionClipId(ClipSelectionMode mode)
        {
            // Normal mode never selects a next clip.
            if (mode == ClipSelectionMode.Normal)
            {
                return -1;
            }
            // The candidate is the topmost visible clip; null means no visible clip holds that Z
            // value.
            ClipData tagerClip = GetClipDataFromZOrder(this.GetVisibleClipCount() - 1);
            if (tagerClip == null)
            {
                return -1;
            }
            if (this.GetVisibleClipCount() == 1)
            {
                // With only one visible clip, that clip is the next selection in either direction.
                return tagerClip.GetID();
            }
            if (mode == ClipSelectionMode.Tab)
            {
                // If the top clip is already active, Tab picks the clip just below it at Z
                // visibleCount - 2; SetZOrder's Tab rotation then brings that clip to the top.
                if (tagerClip.SelectedState == ClipSelectedState.Active)
                {
                    tagerClip = GetClipDataFromZOrder(this.GetVisibleClipCount() - 2);
                    return tagerClip.GetID();
                }
                else
                {
                    return tagerClip.GetID();
                }
            }
            if (mode == ClipSelectionMode.ShiftTab)
            {
                if (tagerClip.SelectedState == ClipSelectedState.Active)
                {
                    // If the top clip is active, ShiftTab picks the bottom clip at Z 0, which
                    // SetZOrder's ShiftTab shift then raises to the top.
                    tagerClip = GetClipDataFromZOrder(0);
                    return tagerClip.GetID();
                }
                else
                {
                    return tagerClip.GetID();
                }
            }
            return -1;
        }
        public ClipSelectedState GetClipSelectedState(int id)
        {
            // Unknown IDs report Nomal, the same as an unselected clip.
            ClipData clipData = GetClipDataFromID(id);
            if (clipData != null)
            {
                return clipData.SelectedState;
            }
            return ClipSelectedState.Nomal;            
        }

        /// <summary>
        /// 不正なクリップをクリップリストから削除
        /// </summary>
        public void WasteAbnormalClips(bool print)
        {
            // Each non-text clip, hidden ones included, is dropped when its four-digit ID folder
            // lacks any of the three files; --i makes the loop recheck position i, which now holds
            // the next clip. Only the list entry goes: folder files and TempClipIDList entries
            // stay.
            for (int i = 0; i < ClipList.Count; ++i)
            {
                ClipData com = ClipList[i];
                if (com.GetClipType() != ClipTypes.Text)
                {
                    string folderPath = string.Format(@"{0}\{1}", ApplicationConfigurations.DataFolderPath,
                                                        String.Format("{0:D4}", com.GetID()));
                    if (!System.IO.File.Exists(folderPath + "\\0-0.xps"))
                    {
                        ClipList.Remove(com);
                        --i;
                        continue;
                    }
                    if (!System.IO.File.Exists(folderPath + "\\Original.png"))
                    {
                        ClipList.Remove(com);
                        --i;
                        continue;
                    }
                    if (!System.IO.File.Exists(folderPath + "\\Thumb.bmp"))
                    {
                        ClipList.Remove(com);
                        --i;
                        continue;
                    }
                }
            }
        }
    }
}
