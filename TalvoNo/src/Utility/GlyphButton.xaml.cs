/*
 * Draws a custom button that can act as a push, toggle or radio button, and can stand alone or sit
 * at the left, centre or right of a joined group. Mouse and Space key handlers move it between
 * normal, hover and push looks by changing the background, the border opacity and an inner push
 * stroke; a checked toggle button keeps the pushed background even in the normal and hover looks.
 * The checked state lives in the IsChecked dependency property, whose change callback and CLR
 * setter both refresh the look. On load the control sizes itself from its icon and caption, then
 * clips its canvas to the shape its group position needs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Globalization;

namespace TalvoNo.Utility
{
    /// <summary>
    /// GlyphButton.xaml の相互作用ロジック。
    /// </summary>
    partial class GlyphButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised on a release over the button or on Space key up, after any change to the checked
        /// state, passing the original mouse or key event.
        /// </summary>
        public event EventHandler<EventArgs> Click;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised from the IsChecked change callback, whether the value was set in code or by a
        /// binding.
        /// </summary>
        public event EventHandler ChangedChecked;


        /// <summary>
        /// Nullable, so a null state can exist; the toggle code leaves null as null rather than
        /// flipping it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked",
            typeof(Nullable<Boolean>), typeof(GlyphButton),
            new FrameworkPropertyMetadata(false, OnPropertyChackedChanged));

        private static void OnPropertyChackedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GlyphButton thisObj = (GlyphButton)obj;

            // The look is refreshed here only when something listens to ChangedChecked; the CLR
            // setter refreshes it separately for code that sets IsChecked directly.
            if (thisObj.ChangedChecked != null)
            {
                thisObj.ChangedChecked(thisObj, new EventArgs());

                thisObj.ChangeStateNormal();
            }
        }


        /// <summary>
        /// オーナー通知
        /// </summary>
        /// <param name="name">プロパティ名</param>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null) return;

            // イベントハンドラの呼び出し
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        
        /// <summary>
        /// A null normal background makes the idle button transparent with its border hidden; see
        /// ChangeStateNormal.
        /// </summary>
        private Brush _BackgroundNormal = null;
        private Brush _BackgroundHover = null;
        private Brush _BackgroundPush = null;
        private Brush _BackgroundDisable = null;
        string _ButtonCaption = null;
        ImageSource _ButtonIcon = null;
        ImageSource _ButtonIconDisable = null;
        /// <summary>
        /// A toggle flips IsChecked on each click; a radio button only checks itself when unchecked
        /// and never unchecks itself.
        /// </summary>
        bool _IsToggleButton = false;
        bool _IsRadioButton = false;

        /// <summary>
        /// Chooses which corners are rounded and how the canvas is clipped in RecalcItemPos.
        /// </summary>
        GroupButtonPosition _ButtonPosition = GroupButtonPosition.None;

        public enum GroupButtonPosition
        {
            None,
            Left,
            Center,
            Right,
        }

        #region PublicProperties
        // 背景色（ノーマル）
        public Brush BackgroundNormal
        {
            get { return _BackgroundNormal; }
            set { _BackgroundNormal = value; }
        }

        // 背景色（ホバー）
        public Brush BackgroundHover
        {
            get { return _BackgroundHover; }
            set { _BackgroundHover = value; }
        }

        // 背景色（押）
        public Brush BackgroundPush
        {
            get { return _BackgroundPush; }
            set { _BackgroundPush = value; }
        }

        // 背景色（無効）
        public Brush BackgroundDisable
        {
            get { return _BackgroundDisable; }
            set { _BackgroundDisable = value; }
        }

        // ボタンキャプション
        public String ButtonCaption
        {
            get{ return _ButtonCaption; }
            // A new caption resizes the button only while Width is still automatic; once
            // AdjustWidth has set Width, later captions keep that width.
            set{
                _ButtonCaption = value;
                this.labelContent.Content = value;
                AdjustWidth();
            }
        }

        // アイコン
        public ImageSource ButtonIcon
        {
            get { return _ButtonIcon; }
            set
            {
                _ButtonIcon = value;
                this.imageIcon.Source = value;
                // Reads the size straight from the new source when one is given.
                if (this.imageIcon.Source != null)
                {
                    this.imageIcon.Width = this.imageIcon.Source.Width;
                    this.imageIcon.Height = this.imageIcon.Source.Height;
                }
            }
        }

        // アイコン（無効）
        public ImageSource ButtonIconDisable
        {
            get { return _ButtonIconDisable; }
            set { _ButtonIconDisable = value; }
        }


        // トグル
        public bool IsToggleButton
        {
            get { return _IsToggleButton; }
            set { _IsToggleButton = value; }
        }

        // ラジオ
        public bool IsRadioButton
        {
            get { return _IsRadioButton; }
            set { _IsRadioButton = value; }
        }

        // チェックフラグ
        public Nullable<Boolean> IsChecked
        {
            get {
                return (Nullable<Boolean>)GetValue(IsCheckedProperty); 
            }
            set
            {
                // SetValue runs OnPropertyChackedChanged first; the look is then set again below,
                // so it matches the new value even when ChangedChecked has no listeners.
                SetValue(IsCheckedProperty, value);
                this.OnPropertyChanged("IsChecked");

                Nullable<Boolean> bFlag = IsChecked;

                if (bFlag == true)
                {
                    // Passing false shows the inner push stroke as well as the pushed background.
                    ChangeStatePush(false);
                }
                else
                {
                    ChangeStateNormal();
                }
            }
        }

        // ボタン位置
        public GroupButtonPosition ButtonPosition
        {
            get { return _ButtonPosition; }
            set { _ButtonPosition = value; }
        }

        #endregion

        // Constructor
        public GlyphButton()
        {
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // RecalcItemPos also runs on every SizeChanged, so the width set here is laid out
            // again there.
            AdjustWidth();
            RecalcItemPos();
            ChangeStateNormal();
        }

        // 自動幅調整
        private void AdjustWidth()
        {
            // Only an automatic (NaN) Width is computed; an explicit Width is left alone.
            if (!Double.IsNaN(this.Width)) return;

            // Example: a 16-wide icon with left margin 4 gives 20, a caption 30 wide adds 35,
            // border thicknesses 1+1 and top corner radii 3+3 add 8, and 6 more is added, for 69.
            double width = 0;

            if (ButtonIcon != null)
            {
                width += (ButtonIcon.Width + this.imageIcon.Margin.Left);
            }

            if (!String.IsNullOrEmpty(ButtonCaption))
            {
                FormattedText fText = new FormattedText(ButtonCaption,
                    CultureInfo.GetCultureInfo(CultureInfo.CurrentCulture.Name),
                    FlowDirection.LeftToRight,
                    new Typeface(FontFamily.Source),
                    FontSize,
                    new SolidColorBrush(Colors.Black));

                width += (fText.Width + 5);
            }

            width += this.mainBorder.BorderThickness.Left + this.mainBorder.BorderThickness.Right +
                             this.mainBorder.CornerRadius.TopLeft + this.mainBorder.CornerRadius.TopRight + 6;

            this.Width = width;
        }

        // マウス左ボタンダウン
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled) return;

            // Focus is taken because the button-up handler ignores an unfocused button; the
            // capture keeps move and up events arriving if the pointer leaves.
            Focus();
            CaptureMouse();

            // 押し状態に更新

            ChangeStatePush();
        }

        // マウス左ボタンアップ
        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsFocused) return;

            if (!IsEnabled) return;

            // マウス位置
            Point pos = e.MouseDevice.GetPosition(this);

            // マウス位置がボタンの上か
            if (0 <= pos.X && pos.X <= this.ActualWidth &&
                0 <= pos.Y && pos.Y <= this.ActualHeight)
            {
                // Reached only when the release is inside the bounds; a release outside ends the
                // press without changing the checked state or raising Click.
                if (this.IsRadioButton == true)
                {
                    // A radio button only goes from unchecked to checked here; clicking a checked
                    // one leaves it checked but still raises Click.
                    if (IsChecked == false)
                    {
                        // IsChecked is false on this path, so the expression always yields true.
                        this.IsChecked = (IsChecked == null) ? null : new Nullable<bool>(!(bool)IsChecked);
                    }
                }
                else if (_IsToggleButton)
                {
                    // Flips true and false; a null state stays null.
                    this.IsChecked = (IsChecked == null) ? null : new Nullable<bool>(!(bool)IsChecked);
                }

                // クリックイベント
                if (Click != null)
                {
                    Click(sender, e);
                }
            }

            // Checked again so that a release inside shows hover instead of the pressed look;
            // outside, the look set by the last move stays.
            pos = e.MouseDevice.GetPosition(this);

            // マウス位置がボタンの上か
            if (0 <= pos.X && pos.X <= this.ActualWidth &&
                0 <= pos.Y && pos.Y <= this.ActualHeight)
            {
                // マウスホバー状態に更新

                ChangeStateHover();
            }

            this.ReleaseMouseCapture();
        }

        // マウス移動
        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only moves during a captured press are handled here; plain hovering is left to
            // MouseEnter and MouseLeave.
            if (!IsEnabled) return;

            // マウスキャプチャ中か
            if (!IsMouseCaptured) return;

            // マウス位置
            Point pos = e.MouseDevice.GetPosition(this);

            // マウス位置がボタンの上か
            if (0 <= pos.X && pos.X <= this.ActualWidth &&
                0 <= pos.Y && pos.Y <= this.ActualHeight)
            {
                // ボタンの押下を継続しているか
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // マウスホバー状態に更新
                    ChangeStateHover();
                }
                else
                {
                    // 押し状態に更新
                    ChangeStatePush();
                }
            }
            else
            {
                // ノーマル状態に更新
                ChangeStateNormal();
            }
        }

        // マウス位置がボタンの上
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsEnabled) return;

            // マウスホバー状態に更新
            ChangeStateHover();
        }

        // マウス位置がボタンの外
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsEnabled) return;

            // ノーマル状態に更新
            ChangeStateNormal();
        }

        #region Status
        // ボタン状態をノーマルに更新
        private void ChangeStateNormal()
        {
            // A checked toggle button keeps the pushed background without the stroke instead of
            // returning to normal; a radio button is held here only if it is also marked as a
            // toggle.
            if (IsToggleButton == true)
            {
                Nullable<Boolean> bFlag = IsChecked;

                if (bFlag == true)
                {
                    ChangeStatePush(true);
                    return;
                }
            }

            this.rectPushBorder.Stroke.Opacity = 0;



            // With no normal brush the button is transparent and borderless at rest.
            if (_BackgroundNormal == null)
            {
                this.mainPanel.Background = null;
                this.mainBorder.BorderBrush.Opacity = 0;
            }
            else{
                this.mainPanel.Background = _BackgroundNormal;
                this.mainBorder.BorderBrush.Opacity = 100;
            }
        }

        // ボタン状態をホバーに更新
        private void ChangeStateHover()
        {
            if (IsToggleButton == true)
            {
                Nullable<Boolean> bFlag = IsChecked;

                if (bFlag == true)
                {
                    ChangeStatePush(true);
                    return;
                }
            }

            // The checked look is kept even when disabled, but the hover look is never applied to
            // a disabled button.
            if (!IsEnabled) return;

            this.mainBorder.BorderBrush.Opacity = 100;
            this.rectPushBorder.Stroke.Opacity = 0;

            this.mainPanel.Background = _BackgroundHover;
        }

        // ボタン状態を押しに更新
        private void ChangeStatePush(bool bCheckOnly = false)
        {
            // With bCheckOnly true this draws the lasting checked look with no inner stroke; false
            // adds the stroke for a press in progress.
            this.mainBorder.BorderBrush.Opacity = 100;

            if (bCheckOnly)
            {
                this.rectPushBorder.Stroke.Opacity = 0;
            }
            else
            {
                this.rectPushBorder.Stroke.Opacity = 100;
            }
            this.mainPanel.Background = _BackgroundPush;
        }

        #endregion

        // 子コントロール配置再計算
        private void RecalcItemPos()
        {
            // 外周のマージン
            int nDrawMargin = 2;

            this.mainCanvas.Width = this.ActualWidth - nDrawMargin;
            this.mainCanvas.Height = this.ActualHeight - nDrawMargin;

            if (_ButtonPosition == GroupButtonPosition.None)
            {
                // A lone button clips the canvas to a rectangle rounded by 3 at every corner.
                this.mainCanvas.Clip = new RectangleGeometry(new Rect(0, 0,
                    this.ActualWidth - nDrawMargin, this.ActualHeight - nDrawMargin),
                    3, 3);
            }
            else if (_ButtonPosition == GroupButtonPosition.Left)
            {
                this.mainBorder.CornerRadius = new CornerRadius(3, 0, 0, 3);

                // Example: ActualWidth 42 gives a 40-wide canvas and halves of 20; the rounded
                // rectangle covers 0 to 23 and the square one 20 to 40, and their union has
                // rounded left corners and square right ones, because the 3-unit overlap hides the
                // rounded corners in the middle.
                double nButtonWidth = (this.ActualWidth - nDrawMargin) / 2;
                double nButtonHeight = this.ActualHeight - nDrawMargin;

                CombinedGeometry combGeometry = new CombinedGeometry();
                combGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0,
                    nButtonWidth + 3, nButtonHeight), 3, 3);
                combGeometry.Geometry2 = new RectangleGeometry(new Rect(nButtonWidth, 0,
                    nButtonWidth, nButtonHeight), 0, 0);

                this.mainCanvas.Clip = combGeometry;

            }
            else if (_ButtonPosition == GroupButtonPosition.Center)
            {
                this.mainBorder.CornerRadius = new CornerRadius(0);

                RectangleGeometry combGeometry = new RectangleGeometry(new Rect(0, 0,
                    this.ActualWidth - nDrawMargin, this.ActualHeight - nDrawMargin));

                this.mainCanvas.Clip = combGeometry;
            }
            else if (_ButtonPosition == GroupButtonPosition.Right)
            {
                this.mainBorder.CornerRadius = new CornerRadius(0, 3, 3, 0);

                double nButtonWidth = (this.ActualWidth - nDrawMargin) / 2;
                double nButtonHeight = this.ActualHeight - nDrawMargin;

                CombinedGeometry combGeometry = new CombinedGeometry();
                // This mirrors Left: the rounded rectangle is the right half and the square one
                // overlaps it by 3 from the left, giving square left corners and rounded right
                // ones.
                combGeometry.Geometry2 = new RectangleGeometry(new Rect(nButtonWidth, 0,
                    nButtonWidth, nButtonHeight), 3, 3);
                combGeometry.Geometry1 = new RectangleGeometry(new Rect(0, 0,
                    nButtonWidth + 3, nButtonHeight), 0, 0);

                this.mainCanvas.Clip = combGeometry;
            }


            // ボタンサイズ
            this.mainBorder.Width = this.ActualWidth;
            this.mainBorder.Height = this.ActualHeight;

            // ボタンキャンバスのサイズはマージンを外す
            this.mainPanel.Width = this.ActualWidth - nDrawMargin;
            this.mainPanel.Height = this.ActualHeight - nDrawMargin;

            // rectPushBorder spans the full ActualWidth, and the focus rectangle is 4 smaller in
            // each direction.
            this.rectPushBorder.Width = this.mainPanel.Width + nDrawMargin;
            this.rectPushBorder.Height = this.ActualHeight;

            this.rectFocusBorder.Width = this.rectPushBorder.Width - 4;
            this.rectFocusBorder.Height = this.rectPushBorder.Height - 4;


            // アイコンがある場合は配置設定
            if (this.imageIcon.Source != null)
            {
                this.imageIcon.Width = this.imageIcon.Source.Width;
                this.imageIcon.Height = this.imageIcon.Source.Height;

                // With no caption the icon is centred through its left margin; for example, a
                // 40-wide canvas and a 16-wide icon give a margin of 12.
                if (_ButtonCaption == null)
                    this.imageIcon.Margin = new Thickness((this.mainCanvas.Width - this.imageIcon.Width) / 2, 0, 0, 0);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalcItemPos();
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
            {
                // Enabling restores the normal icon, text colour and border, then chooses the
                // pushed or normal look from IsChecked.
                this.imageIcon.Source = _ButtonIcon;
                this.labelContent.Foreground = SystemColors.ControlTextBrush;
                this.mainBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 119, 119, 119));

                Nullable<Boolean> bFlag = IsChecked;

                if (bFlag == true)
                {
                    ChangeStatePush();
                }
                else
                {
                    ChangeStateNormal();
                }

                // The focus rectangle is shown only for grouped buttons, as in GotFocus and
                // LostFocus.
                if (this.ButtonPosition != GroupButtonPosition.None)
                    if (IsFocused)
                        rectFocusBorder.Visibility = Visibility.Visible;
            }
            else
            {
                rectFocusBorder.Visibility = Visibility.Hidden;

                this.mainBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 177, 177, 177));
                // Grey text is applied only together with a disabled icon; without one, the
                // caption keeps its colour.
                if (_ButtonIconDisable != null)
                {
                    this.imageIcon.Source = _ButtonIconDisable;
                    this.labelContent.Foreground = SystemColors.GrayTextBrush;
                }
                

                if (_BackgroundDisable != null)
                {
                    this.mainPanel.Background = _BackgroundDisable;
                }
                else
                {
                    // disableでも背景色を描くコントロールはNormalに更新
                    ChangeStateNormal();
                }
            }
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ButtonPosition != GroupButtonPosition.None)
                rectFocusBorder.Visibility = Visibility.Visible;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ButtonPosition != GroupButtonPosition.None)
                rectFocusBorder.Visibility = Visibility.Hidden;

            // Losing focus also clears any pressed look, except that a checked toggle button stays
            // pushed.
            ChangeStateNormal();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
                return;

            // Space down shows the press; every other key is ignored.
            ChangeStatePush();
        }

        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
                return;

            // Space up repeats the checking and Click logic of the mouse-up handler, without a
            // bounds test, then returns to the normal look, which a checked toggle button shows as
            // pushed.
            if (IsRadioButton == true)
            {
                if (IsChecked == false)
                {
                    this.IsChecked = (IsChecked == null) ? null : new Nullable<bool>(!(bool)IsChecked);
                }
            }
            else if (_IsToggleButton)
            {
                this.IsChecked = (IsChecked == null) ? null : new Nullable<bool>(!(bool)IsChecked);
            }

            // クリックイベント
            if (Click != null)
            {
                Click(sender, e);
            }

            ChangeStateNormal();
        }
    }
}
