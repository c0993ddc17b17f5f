/*
 * Exposes one page's PageData, clip control collection, grid, zoom and editor element to a bound
 * view, raising PropertyChanged with the property's name when a property is set. Print,
 * EditorialArea, PageArea and CheckBoxContent are mirrored copies. Their setters write through to
 * the current PageData, and setting PageData copies its values back into them through
 * UpdatePageDataField. Because those setters dereference PageData, PageData must be assigned
 * before any of them. The parameterized constructor does this through SetPageViewModelData.
 */
using System.ComponentModel;
using System.Windows;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// ESE編集ウィンドウのページ内アイテムコントロールで使用する、データの抽象化テーブル。
    /// MVVMアーキテクチャの実装。
    /// INotifyPropertyChangedを実装して、ウィンドウ側のページコレクションViewModelでコールバックを受け取る。
    /// 
    /// Since 1.0
    /// </summary>
    class EditorPageViewModel : INotifyPropertyChanged
    {
        #region NotifyPropertyChangedの実装

        /// <summary>
        /// Initialized with an empty delegate, so raising the event with no subscribers does not
        /// throw.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        #region 各プロパティ実装

        public ClipControlDataCollection ControlDataCollection
        {
            get { return controlDataCollection; }
            set
            {
                controlDataCollection = value;
                PropertyChanged(this, new PropertyChangedEventArgs("ControlDataCollection"));
            }
        }

        public PageData PageData
        {
            get { return pageData; }
            set
            {
                // Assigned before UpdatePageDataField runs, because the property sets it makes
                // write back into this object. The write-back stores the same values and raises a
                // notification for each.
                pageData = value;
                UpdatePageDataField();
                PropertyChanged(this, new PropertyChangedEventArgs("PageData"));
            }
        }

        public bool Print
        {
            get { return print; }
            set
            {
                print = value;
                PageData.Print = print;
                PropertyChanged(this, new PropertyChangedEventArgs("Print"));
            }
        }

        public Rect EditorialArea
        {
            get { return editorialArea; }
            set
            {
                editorialArea = value;
                PageData.EditorialArea = editorialArea;
                // Keeps the grid origin at the top-left corner of the editorial area. For example,
                // an area at (40, 60) puts GridStartPoint at (40, 60).
                GridData.GridStartPoint = editorialArea.Location;
                PropertyChanged(this, new PropertyChangedEventArgs("EditorialArea"));
            }
        }

        public Rect PageArea
        {
            get { return pageArea; }
            set
            {
                pageArea = value;
                PageData.PageArea = pageArea;
                PropertyChanged(this, new PropertyChangedEventArgs("PageArea"));
            }
        }

        public string CheckBoxContent
        {
            get { return checkBoxContent; }
            set
            {
                checkBoxContent = value;
                PageData.CheckBoxContent = checkBoxContent;
                PropertyChanged(this, new PropertyChangedEventArgs("CheckBoxContent"));
            }
        }

        public GridData GridData
        {
            get { return gridData; }
            set
            {
                gridData = value;
                // Unlike the mirrored properties, the grid is not written into PageData.
                PropertyChanged(this, new PropertyChangedEventArgs("GridData"));
            }
        }

        public double PageZoomRatio
        {
            get { return pageZoomRatio; }
            set
            {
                // Assigning the ratio already held returns early, so no notification fires. The
                // field starts at 1.0.
                if (PropertyChanged == null || pageZoomRatio == value)
                {
                    return;
                }
                pageZoomRatio = value;
                PropertyChanged(this, new PropertyChangedEventArgs("PageZoomRatio"));
            }
        }

        #endregion

        private ClipControlDataCollection controlDataCollection = new ClipControlDataCollection();
        private PageData pageData;

        private bool print;
        private Rect editorialArea;
        private Rect pageArea;

        private string checkBoxContent;

        private GridData gridData = new GridData();
        private double pageZoomRatio = 1.0;

        #region コンストラクタ

        /// <summary>
        /// Leaves pageData null, so Print, EditorialArea, PageArea and CheckBoxContent cannot be
        /// set until PageData is.
        /// </summary>
        public EditorPageViewModel()
        { 
        }

        /// <summary>
        /// EditorPageViewModelクラスのコンストラクタ
        /// </summary>
        public EditorPageViewModel(PageData pageData, ClipControlDataCollection controlDataCollection, double pageZoomRatio)
        {
            SetPageViewModelData(pageData, controlDataCollection, pageZoomRatio);
        }

        /// <param name="pageData">ページデータモデル</param>
        /// <param name="controlDataCollection">ページ内の編集ツール群のコレクション</param>
        /// <param name="pageZoomRatio">ページのPreview表示倍率</param>
        public void SetPageViewModelData(PageData pageData, ClipControlDataCollection controlDataCollection, double pageZoomRatio)
        {
            this.PageData = pageData;
            // The PageData setter has already put the grid origin at this point through
            // EditorialArea; this sets the same point again.
            this.GridData.GridStartPoint = this.PageData.EditorialArea.Location;
            this.ControlDataCollection = controlDataCollection;
            this.PageZoomRatio = pageZoomRatio;
        }

        private void UpdatePageDataField()
        {
            // Each assignment goes through the public setter, which writes the same value back
            // into PageData and notifies the view.
            this.CheckBoxContent = PageData.CheckBoxContent;
            this.EditorialArea = PageData.EditorialArea;
            this.Print = PageData.Print;
            this.PageArea = PageData.PageArea;
            this.GridData.GridStartPoint = PageData.EditorialArea.Location;
        }

        #endregion

        /// <summary>
        /// Starts as a new EditorElement, so a binding sees a non-null value before one is
        /// assigned.
        /// </summary>
        private EditorElement editorElement = new EditorElement();

        public EditorElement EditorElement
        {
            get { return editorElement; }
            set
            {
                editorElement = value;
                PropertyChanged(this, new PropertyChangedEventArgs("EditorElement"));
            }
        }
    }
}
