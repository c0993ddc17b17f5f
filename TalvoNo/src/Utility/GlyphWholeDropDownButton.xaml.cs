/*
 * A drop-down button drawn from a canvas, border, panel and push rectangle, together with an
 * otherwise empty observable collection type for PageData. Mouse and key events move the button
 * between normal, hover and pushed looks by swapping the panel background and the opacity of the
 * border and push-rectangle brushes. A left press or Space toggles the attached ContextMenu below
 * the button and sets IsShowMenu, which the menu's Closed event clears before restoring the normal
 * look. Sizes are recomputed on load and resize, and IsDisabled or IsEnabled swap the icon and the
 * caption colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace TalvoNo.Utility
{
	internal class PageDataCollection : ObservableCollection<PageData>
	{
		public PageDataCollection()
			: base()
		{

		}
	}

	/// <summary>
	/// GlyphWholeDropDownButton.xaml の相互作用ロジック
	/// </summary>
	internal partial class GlyphWholeDropDownButton : UserControl
	{
		/// <summary>
		/// Set when this button opens its menu and cleared in ContextMenu_Closed.
		/// </summary>
		private bool IsShowMenu = false;

		/// <summary>
		/// The background brushes are plain fields, so setting one does not repaint; the normal,
		/// hover and push brushes take effect at the next state change.
		/// </summary>
		private System.Windows.Media.Brush _BackgroundNormal;
		public System.Windows.Media.Brush BackgroundNormal
		{
			get { return _BackgroundNormal; }
			set { _BackgroundNormal = value; }
		}

		private System.Windows.Media.Brush _BackgroundHover;
		public System.Windows.Media.Brush BackgroundHover
		{
			get { return _BackgroundHover; }
			set { _BackgroundHover = value; }
		}

		private System.Windows.Media.Brush _BackgroundPush;
		public System.Windows.Media.Brush BackgroundPush
		{
			get { return _BackgroundPush; }
			set { _BackgroundPush = value; }
		}

		private System.Windows.Media.Brush _BackgroundDisable;
		public System.Windows.Media.Brush BackgroundDisable
		{
			get { return _BackgroundDisable; }
			set { _BackgroundDisable = value; }
		}

		private string _ButtonCaption;
		public string ButtonCaption
		{
			get { return _ButtonCaption; }
			set
			{
				_ButtonCaption = value;
				// labelContent is created by InitializeComponent, so this setter needs a
				// constructed control.
				labelContent.Content = value;
			}
		}

		private System.Windows.Media.ImageSource _ButtonIcon;
		public System.Windows.Media.ImageSource ButtonIcon
		{
			get { return _ButtonIcon; }
			set
			{
				_ButtonIcon = value;	
				imageIcon.Source = value;
				// Image sizes itself to the source when one is given.
				if (imageIcon.Source != null)
				{
					this.imageIcon.Width = imageIcon.Source.Width;
					this.imageIcon.Height = imageIcon.Source.Height;
				}
			}
		}

		private System.Windows.Media.ImageSource _ButtonIconDisable;
		/// <summary>
		/// Setting this does not change the shown icon; it is applied by IsDisabled or when
		/// IsEnabled turns false.
		/// </summary>
		public System.Windows.Media.ImageSource ButtonIconDisable
		{
			get { return _ButtonIconDisable; }
			set { _ButtonIconDisable = value; }
		}

		private bool _IsDisabled;
		public bool IsDisabled
		{
			get { return _IsDisabled; }
			set
			{
				// Separate from WPF IsEnabled: the control stays enabled, but every mouse handler
				// and the Space key handler return early while this is true.
				_IsDisabled = value;

				if (value == true)
				{
					// Icon and caption colour change only when the matching icon is set; with no
					// disabled icon the caption keeps its normal colour.
					if (_ButtonIconDisable != null)
					{
						imageIcon.Source = _ButtonIconDisable;
						labelContent.Foreground = SystemColors.GrayTextBrush;
					}
				}
				else
				{
					if (_ButtonIcon != null)
					{
						imageIcon.Source = _ButtonIcon;
						labelContent.Foreground = SystemColors.ControlTextBrush;
					}
				}
			}
		}
		public GlyphWholeDropDownButton()
		{
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.RecalcItemPos();
			this.ChangeStateNormal();
		}

		private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_IsDisabled == true)
			{
				return;
			}

			// With no ContextMenu a press only shows the pushed look.
			if (this.ContextMenu != null)
			{
				this.IsShowMenu = true;
				this.ContextMenu.PlacementTarget = this;
				this.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				// Toggles, so pressing while the menu is open closes it.
				this.ContextMenu.IsOpen = !this.ContextMenu.IsOpen;
			}

			this.ChangeStatePush();
		}

		private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Release restores the hover look only with keyboard focus and the pointer still
			// inside; otherwise the pushed look stays until a move, leave or menu close changes
			// it.
			if (this.IsFocused == false)
			{
				return;
			}

			if (_IsDisabled == true)
			{
				return;
			}

			Point mousePosition = e.MouseDevice.GetPosition(this);
			mousePosition = e.MouseDevice.GetPosition(this);
			if (mousePosition.X >= 0 && mousePosition.X <= this.ActualWidth && mousePosition.Y >= 0 && mousePosition.Y <= this.ActualHeight)
			{
				this.ChangeStateHover();
			}
		}

		private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (_IsDisabled == true)
			{
				return;
			}

			Point mousePosition = e.MouseDevice.GetPosition(this);
			// Bounds are tested in the control's own coordinates, so 0 to ActualWidth and 0 to
			// ActualHeight count as inside.
			if (mousePosition.X >= 0 && mousePosition.X <= this.ActualWidth && mousePosition.Y >= 0 && mousePosition.Y <= this.ActualHeight)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					this.ChangeStatePush();
				}
				else
				{
					this.ChangeStateHover();
				}
			}
			else
			{
				this.ChangeStateNormal();
			}
		}

		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (_IsDisabled == true)
			{
				return;
			}

			this.ChangeStateHover();
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (_IsDisabled == true)
			{
				return;
			}

			this.ChangeStateNormal();
		}

		private void ChangeStateNormal()
		{
			if (this.IsShowMenu == true)
			{
				this.ChangeStatePush();
			}

			this.rectPushBorder.Stroke.Opacity = 0;

			// A null normal brush leaves the resting button flat, with no background and an
			// invisible border.
			if (_BackgroundNormal == null)
			{
				this.mainPanel.Background = null;
				this.mainBorder.BorderBrush.Opacity = 0;
			}
			else
			{
				this.mainPanel.Background = _BackgroundNormal;
				this.mainBorder.BorderBrush.Opacity = 100;
			}
		}

		private void ChangeStateHover()
		{
			if (this.IsShowMenu == true)
			{
				this.ChangeStatePush();
			}

			this.mainBorder.BorderBrush.Opacity = 100;
			this.rectPushBorder.Stroke.Opacity = 0;

			this.mainPanel.Background = _BackgroundHover;
		}

		private void ChangeStatePush()
		{
			this.mainBorder.BorderBrush.Opacity = 100;
			this.rectPushBorder.Stroke.Opacity = 100;

			this.mainPanel.Background = _BackgroundPush;
		}

		private void RecalcItemPos()
		{
			// Canvas and panel sit 2 units smaller than the control, and the canvas is clipped
			// with 3-unit rounded corners: a 40×24 control gives a 38×22 canvas and panel.
			this.mainCanvas.Width = this.ActualWidth - 2;
			this.mainCanvas.Height = this.ActualHeight - 2;
			this.mainCanvas.Clip = new RectangleGeometry(
				new Rect(0, 0, this.ActualWidth - 2, this.ActualHeight - 2), 3, 3);

			this.mainBorder.Width = this.ActualWidth;
			this.mainBorder.Height = this.ActualHeight;

			this.mainPanel.Width = this.ActualWidth - 2;
			this.mainPanel.Height = this.ActualHeight - 2;

			// The panel width plus 2 equals the full control width, so the push rectangle covers
			// the whole control.
			this.rectPushBorder.Width = this.mainPanel.Width + 2;
			this.rectPushBorder.Height = this.ActualHeight;
			
			if (this.imageIcon.Source != null)
			{
				this.imageIcon.Width = this.imageIcon.Source.Width;
				this.imageIcon.Height = this.imageIcon.Source.Height;
			}

			if (this.ContextMenu != null)
			{
				// ContextMenu_Closed runs only for a menu that was present at a load or a resize.
				this.ContextMenu.Closed += new RoutedEventHandler(ContextMenu_Closed);
			}

		}

		private void ContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			// Cleared first so the normal look is applied with the menu marked as closed.
			this.IsShowMenu = false;
			this.ChangeStateNormal();
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.RecalcItemPos();
		}

		private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Mirrors the IsDisabled setter for WPF's own IsEnabled, with the same rule that
			// nothing changes when the matching icon is null.
			if (this.IsEnabled == true)
			{
				if (_ButtonIcon != null)
				{
					imageIcon.Source = _ButtonIcon;
					labelContent.Foreground = SystemColors.ControlTextBrush;
				}
			}
			else
			{
				if (_ButtonIconDisable != null)
				{
					imageIcon.Source = _ButtonIconDisable;
					labelContent.Foreground = SystemColors.GrayTextBrush;
				}
			}

		}

		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Space opens or closes the menu the same way a left press does.
			if (e.Key == System.Windows.Input.Key.Space)
			{
				if (_IsDisabled == true)
				{
					return;
				}

				if (this.ContextMenu != null)
				{
					this.IsShowMenu = true;
					this.ContextMenu.PlacementTarget = this;
					this.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
					this.ContextMenu.IsOpen = !this.ContextMenu.IsOpen;
				}

				this.ChangeStatePush();
			}


		}

	}
}
