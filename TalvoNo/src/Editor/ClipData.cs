/*
 * Holds one editor clip: its edited content (source ID, type, size, zoom, text, font) and the
 * per-page control parts that display it, plus a second "eviction" list of parts that copies them.
 * SetClipControlData scales the clip rectangle by its zoom and has PositionConverter split it into
 * page pieces. It then resizes both lists to the piece count, fills each control part with size,
 * page, margin, image path, text and positions, and copies the control parts into the eviction
 * list. Change events from the edited data, wired once in each constructor, push content changes
 * to parts in both lists. Most setters push only to the control parts; GetClipHeight reads the
 * eviction list.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// A clip and its per-page control parts; EvictionControlDataList mirrors ControlDataList
    /// one-to-one and must keep the same count.
    /// </summary>
    [Serializable]
    class ClipData
    {
        /// <summary>
        /// Source of the clip's content; its change events drive the handlers below, which are
        /// attached only to the instance present when a constructor runs.
        /// </summary>
        private ClipEditedData            editedData; //! 編集データ
        private ClipControlDataCollection controlDataList; //! コントロールデータリスト
        /// <summary>
        /// Copy of the control parts, overwritten by SetEvictionDataFromControlData and read by
        /// GetClipHeight.
        /// </summary>
        private ClipControlDataCollection evictionControlDataList; //! 避難コントロールデータリスト
        private ClipSelectedState         selectedState; //! 選択状態
        private Boolean                   restore; //! 復元状態
        /// <summary>
        /// Set to -1 by the parameterless constructor and to the given value by the other one.
        /// </summary>
        private Int32                     zOrder; //! Z-Order
        /// <summary>
        /// Page of the first part; the PageNumber setter numbers further parts from here.
        /// </summary>
        private Int32                     pageNumber; //! ページ番号
        /// <summary>
        /// Origin of the rectangle handed to PositionConverter when parts are built.
        /// </summary>
        private Point                     pageLeftTop; //! 配置座標
        /// <summary>
        /// Base for each part's XpsStartPosition and RenderLeftTop.
        /// </summary>
        private Point                     editLeftTop; //! 編集座標
        private Boolean                   isLoading;   //! 読込フラグ
        /// <summary>
        /// Starts at -1 in both constructors; this class only stores it.
        /// </summary>
        private int                       addIndex;    //! 追加時のIndex

        /// <summary>
        /// Assigning a new object here does not move the event subscriptions made in
        /// SetEventHandler to it, so later changes on it are not pushed to the parts.
        /// </summary>
        public ClipEditedData EditedData
        {
            get
            {
                return this.editedData;
            }
            set
            {
                this.editedData = value;
            }
        }

        public ClipSelectedState SelectedState
        {
            get
            {
                return this.selectedState;
            }
            set
            {
                // Stored first so every part receives the new value.
                this.selectedState = value;
                // State is pushed to control parts only, not to the eviction list.
                foreach (ClipControlData ctrl in this.ControlDataList)
                {
                    ctrl.State = this.selectedState;
                }
            }
        }

        public Boolean Restore
        {
            get
            {
                return this.restore;
            }
            set
            {
                this.restore = value;
            }
        }

        /// <summary>
        /// Unlike the other pushing setters, z-order goes to both the control and the eviction
        /// parts.
        /// </summary>
        public Int32 ZOrder
        {
            get
            {
                return this.zOrder;
            }
            set
            {
                this.zOrder = value;
                foreach (ClipControlData ctrl in this.ControlDataList)
                {
                    ctrl.ZOrder = this.zOrder;
                }
                foreach (ClipControlData ctrl in this.EvictionControlDataList)
                {
                    ctrl.ZOrder = this.zOrder;
                }
            }
        }

        public Int32 PageNumber
        {
            get
            {
                return this.pageNumber;
            }
            set
            {
                // Parts get consecutive page numbers from this one, so part i lies on PageNumber +
                // i.
                this.pageNumber = value;
                // Example: setting 4 with three parts gives them pages 4, 5 and 6; with no parts
                // only the clip's own value changes.
                int number = this.pageNumber;
                foreach(ClipControlData ctrl in this.ControlDataList)
                {
                    ctrl.PageNumber = number;
                    number++;
                }

            }
        }
        public Point PageLeftTop
        {
            get
            {
                return this.pageLeftTop;
            }
            set
            {
                this.pageLeftTop = value;
            }
        }
        public Point EditLeftTop
        {
            get
            {
                return this.editLeftTop;
            }
            set
            {
                this.editLeftTop = value;
            }
        }

        public ClipControlDataCollection ControlDataList
        {
            get
            {
                return this.controlDataList;
            }
            set
            {
                this.controlDataList = value;
            }
        }

        /// <summary>
        /// Only control parts get the view zoom here; eviction parts receive it when the control
        /// parts are next copied.
        /// </summary>
        public double ViewZoom
        {
            get
            {
                return this.viewZoom;
            }
            set
            {
                // Unchanged values return early, so parts are not touched.
                if (value == this.viewZoom)
                {
                    return;
                }
                this.viewZoom = value;
                foreach (ClipControlData ctrl in this.ControlDataList)
                {
                    ctrl.ViewZoom = this.viewZoom;
                }
            }
        }

        /// <summary>
        /// Control parts only; the eviction list gets Capture through
        /// SetEvictionDataFromControlData.
        /// </summary>
        public CaptureTypes Capture
        {
            get
            {
                return this.capture;
            }
            set
            {
                this.capture = value;
                foreach (ClipControlData ctrl in this.ControlDataList)
                {
                    ctrl.Capture = this.capture;
                }
            }
        }

        /// <summary>
        /// Stored only; nothing is pushed to the parts.
        /// </summary>
        public ClipCopyState CopyState
        {
            get
            {
                return this.copyState;
            }
            set
            {
                this.copyState = value;
            }
        }

        public ClipControlDataCollection EvictionControlDataList
        {
            get
            {
                return this.evictionControlDataList;
            }
            set
            {
                this.evictionControlDataList = value;
            }
        }

        /// <summary>
        /// クリップ読込フラグ
        /// </summary>
        public Boolean IsLoading
        {
            get
            {
                return this.isLoading;
            }
            set
            {
                this.isLoading = value;
            }
        }

        /// <summary>
        /// 追加時のIndex
        /// </summary>
        public int AddIndex
        {
            get
            {
                return this.addIndex;
            }
            set
            {
                this.addIndex = value;
            }
        }

        /// <summary>
        /// These initializers run before either constructor body, so every new clip starts with
        /// ViewZoom 1, Capture None and CopyState Normal.
        /// </summary>
        private double viewZoom = 1;
        private CaptureTypes capture = CaptureTypes.None;

        private ClipCopyState copyState = ClipCopyState.Normal;

        public ClipData()
        {
            this.EditedData = new ClipEditedData();
            this.ControlDataList = new ClipControlDataCollection();
            this.EvictionControlDataList = new ClipControlDataCollection();
            // Setters run here with the lists already created, so the loops over parts are over
            // empty lists.
            this.SelectedState = ClipSelectedState.Nomal;
            this.Restore = false;
            // The -1 reaches no parts, since both lists are still empty.
            this.ZOrder = -1;
            this.PageNumber = 0;
            this.PageLeftTop = new Point();
            this.EditLeftTop = new Point();
            // Written to the field directly; the property has no side effects either way.
            this.addIndex = -1;
            // Runs last, after EditedData exists, so the subscriptions target the object created
            // above.
            this.SetEventHandler();
        }

        /// <summary>
        /// Note the parameter order here is zoom then zOrder, while SetData takes zOrder then zoom.
        /// </summary>
        public ClipData(int id, ClipTypes type, Size editedSize, Double zoom, int zOrder, int pageNumber, Point leftTopPosition, Boolean visible)
        {
            // Fully transparent black is the default font color.
            Color color = System.Windows.Media.Color.FromArgb((Byte)0, (Byte)0, (Byte)0, (Byte)0);
            // The lists are created before SetData so its PageNumber, SelectedState and ZOrder
            // setters loop over empty lists.
            this.ControlDataList          = new ClipControlDataCollection();
            this.EvictionControlDataList  = new ClipControlDataCollection();
            this.EditedData               = new ClipEditedData();
            // Overwritten by SetData through PageLeftTop.
            this.pageLeftTop              = new Point();
            this.addIndex = -1;
            // Text starts empty; font color is the transparent black built above.
            this.SetData(id, type, editedSize, zOrder, zoom, pageNumber, leftTopPosition, "", color, visible);
            // Subscribing after SetData means the values SetData writes into the edited data do
            // not reach this object's handlers; the part lists are empty at that point anyway.
            this.SetEventHandler();
        }

        /// <summary>
        /// Writes the content values into the edited data first, then this clip's placement, page,
        /// selection and z-order.
        /// </summary>
        private void SetData(int id, ClipTypes type, Size editedSize, int zOrder, Double zoom, int pageNumber, Point leftTopPosition, String text, Color fontColor, Boolean visible)
        {
            this.EditedData.SourceData.ID     = id;
            this.EditedData.SourceData.Type   = type;
            this.EditedData.EditedSize        = editedSize;
            this.EditedData.ClipZoom          = zoom;
            this.EditedData.Text              = text;
            this.EditedData.FontInfo.FontColor = fontColor;
            this.PageLeftTop                  = leftTopPosition;
            this.PageNumber                   = pageNumber;
            this.SelectedState                = ClipSelectedState.Nomal;
            this.ZOrder                       = zOrder;
        }

        /// <summary>
        /// イベントのセット
        /// </summary>
        private void SetEventHandler()
        {
            // Mixed editedData and EditedData refer to the same field; this must run after
            // EditedData is assigned or the subscriptions would fail.
            this.EditedData.VisibleValueChanged    += new EventHandler(this.EditedData_VisibleValueChanged);
            this.EditedData.TextValueChanged       += new EventHandler(this.EditedData_TextValueChanged);
            this.editedData.FontInfoChanged        += new EventHandler(this.editedData_FontInfoChanged);
            this.editedData.TextAlignmentChanged   += new EventHandler(this.editedData_TextAlignmentChanged);
            this.EditedData.SourceData.IDValueChanged += new EventHandler(this.SourceData_IDValueChanged);
            this.EditedData.SourceData.TypeValueChanged += new EventHandler(this.SourceData_TypeValueChanged);
            this.EditedData.ZoomValueChanged       += new EventHandler(this.EditedData_ZoomValueChanged);
        }

        /// <summary>
        /// Each handler copies the changed value to both the control and eviction parts so they
        /// stay in step.
        /// </summary>
        private void EditedData_VisibleValueChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.Visible = this.EditedData.Visible;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.Visible = this.EditedData.Visible;
            }
        }

        /// <summary>
        /// Only the text is copied; part layout is recomputed only by SetClipControlData or
        /// SetClipControlSizeData.
        /// </summary>
        private void EditedData_TextValueChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.Text = this.EditedData.Text;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.Text = this.EditedData.Text;
            }
        }

        private void editedData_TextAlignmentChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.TextAlign = this.EditedData.TextAlign;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.TextAlign = this.EditedData.TextAlign;
            }
        }

        private void editedData_FontInfoChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.FontInfo = this.EditedData.FontInfo;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.FontInfo = this.EditedData.FontInfo;
            }
        }

        /// <summary>
        /// Only ClipID is updated; each part's PngPath, which is built from the ID, is rebuilt only
        /// by SetClipControlData.
        /// </summary>
        private void SourceData_IDValueChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.ClipID = this.EditedData.SourceData.ID;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.ClipID = this.EditedData.SourceData.ID;
            }
        }

        private void SourceData_TypeValueChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.Type = this.EditedData.SourceData.Type;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.Type = this.EditedData.SourceData.Type;
            }
        }
        /// <summary>
        /// Only ClipZoom is copied; part sizes and positions stay as last computed until a SetClip
        /// method runs again.
        /// </summary>
        private void EditedData_ZoomValueChanged(object sender, EventArgs e)
        {
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                ctrl.ClipZoom = this.EditedData.ClipZoom;
            }
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ctrl.ClipZoom = this.EditedData.ClipZoom;
            }
        }

        public int GetID()
        {
            return EditedData.SourceData.ID;
        }

        /// <summary>
        /// Reads through the field, which is the same object the EditedData property returns.
        /// </summary>
        public ClipTypes GetClipType()
        {
            return editedData.SourceData.Type;
        }

        /// <summary>
        /// Sums the eviction parts, which are only refreshed by SetClipControlData.
        /// </summary>
        public Double GetClipHeight()
        {
            // Example: two eviction parts of heights 300 and 150 give 450; an empty list gives 0.
            Double ret = 0;
            foreach (ClipControlData ctrl in this.EvictionControlDataList)
            {
                ret += ctrl.Height;
            }

            return ret;
        }

        /// <summary>
        /// クリップコントロールデータの作成
        /// </summary>
        /// <param name="editorialSize">編集サイズ</param>
        public void SetClipControlData(Size editorialSize)
        {
            // The clip rectangle is scaled by its zoom before being split across pages.
            Rect clip = new Rect(this.pageLeftTop, this.editedData.EditedSize);
            // Example: EditedSize 100 x 400 at ClipZoom 1.5 gives a 150 x 600 rectangle at
            // PageLeftTop.
            clip.Width *= editedData.ClipZoom;
            clip.Height *= editedData.ClipZoom;
            // Each returned piece carries the page number and the part of the zoomed rectangle
            // that falls on that page.
            PositionConverter.PagePositionRect[] pageRect = PositionConverter.ConvertPrintToPageRect(editorialSize, clip);
            /// 何枚にまたがるか求める
            int pageCount = pageRect.GetLength(0);
            // With no page pieces the existing parts are left as they are.
            if (pageCount <= 0) { return; }
            // This renumbers the parts still in the list before they are resized; the loop below
            // then gives each part its own piece's page number.
            PageNumber = pageRect[0].PageNumber;
            if (GetClipType() == ClipTypes.Text)
            {
                // Text clips are never split; only the first page piece is used.
                pageCount = 1;
            }
            // Brings both lists to exactly pageCount parts, so the indexing in the loop stays in
            // range.
            this.ReCreateCtrlDataList(pageCount);
            // Point is a value type, so each part stores its own copy and the later Y increments
            // do not change parts already filled.
            Point xpsStartPosition = new Point(this.EditLeftTop.X, this.EditLeftTop.Y);
            // Render positions are scaled by both the clip zoom and the view zoom.
            Point renderLeftTop = new Point(this.EditLeftTop.X * this.EditedData.ClipZoom * this.ViewZoom, this.EditLeftTop.Y * this.EditedData.ClipZoom * this.ViewZoom);
            for (int i = 0; i < pageCount; i++)
            {
                ClipControlData ctrl = this.ControlDataList[i];
                ctrl.ClipPartNumber = i;
                ctrl.Height = pageRect[i].ClipRect.Height;
                ctrl.Width = pageRect[i].ClipRect.Width;
                ctrl.PageNumber = pageRect[i].PageNumber;
                // The part is placed by the piece's left and top; right and bottom margins are
                // zero.
                ctrl.Margin = new Thickness(pageRect[i].ClipRect.Left, pageRect[i].ClipRect.Top, 0, 0);
                string originalFileName = @"\original.png";
                // Example: ID 7 is padded to 0007, giving DataFolderPath\0007\original.png; IDs of
                // five or more digits are not truncated.
                ctrl.PngPath = ApplicationConfigurations.DataFolderPath + "\\" + String.Format("{0:D4}", this.EditedData.SourceData.ID) + originalFileName;
                ctrl.Text = this.EditedData.Text;
                ctrl.FontInfo = this.editedData.FontInfo;
                ctrl.TextAlign = this.editedData.TextAlign;
                ctrl.Type = this.EditedData.SourceData.Type;
                ctrl.Visible = this.EditedData.Visible;
                ctrl.ZOrder = this.ZOrder;
                ctrl.ClipID = this.EditedData.SourceData.ID;
                // Example: three pieces give Top, Middle, Bottom; two give Top, Bottom; a single
                // piece, including every text clip, gives Alone.
                if (pageCount == 1)
                {
                    ctrl.ClipPartType = ClipPartTypes.Alone;
                }
                else if (i == 0)
                {
                    ctrl.ClipPartType = ClipPartTypes.Top;
                }
                else if (i == (pageCount - 1))
                {
                    ctrl.ClipPartType = ClipPartTypes.Bottom;
                }
                else
                {
                    ctrl.ClipPartType = ClipPartTypes.Middle;
                }

                ctrl.XpsStartPosition = xpsStartPosition;
                // Each next part starts lower in source units by this part's height divided by the
                // zoom; e.g. height 200 at zoom 2 advances 100.
                xpsStartPosition.Y += pageRect[i].ClipRect.Height / this.EditedData.ClipZoom;
                ctrl.RenderLeftTop = renderLeftTop;
                // Example: piece height 200 at ClipZoom 2 and ViewZoom 0.5 moves the next render
                // position down by 200.
                renderLeftTop.Y += pageRect[i].ClipRect.Height * this.EditedData.ClipZoom * this.ViewZoom;
                // Each part gets the full editorial page height, not its own piece height.
                ctrl.EditorialHeight = editorialSize.Height;

                ctrl.ClipZoom = this.EditedData.ClipZoom;
                ctrl.ViewZoom = this.ViewZoom;
                // The start zoom is kept during an active zoom drag so IsChangedZoom can compare
                // against it.
                if (ctrl.Capture != CaptureTypes.Zooming) ctrl.StartZoom = this.EditedData.ClipZoom;
                // Parts take the clip's current selection state, so parts added by the resize
                // match the existing ones.
                ctrl.State = this.SelectedState;
            }
            // Must run after the parts are filled so the eviction copy matches them.
            this.SetEvictionDataFromControlData();
        }

        /// <summary>
        /// クリップコントロールデータの作成
        /// </summary>
        /// <param name="editorialSize">編集サイズ</param>
        public void SetClipControlSizeData(Size editorialSize)
        {
            // Recomputes only size, page, part type and positions; unlike SetClipControlData it
            // does not limit text clips to one part, does not set the clip's PageNumber and does
            // not copy into the eviction list.
            Rect clip = new Rect(this.pageLeftTop, this.editedData.EditedSize);
            clip.Width *= editedData.ClipZoom;
            clip.Height *= editedData.ClipZoom;
            PositionConverter.PagePositionRect[] pageRect = PositionConverter.ConvertPrintToPageRect(editorialSize, clip);
            int pageCount = pageRect.GetLength(0);
            if (pageCount <= 0) { return; }
            // Eviction parts added here are new objects that this method does not fill, so
            // GetClipHeight does not see these sizes.
            this.ReCreateCtrlDataList(pageCount);
            Point xpsStartPosition = new Point(this.EditLeftTop.X, this.EditLeftTop.Y);
            Point renderLeftTop = new Point(this.EditLeftTop.X * this.EditedData.ClipZoom * this.ViewZoom, this.EditLeftTop.Y * this.EditedData.ClipZoom * this.ViewZoom);
            for (int i = 0; i < pageCount; i++)
            {
                ClipControlData ctrl = this.ControlDataList[i];
                ctrl.ClipPartNumber = i;
                ctrl.Height = pageRect[i].ClipRect.Height;
                ctrl.Width = pageRect[i].ClipRect.Width;
                ctrl.PageNumber = pageRect[i].PageNumber;
                if (pageCount == 1)
                {
                    ctrl.ClipPartType = ClipPartTypes.Alone;
                }
                else if (i == 0)
                {
                    ctrl.ClipPartType = ClipPartTypes.Top;
                }
                else if (i == (pageCount - 1))
                {
                    ctrl.ClipPartType = ClipPartTypes.Bottom;
                }
                else
                {
                    ctrl.ClipPartType = ClipPartTypes.Middle;
                }

                ctrl.XpsStartPosition = xpsStartPosition;
                xpsStartPosition.Y += pageRect[i].ClipRect.Height / this.EditedData.ClipZoom;
                ctrl.RenderLeftTop = renderLeftTop;
                renderLeftTop.Y += pageRect[i].ClipRect.Height * this.EditedData.ClipZoom * this.ViewZoom;
            }
        }

        /// <summary>
        /// Adds or removes parts at the end of both lists together, keeping their counts equal;
        /// existing parts are reused.
        /// </summary>
        private void ReCreateCtrlDataList(int dataCount)
        {
            // Example: with 2 parts and dataCount 4, two new parts go to each list; with dataCount
            // 1, the last part of each list is removed.
            int createCount = dataCount - this.ControlDataList.Count;
            if (createCount > 0)
            {
                for (; createCount > 0; createCount--) //足りなかったらデータを追加
                {
                    this.ControlDataList.Add(new ClipControlData());
                    this.EvictionControlDataList.Add(new ClipControlData());
                }
            }
            else if (createCount < 0)
            {
                // Turns the shortfall into a positive count of parts to remove from the end.
                createCount = Math.Abs(createCount);
                for (; createCount > 0; createCount--) //余っていたらデータを削除
                {
                    // The field and the ControlDataList property refer to the same collection.
                    this.controlDataList.RemoveAt(this.controlDataList.Count - 1);
                    this.EvictionControlDataList.RemoveAt(this.EvictionControlDataList.Count - 1);
                }
            }
        }

        /// <summary>
        /// Records each control part's current ClipZoom as its StartZoom; eviction parts keep
        /// theirs until the next copy.
        /// </summary>
        public void SetStartZoom()
        {
            foreach (ClipControlData ctrlData in this.ControlDataList)
            {
                ctrlData.StartZoom = ctrlData.ClipZoom;
            }
        }

        /// <summary>
        /// コントロールデータから避難データへコントロールデータの値をコピー
        /// </summary>
        private void SetEvictionDataFromControlData()
        {
            // Assumes the eviction list is at least as long as the control list, which
            // ReCreateCtrlDataList keeps.
            int cnt = 0;
            foreach (ClipControlData ctrl in this.ControlDataList)
            {
                // Index cnt walks the eviction list in step with the control list, so part i is
                // always copied onto eviction part i.
                ClipControlData evic = this.EvictionControlDataList[cnt];
                evic.Capture = ctrl.Capture;
                evic.ClipID = ctrl.ClipID;
                evic.ClipPartNumber = ctrl.ClipPartNumber;
                evic.ClipPartType = ctrl.ClipPartType;
                evic.ClipZoom = ctrl.ClipZoom;
                evic.EditorialHeight = ctrl.EditorialHeight;
                // FirstPngHeight is not set by SetClipControlData; whatever the control part holds
                // is copied unchanged.
                evic.FirstPngHeight = ctrl.FirstPngHeight;
                evic.FontInfo = ctrl.FontInfo;
                evic.Height = ctrl.Height;
                evic.Margin = ctrl.Margin;
                evic.PageNumber = ctrl.PageNumber;
                evic.PngPath = ctrl.PngPath;
                evic.RenderLeftTop = ctrl.RenderLeftTop;
                evic.StartZoom = ctrl.StartZoom;
                evic.State = ctrl.State;
                evic.Text = ctrl.Text;
                evic.TextAlign = ctrl.TextAlign;
                evic.Type = ctrl.Type;
                evic.ViewZoom = ctrl.ViewZoom;
                evic.Visible = ctrl.Visible;
                evic.Width = ctrl.Width;
                // XpsStartPosition, RenderLeftTop and Margin are value types, so the eviction part
                // gets its own copies.
                evic.XpsStartPosition = ctrl.XpsStartPosition;
                evic.ZOrder = ctrl.ZOrder;
                cnt++;
            }
        }

    }
}
