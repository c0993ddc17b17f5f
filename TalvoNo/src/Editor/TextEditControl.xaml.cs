/*
 * A floating or docked text-editing panel built on a TextEditData DataContext: toolbar toggles,
 * font combos and a color dialog write formatting choices, and nearly every change is announced
 * through TextPropertyChanged for a listener to apply. Docking state lives in _IsDocking, which
 * decides the context menu built by CreateMenu, the frame colors shown by IsActive and whether
 * title-bar drags are allowed. Dragging records a start point on mouse down, captures the mouse
 * and raises MoveTextEditor with an offset on each move; the listener performs the actual move.
 * Docking, undocking and closing are likewise only requested through events, so the host owns
 * window placement.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.ComponentModel;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
	/// <summary>
	/// Interaction logic for TextEditControl.xaml
	/// </summary>
	internal partial class TextEditControl : UserControl
	{
		/// <summary>
		/// Construct the control
		/// </summary>
		public TextEditControl()
		{
			this.InitializeComponent();
		}


		#region "Private variable"
		/// <summary>
		/// Height of the title band; double-clicks below this Y position, measured from the
		/// control's top, are ignored.
		/// </summary>
		private const double dTitleHeight = 27;
		private const double dFrameWidth = 6;

		private ContextMenu menuDocking = new ContextMenu();
		private ContextMenu menuFloating = new ContextMenu();
		/// <summary>
		/// Six stroke colors applied by index to rectFrame1 through rectFrame6 in the active or
		/// docked state; colorFrameDisable uses the same index mapping.
		/// </summary>
		private Color[] colorFrameNormal = new Color[]{Color.FromRgb(0x6F, 0x6F, 0x70), 
													   Color.FromRgb(0xE8, 0xEB, 0xEF), 
													   Color.FromRgb(0xA1, 0xA7, 0xB2), 
													   Color.FromRgb(0xB0, 0xB5, 0xC1),
													   Color.FromRgb(0xE8, 0xEB, 0xEF),
													   Color.FromRgb(0x6F, 0x6F, 0x70) };

		private Color[] colorFrameDisable = new Color[]{
			Color.FromRgb(0xa9,0xa9,0xa9), 
			Color.FromRgb(0xc7,0xc7,0xc7), 
			Color.FromRgb(0xc7,0xc7,0xc7), 
			Color.FromRgb(0xc7,0xc7,0xc7), 
			Color.FromRgb(0xc7,0xc7,0xc7), 
			Color.FromRgb(0xa9,0xa9,0xa9)};

		/// <summary>
		/// Drag state shared by the preview mouse handlers: set on a title press, cleared on
		/// release, on lost capture and whenever the editor is docked.
		/// </summary>
		private bool _IsMoving = false;
		/// <summary>
		/// Press position relative to this control, used as the origin for every drag offset.
		/// </summary>
		private Point ptMoveStart;

		private Brush _TitleNormal;

		public Brush TitleNormal
		{
			get 
			{
				return _TitleNormal;
			}
			set
			{
				_TitleNormal = value;
				rectTitle.Fill = value;
			}
		}
		private Brush _TitleDisable;

		public Brush TitleDisable
		{
			get 
			{
				return _TitleDisable;
			}
			set
			{
				_TitleDisable = value;
				rectTitle.Fill = value;
			}
		}
		private bool _IsDocking = false;

		/// <summary>
		/// Setting this rebuilds the context menu but does not repaint the frame; IsActive reads
		/// _IsDocking the next time it is set.
		/// </summary>
		public bool IsDocking
		{
			get { return _IsDocking; }
			set 
			{ 
				_IsDocking = value;
				CreateMenu();
			}
		}

		private bool _IsActive = true;

		/// <summary>
		/// The disabled colors are used only when the editor is both inactive and floating; a
		/// docked editor always keeps the normal title and frame colors.
		/// </summary>
		public bool IsActive
		{
			get { return _IsActive; }
			set 
			{
				_IsActive = value;
				if (_IsActive == false && _IsDocking == false)
				{
					rectTitle.Fill = _TitleDisable;
					rectFrame1.Stroke = new SolidColorBrush(colorFrameDisable[0]);
					rectFrame2.Stroke = new SolidColorBrush(colorFrameDisable[1]);
					rectFrame3.Stroke = new SolidColorBrush(colorFrameDisable[2]);
					rectFrame4.Stroke = new SolidColorBrush(colorFrameDisable[3]);
					rectFrame5.Stroke = new SolidColorBrush(colorFrameDisable[4]);
					rectFrame6.Stroke = new SolidColorBrush(colorFrameDisable[5]);
				}
				else
				{
					rectTitle.Fill = _TitleNormal;
					rectFrame1.Stroke = new SolidColorBrush(colorFrameNormal[0]);
					rectFrame2.Stroke = new SolidColorBrush(colorFrameNormal[1]);
					rectFrame3.Stroke = new SolidColorBrush(colorFrameNormal[2]);
					rectFrame4.Stroke = new SolidColorBrush(colorFrameNormal[3]);
					rectFrame5.Stroke = new SolidColorBrush(colorFrameNormal[4]);
					rectFrame6.Stroke = new SolidColorBrush(colorFrameNormal[5]);
				}
			}

		}





		/// <summary>
		/// A new ContextMenu is created on each call, so handlers attached to the previous menu's
		/// items are not stacked. It holds either Dock or Undock, matching the current state,
		/// followed by Close.
		/// </summary>
		private void CreateMenu()
		{
			MenuItem menuClose = new MenuItem();
			menuClose.Header = TalvoNo.Properties.Resources.menuClose;
			if (_IsDocking)
			{
				buttonMenu.ContextMenu = new ContextMenu();
				MenuItem menuUndock = new MenuItem();
				menuUndock.Header = TalvoNo.Properties.Resources.menuUndock;
				buttonMenu.ContextMenu.Items.Add(menuUndock);
				menuUndock.Click += new System.Windows.RoutedEventHandler(menuUndock_Click);
			}
			else
			{
				buttonMenu.ContextMenu = new ContextMenu();
				MenuItem menuDock = new MenuItem();
				menuDock.Header = TalvoNo.Properties.Resources.menuDock;
				buttonMenu.ContextMenu.Items.Add(menuDock);
				menuDock.Click += new System.Windows.RoutedEventHandler(menuDock_Click);
			}
			buttonMenu.ContextMenu.Items.Add(menuClose);
			menuClose.Click += new System.Windows.RoutedEventHandler(menuClose_Click);
		}
		/// <summary>
		/// Disabling clears the font selection and the text, and clearing the text raises
		/// TextPropertyChanged through textBox_TextChanged. Enabling fills the size and font lists,
		/// and those methods skip the fill when the list already has items.
		/// </summary>
		public void SetControlEnable(bool enable)
		{
			textBox.IsEnabled = enable;
			comboFont.IsEnabled = enable;
			comboFontSize.IsEnabled = enable;

			buttonBold.IsEnabled = enable;
			buttonItalic.IsEnabled = enable;
			buttonUnder.IsEnabled = enable;
			buttonLeft.IsEnabled = enable;
			buttonRight.IsEnabled = enable;
			buttonCenter.IsEnabled = enable;
			buttonColor.IsEnabled = enable;

			if (enable == false)
				comboFont.SelectedIndex = -1;


			if (enable == false)
			{
				textBox.Text = string.Empty;
			}
			else
			{
				InitFontSize();
				InitFontFamily();
			}
		}




		#endregion "Private variable"
		#region "EventHandler"
		private void menuClose_Click(object sender, RoutedEventArgs e)
		{
            if (CloseTextEditor != null)
                CloseTextEditor(this, EventArgs.Empty);
		}

		/// <summary>
		/// _IsDocking and the menu are updated before the event is raised, so handlers already see
		/// the new state. The events start with an empty delegate, so this check does not block
		/// raising them.
		/// </summary>
		private void menuDock_Click(object sender, RoutedEventArgs e)
		{
			if (TextEditorDocking != null)
			{
				_IsDocking = true;
				CreateMenu();
				TextEditorDocking(sender, EventArgs.Empty);
			}
		}

		private void menuUndock_Click(object sender, RoutedEventArgs e)
		{
			if (TextEditorUnDocking != null)
			{
				_IsDocking = false;
				CreateMenu();
				TextEditorUnDocking(sender, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Toggles docking only for a double-click inside the title band and not over the menu or
		/// close buttons, mirroring the Dock and Undock menu items.
		/// </summary>
		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(this);

			if (pt.Y > dTitleHeight)
				return;

			if (buttonMenu.IsMouseOver == true)
				return;

			if (buttonClose.IsMouseOver == true)
				return;

			if (_IsDocking)
			{
				if (TextEditorUnDocking != null)
				{
					_IsDocking = false;
					CreateMenu();
					TextEditorUnDocking(sender, EventArgs.Empty);
				}
			}
			else
			{
				if (TextEditorDocking != null)
				{
					_IsDocking = true;
					CreateMenu();
					TextEditorDocking(sender, EventArgs.Empty);
				}
			}
		}

        #region TextEditor를 Move시키거나 Hide 시킨다.

        /// <summary>
        /// A drag starts only when floating and only from the title rectangle, image or label.
        /// Capturing the mouse keeps move and up events arriving after the pointer leaves the
        /// control.
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_IsDocking == true)
            {
                _IsMoving = false;
                return;
            }

            if (rectTitle.IsMouseOver || imageTitle.IsMouseOver || labelTitle.IsMouseOver)
            {
                ptMoveStart = e.GetPosition(this);
                _IsMoving = true;
                CaptureMouse();
            }
        }

        /// <summary>
        /// Capture is released on every left-button release, docked or not, so a capture left over
        /// from before docking is cleared too.
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_IsDocking == true)
            {
                _IsMoving = false;
                ReleaseMouseCapture();
                return;
            }

            ReleaseMouseCapture();
            _IsMoving = false;
        }

        /// <summary>
        /// The offset is the current pointer position minus the press position, both relative to
        /// this control; for example, a press at (40,10) and a move to (55,12) give (15,2). If the
        /// listener shifts the control by that amount, the pointer is back at the press position
        /// relative to the control, so each event carries only the newest increment.
        /// </summary>
        private void UserControl_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_IsDocking == true)
            {
                _IsMoving = false;
                return;
            }

            if (_IsMoving == true)
            {
                Point pos = e.MouseDevice.GetPosition(this);

                if (MoveTextEditor != null)
                {
                    Point moveRange = new Point(pos.X - ptMoveStart.X, pos.Y - ptMoveStart.Y);
                    MoveTextEditorEventArgs args = new MoveTextEditorEventArgs(moveRange);
                    MoveTextEditor(sender, args);
                }
            }
        }

        /// <summary>
        /// Covers capture loss that happens without a button-up, such as focus moving elsewhere, so
        /// a later move does not continue a finished drag.
        /// </summary>
        private void UserControl_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _IsMoving = false;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            if (CloseTextEditor != null)
                CloseTextEditor(this, EventArgs.Empty);
        }
        #endregion


        #region TextEdit의 Font, Size, Alignment, Bold, Italic, Underline....


        /// <summary>
        /// Combo items are added in the same order as Fonts.SystemFontFamilies, so the selected
        /// index is matched by counting through that collection. For example, index 3 stores the
        /// fourth family's Source in FamilyName. A cleared selection (-1) returns before anything
        /// is stored or raised.
        /// </summary>
        private void comboFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboFont.Items.Count == 0)
                return;

            if (comboFont.SelectedIndex == -1)
                return;
            int i = 0;
            TextEditData pData;
            foreach (var item in Fonts.SystemFontFamilies)
            {
                if (i == comboFont.SelectedIndex)
                {
                    pData = (TextEditData)this.DataContext;
                    pData.FamilyName = item.Source;
                    break;
                }
                i++;
            }

            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// When the size list is filled, any selection change is forwarded as TextPropertyChanged.
        /// With at most one item and no selection, it selects the "12" entry if IndexOf finds it,
        /// otherwise index 0; setting SelectedIndex re-enters this handler.
        /// </summary>
        private void comboFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboFontSize.Items.Count > 1)
            {
                if (TextPropertyChanged != null)
                    TextPropertyChanged(this, EventArgs.Empty);
                return;
            }
            if (comboFontSize.SelectedIndex == -1)
            {
                int iSel = comboFontSize.Items.IndexOf("12");
                if (iSel == -1)
                {
                    comboFontSize.SelectedIndex = 0;
                    return;
                }
                comboFontSize.SelectedIndex = iSel;
            }
        }

        /// <summary>
        /// The Count guard makes repeated calls from SetControlEnable harmless; items are stored as
        /// double values, not strings.
        /// </summary>
        private void InitFontSize()
        {
            if (comboFontSize.Items.Count > 1)
                return;

            double[] dFontSize = new Double[] { 6, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            double dItem;
            foreach (var item in dFontSize)
            {
                dItem = item;
                comboFontSize.Items.Add(dItem);
            }
        }

        /// <summary>
        /// Each entry shows the family name for the current culture when the family provides one,
        /// else its Source. Insertion at the end keeps the combo order equal to the
        /// SystemFontFamilies order, which the index lookups in comboFont_SelectionChanged and
        /// textEditControl_DataContextChanged depend on.
        /// </summary>
        private void InitFontFamily()
        {
            if (comboFont.Items.Count > 1)
                return;

            string str = this.FontFamily.Source;
            string str2;
            foreach (var item in Fonts.SystemFontFamilies)
            {
                str2 = null;
                if (item.FamilyNames.ContainsKey(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name)))
                    str2 = item.FamilyNames[XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name)];
                if (str2 == null)
                    str2 = item.Source;

                comboFont.Items.Insert(comboFont.Items.Count, str2);
            }
        }
        /// <summary>
        /// The three alignment buttons act as a radio group: each click unchecks the other two, and
        /// the clicked button keeps its own toggle state.
        /// </summary>
        private void buttonLeft_Click(object sender, EventArgs e)
        {
            buttonCenter.IsChecked = false;
            buttonRight.IsChecked = false;

            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }
        private void buttonCenter_Click(object sender, EventArgs e)
        {
            buttonLeft.IsChecked = false;
            buttonRight.IsChecked = false;

            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }

        private void buttonRight_Click(object sender, EventArgs e)
        {
            buttonLeft.IsChecked = false;
            buttonCenter.IsChecked = false;

            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }

        private void buttonBold_Click(object sender, EventArgs e)
        {

            SetBold(buttonBold.IsChecked);
        }

        private void buttonItalic_Click(object sender, EventArgs e)
        {
            SetItalic(buttonItalic.IsChecked);
        }

        private void buttonUnder_Click(object sender, EventArgs e)
        {
            SetUnder(buttonUnder.IsChecked);
        }

        /// <summary>
        /// The WinForms dialog works in System.Drawing colors, so the value is converted through
        /// its R, G and B channels and alpha is dropped. The color read back is stored as fully
        /// opaque.
        /// </summary>
        private void buttonColor_Click(object sender, EventArgs e)
        {
            // Color system color dialog
            TextEditData pData = (TextEditData)this.DataContext;
            System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog();
            SolidColorBrush brush = new SolidColorBrush(pData.Color);
            dlg.Color = System.Drawing.Color.FromArgb(brush.Color.R, brush.Color.G, brush.Color.B);
            dlg.ShowDialog();
            pData.Color = Color.FromRgb(dlg.Color.R, dlg.Color.G, dlg.Color.B);

            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }
        #endregion

        #region private function
        /// <summary>
        /// Fills the font list on first opening when SetControlEnable(true) has not already done
        /// so.
        /// </summary>
        private void comboFont_DropDownOpened(object sender, EventArgs e)
        {
            InitFontFamily();
        }



        /// <summary>
        /// Click handlers pass the button's state with bCheck false because the toggle has already
        /// flipped. Passing bCheck true also sets the button, for callers that change the state
        /// from code.
        /// </summary>
        private void SetBold(bool? bBold, bool bCheck = false)
        {
            if (bCheck)
                buttonBold.IsChecked = bBold;


            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }

        private void SetItalic(bool? bItallic, bool bCheck = false)
        {
            if (bCheck)
                buttonItalic.IsChecked = bItallic;
            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);

        }

        private void SetUnder(bool? bUnder, bool bCheck = false)
        {
            if (bCheck)
                buttonUnder.IsChecked = bUnder;
            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);

        }
        #endregion private function


        /// <summary>
        /// Every keystroke, and the clear done by SetControlEnable(false), is reported as a
        /// property change.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Carries the drag offset computed in UserControl_PreviewMouseMove, in device-independent
        /// units relative to this control.
        /// </summary>
        internal sealed class MoveTextEditorEventArgs : EventArgs
        {
            public MoveTextEditorEventArgs(Point moveRange)
            {
                this._moveRange = moveRange;
            }
            public Point moveRange
            {
                get { return this._moveRange; }
            }
            private Point _moveRange;
        }
        public event EventHandler<MoveTextEditorEventArgs> MoveTextEditor = delegate { };

        public event EventHandler TextEditorDocking = delegate { };

        public event EventHandler TextEditorUnDocking = delegate { };
 
        public event EventHandler CloseTextEditor = delegate { };

        public event EventHandler TextPropertyChanged = delegate { };

        public void SetFocusTextBox()
        {
            buttonBold.Focus();
            textBox.Focus();
        }

		/// <summary>
		/// Copies the toggle and alignment states from the new data object and selects the font
		/// whose Source equals FamilyName. Setting SelectedIndex runs comboFont_SelectionChanged,
		/// which writes FamilyName back and raises TextPropertyChanged. A null DataContext, or a
		/// family name not found, leaves the current control states as they are.
		/// </summary>
		private void textEditControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			TextEditData pData = (TextEditData)this.DataContext;

			if (pData != null)
			{
				buttonBold.IsChecked = pData.Bold;
				buttonItalic.IsChecked = pData.Italic;
				buttonUnder.IsChecked = pData.UnderLine;
			
				buttonLeft.IsChecked = pData.LeftAlign;
				buttonCenter.IsChecked = pData.CenterAlign;
				buttonRight.IsChecked = pData.RightAlign;

				int i = 0;
				foreach (var item in Fonts.SystemFontFamilies)
				{
					if (pData.FamilyName == item.Source)
					{
						comboFont.SelectedIndex = i;
						break;
					}
					i++;
				}
			}
		}
		#endregion "EventHandler"

		
    }
}
