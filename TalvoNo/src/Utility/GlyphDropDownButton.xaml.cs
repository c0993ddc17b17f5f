using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using System;
using System.Runtime.CompilerServices;

// GlyphDropDownButton.xaml.cs (en)

namespace TalvoNo.Utility
{
    /// <summary>
    /// GlyphDropDownButton.xaml の相互作用ロジック
    /// </summary>
    internal partial class GlyphDropDownButton : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the GlyphDropDownButton class
        /// </summary>
        public GlyphDropDownButton()
        {
            InitializeComponent();
        }

        #region Procedure

        /// <summary>
        /// Handles the Loaded event of the UserControl
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Width must be fixed before positions are computed, because RecalcItemPos derives
            // every panel and border size from ActualWidth and ActualHeight.
            this.AdjustWidth();
            this.RecalcItemPos();

            // Starts with no border or background shown, unless a checked toggle button calls for
            // the pushed look.
            this.ChangeStateNormal();
        }

        /// <summary>
        /// This function is needed because the Width propery is "Auto" at this point and does not match the DesiredSize.
        /// Calculate the size of the control which is necessary for display
        /// </summary>
        private void AdjustWidth()
        {
            // Only an Auto (NaN) width is computed; an explicit Width set in markup or code is
            // left as it is.
            if (Double.IsNaN(this.Width) == false)
                return;

            double width = 0;

            if (this.ButtonIcon != null)
                width += this.ButtonIcon.Width + this.imageIcon.Margin.Left;

            if (!string.IsNullOrEmpty(this.ButtonCaption))
            {
                FormattedText text = new FormattedText(
                    this.ButtonCaption,
                    CultureInfo.GetCultureInfo(CultureInfo.CurrentCulture.Name),
                    FlowDirection.LeftToRight,
                    new Typeface(FontFamily.Source),
                    this.FontSize,
                    new SolidColorBrush(Colors.Black));

                // Adds 5 for the space the label keeps around its text, beyond the measured text
                // width.
                width += text.Width + 5; //文字列の左右に空白をそれぞれ見えないところで持っているようだ(枠との隙間)
            }

            //コントロールの左右に入る隙間はGlyphDropDownButton.xamlで設定してあるmainBorderの各プロパティの和
            width += this.rectPushBorderRight.Width + this.mainBorder.BorderThickness.Left + this.mainBorder.BorderThickness.Right + this.mainBorder.CornerRadius.TopLeft + this.mainBorder.CornerRadius.TopRight + 6;

            // Setting Width raises SizeChanged, which repositions the inner parts through
            // RecalcItemPos.
            this.Width = width;
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the UserControl.
        /// コントロールの左クリックが押された時の処理を記述する
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsEnabled == false)
                return;

            Point pt = e.MouseDevice.GetPosition(this);

            double leftWidth = this.panelLeft.Width;

            // Clicks that land on the divider, between the left panel and the drop part, do
            // nothing.
            double borderRightPos = this.panelLeft.Width + this.imageDivider.Width;

            if (pt.X <= leftWidth)
            {
                //左側で左クリックされた
                this.Focus();
                // Capture keeps the mouse-up and move events coming to this control after the
                // pointer leaves it, so the button can go back to normal and release capture.
                this.CaptureMouse();
                this.ChangeStatePush();
            }
            else if (pt.X >= borderRightPos) //右側で左クリックされた
            {
                //左クリックしたのでメニューを出す
                this.panelRight.Background = this.BackgroundPush;
                // With no ContextMenu the drop part only changes its background and nothing opens.
                if (this.ContextMenu != null)
                {
                    //左クリックしているのでメニューを出す
                    this.IsShowMenu = true;

                    this.ContextMenu.PlacementTarget = this;
                    this.ContextMenu.Placement = PlacementMode.Bottom;
                    // Clicking again on the drop part while the menu is open closes it.
                    this.ContextMenu.IsOpen = !this.ContextMenu.IsOpen;
                }
            }
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonUp event of the UserControl.
        /// コントロールの左クリックが離された時の処理を記述する
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //フォーカスが無いコントロールでは処理しない
            if (false == this.IsFocused)
                return;

            if (this.IsEnabled == false)
                return;

            //-----------------------------------
            // Point [0,0] - [width - 1, height - 1]
            //
            // * 0---1
            //   |   |
            //   2---3
            //-----------------------------------
            Point pt = e.MouseDevice.GetPosition(this);

            double leftWidth = this.panelLeft.Width;
            // Click fires only when the button is released over the left part, so pressing and
            // then dragging off the control cancels the action.
            if (pt.X >= 0 && pt.X <= leftWidth && pt.Y >= 0)
            {
                if (pt.Y <= this.ActualHeight)
                {
                    //左側で左クリックされた
                    if(this.IsToggleButton)
                        this.IsChecked = !this.IsChecked; //Toggle

                    // The control itself is passed as sender, since these are handlers on the
                    // control.
                    if (this.Click != null)
                        this.Click(sender, e);
                }
            }

            pt = e.MouseDevice.GetPosition(this);
            if (pt.X >= 0 && pt.X <= this.ActualWidth && pt.Y >= 0 && pt.Y <= this.ActualHeight)
            {
                this.ChangeStateHover();
            }

            // Capture is released on every mouse-up, even one outside the control.
            this.ReleaseMouseCapture();

            //メニューがShowしないボタンの場合にはIsShowMenuフラグが上がりっぱなしになるので以下の行が必要
            this.IsShowMenu = false;
        }

        /// <summary>
        /// Handles the PreviewMouseMove event of the UserControl.
        /// マウスが動いた時の処理を記述する
        /// </summary>
        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsEnabled == false)
                return;

            // Without capture, hover and leave are handled by MouseEnter and MouseLeave; this
            // handler only tracks a press that is in progress.
            if (this.IsMouseCaptured == false)
                return;

            Point pt = e.MouseDevice.GetPosition(this);
            if (pt.X >= 0 && pt.X <= this.ActualWidth && pt.Y >= 0 && pt.Y <= this.ActualHeight)
            {
                // While the button is held, the pushed look follows the pointer in and out of the
                // bounds.
                if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    //マウスオーバー状態にする
                    ChangeStateHover();
                }
                else
                {
                    ChangeStatePush();
                }
            }
            else
            {
                ChangeStateNormal();
            }
        }

        /// <summary>
        /// Handles the MouseEnter event of the UserControl.
        /// マウスがコントロールに入った時の処理を記述する
        /// </summary>
        /// <param name="sender">イベント処理を行うオブジェクト</param>
        /// <param name="e">イベントの引数</param>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.IsEnabled == false)
                return;

            this.ChangeStateHover();
        }

        /// <summary>
        /// Handles the MouseLeave event of the UserControl.
        /// マウスがコントロールから離れた時の処理を記述する
        /// </summary>
        /// <param name="sender">イベント処理を行うオブジェクト</param>
        /// <param name="e">イベントの引数</param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsEnabled == false)
                return;

            this.ChangeStateNormal();
        }

        /// <summary>
        /// DropButtonのとき、マウスオーバー以外のボタン状態が、左クリックで判別できる場合はstatePushに依存してしまうので専用のステートを作る
        /// </summary>
        private void ChangeStateDropButton()
        {
            // A checked toggle shows both halves pushed; otherwise the left half shows hover and
            // the drop half shows pushed while the menu is open.
            if (IsToggleButton && this.IsChecked == true)
            {
                panelLeft.Background = this.BackgroundPush;
                panelRight.Background = this.BackgroundPush;

                // Opacity values above 1 have the same effect as 1.
                mainBorder.BorderBrush.Opacity = 100;
                rectPushBorderLeft.Stroke.Opacity = 100;
                rectPushBorderRight.Stroke.Opacity = 100;
            }
            else
            {
                panelLeft.Background = this.BackgroundHover;
                panelRight.Background = this.BackgroundPush;

                mainBorder.BorderBrush.Opacity = 100;
                rectPushBorderLeft.Stroke.Opacity = 0;
                rectPushBorderRight.Stroke.Opacity = 100;
                imageDivider.Visibility = Visibility.Visible;
                imageDivider.Source = DividerHover;
            }
        }

        /// <summary>
        /// ボタンの枠表示・背景色などの標準状態に変更する。
        /// この状態はデザイン的には下の状態の一つである。
        /// あくまでコントロールの状態であり、押されたときの状態もこの中に含まれてしまうことに
        /// 注意すること。
        /// </summary>
        private void ChangeStateNormal()
        {
            // While the menu is open, the drop part keeps its pressed look rather than being reset
            // by the pointer leaving.
            if (this.IsShowMenu)
            {
                //メニューが出ているので、クリック時のままの状態にしておく
                this.ChangeStateDropButton();
                return;
            }

            // A checked toggle button never returns to the plain look; it shows the checked look
            // without the pushed borders.
            if ((IsToggleButton == true) && (this.IsChecked == true))
            {
                this.ChangeStatePush(true);
            }
            else
            {
                // Brushes parsed from XAML may be frozen, so setting their Opacity can throw.
                mainBorder.BorderBrush.Opacity = 0.0;
                rectPushBorderLeft.Stroke.Opacity = 0;
                rectPushBorderRight.Stroke.Opacity = 0;
                panelLeft.Background = null;
                panelRight.Background = null;
                imageDivider.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// ボタンの上にマウスが来たときの表示状態に変更する
        /// </summary>
        private void ChangeStateHover()
        {
            if (this.IsShowMenu)
            {
                //クリックしたので、クリック時のままの状態にしておく
                this.ChangeStateDropButton();
                return;
            }

            if ((this.IsToggleButton == true) && (this.IsChecked == true))
            {
                this.ChangeStatePush(true);
            }
            else
            {
                mainBorder.BorderBrush.Opacity = 100.0;
                rectPushBorderLeft.Stroke.Opacity = 0;
                rectPushBorderRight.Stroke.Opacity = 0;
                panelLeft.Background = this.BackgroundHover;
                panelRight.Background = this.BackgroundHover;
                imageDivider.Visibility = Visibility.Visible;
                imageDivider.Source = DividerHover;
            }
        }

        /// <summary>
        /// ボタンがマウスによって押された状態に変更する
        /// </summary>
        /// <param name="bCheckOnly">Check状態を表示したいだけの場合のtrue</param>
        private void ChangeStatePush(bool bCheckOnly = false)
        {
            // This check comes first, so IsChecked changes made while the menu is open do not show
            // until the menu closes.
            if (this.IsShowMenu)
            {
                //クリックしたので、クリック時のままの状態にしておく
                this.ChangeStateDropButton();
                return;
            }

            mainBorder.BorderBrush.Opacity = 100.0;
            if (bCheckOnly)
            {
                //チェック状態を表示したいだけの場合
                rectPushBorderLeft.Stroke.Opacity = 0;
                rectPushBorderRight.Stroke.Opacity = 0;
            }
            else
            {
                //ボタンが実際にプッシュされたとき
                rectPushBorderLeft.Stroke.Opacity = 100;
                rectPushBorderRight.Stroke.Opacity = 100;
            }

            panelLeft.Background = this.BackgroundPush;
            panelRight.Background = this.BackgroundPush;
            imageDivider.Visibility = Visibility.Visible;
            imageDivider.Source = DividerPush;
        }

        /// <summary>
        /// コントロールのサイズ変更時にFrame rectangle, skin rectangle, dividerの位置を再計算する
        /// コントロールの表示時にも呼ばれるので、アイコンのサイズ等の再計算もしておく
        /// </summary>
        private void RecalcItemPos()
        {
            // The 2 taken off each size is the 1-pixel border on each side; the canvas sits inside
            // mainBorder.
            this.mainCanvas.Width = this.ActualWidth - 2;
            this.mainCanvas.Height = this.ActualHeight - 2;

            RectangleGeometry rectGeometry;
            rectGeometry = new RectangleGeometry(new Rect(0, 0, this.ActualWidth - 2, this.ActualHeight - 2), 3, 3);
            this.mainCanvas.Clip = rectGeometry;

            this.mainBorder.Width = this.ActualWidth;
            this.mainBorder.Height = this.ActualHeight;

            // The left part takes the rest of the width. For example, with a width of 100 it is
            // 100 - 17 - 1 = 82, and the drop part begins at 83.
            this.panelLeft.Width = this.ActualWidth - DropButtonWidth - 1;
            this.panelLeft.Height = this.ActualHeight - 2;
            this.rectPushBorderLeft.Width = this.panelLeft.Width;
            this.rectPushBorderLeft.Height = this.ActualHeight;

            this.imageDivider.Margin = new Thickness(panelLeft.Width, 0, 0, 0);
            this.imageDivider.Height = this.ActualHeight - 2;

            this.panelRight.Width = DropButtonWidth;
            this.panelRight.Height = this.ActualHeight - 2;
            this.panelRight.Margin = new Thickness(panelLeft.Width + 1, 0, 0, 0);
            this.rectPushBorderRight.Width = this.panelRight.Width;
            this.rectPushBorderRight.Height = this.ActualHeight;
            this.rectPushBorderRight.Margin = this.panelRight.Margin;

            // This runs on every size change, so the same handler is added again each time;
            // ContextMenu_Closed then runs once for each time it was added.
            if (this.ContextMenu != null)
                this.ContextMenu.Closed += new RoutedEventHandler(this.ContextMenu_Closed);

            if (this.imageIcon.Source != null)
            {
                // Sizes the image to the pixel size of its source, because the image uses Stretch
                // None and needs explicit sizes for layout.
                this.imageIcon.Width = this.imageIcon.Source.Width;
                this.imageIcon.Height = this.imageIcon.Source.Height;
            }
        }

        /// <summary>
        /// 右側のドロップボタンをクリックした時のPopupメニュー（ローカル）が
        /// 解除されたときの処理を記述する
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before the state is redrawn; otherwise ChangeStateNormal would
            // keep the pressed drop look.
            this.IsShowMenu = false;
            this.ChangeStateNormal();
        }

        #region method for event handlers

        /// <summary>
        /// Handles the SizeChanged event of the UserControl
        /// for mainProgram Event
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalcItemPos();
        }

        /// <summary>
        /// Handles the IsEnabledChanged event of the UserControl
        /// </summary>
        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled)
            {
                // With no disabled icon given, the normal icon stays visible while the control is
                // disabled.
                if(ButtonIcon != null)
                    this.imageIcon.Source = ButtonIcon;
                this.labelContent.Foreground = SystemColors.ControlTextBrush;
                this.polygonDrowArrow.Fill = SystemColors.ControlTextBrush;
            }
            else
            {
                if (ButtonIconDisable != null)
                    this.imageIcon.Source = ButtonIconDisable;
                this.labelContent.Foreground = SystemColors.GrayTextBrush;
                this.polygonDrowArrow.Fill = SystemColors.GrayTextBrush;
            }
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the UserControl
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
                return;

            // Space gives the same pushed look as a mouse press, with Click raised when the key is
            // released.
            ChangeStatePush();
        }

        /// <summary>
        /// Handles the PreviewKeyUp event of the UserControl
        /// </summary>
        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
                return;
            // Unlike the mouse path, this does not check IsEnabled or focus; it relies on disabled
            // controls not getting key input.
            if (this.IsToggleButton)
                this.IsChecked = !this.IsChecked; //Toggle

            if (this.Click != null)
                this.Click(sender, e);
            ChangeStateNormal();
        }

        /// <summary>
        /// Handles the LostFocus event of the UserControl
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // A checked control keeps the checked look without the pushed borders after focus
            // moves away.
            if (this.IsChecked)
                this.ChangeStatePush(true);
            else
                this.ChangeStateNormal();
        }

        #endregion
        #endregion

        #region Public Method

        /// <summary>
        /// Get/Set property IsChecked
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        #endregion Public Method

        #region Public Event

        /// <summary>
        /// Occurs whenButton is clicked.
        /// OnClickイベント(phase2用）
        /// </summary>
        public event EventHandler<EventArgs> Click;

        #endregion

        #region Field region

        /// <summary>
        /// Width of the drop button on the right side
        /// </summary>
        private const int DropButtonWidth = 17;

        /// <summary>
        /// True while the drop-down menu is shown
        /// </summary>
        private bool IsShowMenu;

        private Brush _BackgroundHover;
        private Brush _BackgroundPush;
        private string _ButtonCaption;
        private ImageSource _ButtonIcon;
        private ImageSource _ButtonIconDisable;
        private ImageSource _DividerHover;
        private ImageSource _DividerPush;
        private bool _IsToggleButton;

        /// <summary>
        /// Using a DependencyProperty as the backing store for IsChecked.  
        /// This enables animation, styling, binding, etc...
        /// </summary>
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(GlyphDropDownButton), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));
        #endregion

        #region Private Method
        /// <summary>
        /// IsCheckedプロパティが変更された時、Controlの表示状態を変更する
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GlyphDropDownButton ctrl = (GlyphDropDownButton)obj;
            // Shows the checked look when checked; when unchecked it draws the normal look.
            if (ctrl.IsChecked)
                ctrl.ChangeStatePush(true);
            else
                ctrl.ChangeStateNormal();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the BackgroundHover
        /// When mouse hovers, this background is used. Typically, this properties set to "Transparent". Default is IsToggle = False
        /// </summary>
        public Brush BackgroundHover
        {
            get { return this._BackgroundHover; }
            set { this._BackgroundHover = value; }
        }

        /// <summary>
        /// Gets or sets the BackgroundPush
        /// When mouse click, this background is used. Default is IsToggle = True
        /// </summary>
        public Brush BackgroundPush
        {
            get { return this._BackgroundPush; }
            set { this._BackgroundPush = value; }
        }

        /// <summary>
        /// ツールチップのみでボタンにアイコンしか表示されていない場合に使用しているようだ。
        /// あとはButtonのAutomationPropertiesNameに指定した名前を文字列定数表示していると。
        /// Gets or sets the ButtonCaption
        /// </summary>
        public string ButtonCaption
        {
            get { return this._ButtonCaption; }
            set 
            { 
                this._ButtonCaption = value;
                this.labelContent.Content = value;
                // Width is recomputed only while it is still Auto; after the first computation it
                // has a value, so later captions do not resize the control.
                AdjustWidth();
            }
        }

        /// <summary>
        /// Gets or sets the ButtonIcon
        /// </summary>
        public ImageSource ButtonIcon
        {
            get { return this._ButtonIcon; }
            set {
                this._ButtonIcon = value;
                this.imageIcon.Source = value;
                // Width is read from the source when one is given.
                if (this.imageIcon.Source != null)
                {
                    imageIcon.Width = this.imageIcon.Source.Width;
                    imageIcon.Height = this.imageIcon.Source.Height;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ButtonIconDisable
        /// </summary>
        public ImageSource ButtonIconDisable
        {
            get { return this._ButtonIconDisable; }
            set { this._ButtonIconDisable = value; }
        }

        /// <summary>
        /// Gets or sets the DividerHover
        /// </summary>
        public ImageSource DividerHover
        {
            get { return this._DividerHover; }
            set { this._DividerHover = value; }
        }

        /// <summary>
        /// Gets or sets the DividerPush
        /// </summary>
        public ImageSource DividerPush
        {
            get { return this._DividerPush; }
            set { this._DividerPush = value; }
        }

        /// <summary>
        /// Gets or sets the IsTogle
        /// </summary>
        public bool IsToggleButton
        {
            get { return this._IsToggleButton; }
            set { this._IsToggleButton = value; }
        }

        #endregion
    }
}
