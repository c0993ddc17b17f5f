/*
 * A preview zoom control that keeps a percentage in step with a slider, its minus and plus
 * buttons, the mouse wheel and the arrow keys. Once the control has loaded, each slider change
 * updates scaleValue, refreshes which buttons are enabled and raises ScaleValueChanged.
 * EndZoomChanged marks the end of a zoom gesture: it fires when a slider drag ends away from
 * StartScaleValue, or 500 ms after the mouse leaves following a button click. valueChanged records
 * whether the value was touched since SetInitialize, loading or hiding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalvoNo.Utility;

namespace TalvoNo.Preview
{
	/// <summary>
	/// PreviewZoomWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PreviewZoomWindow : UserControl, INotifyPropertyChanged
	{
		public event EventHandler ScaleValueChanged = delegate { };

		public event EventHandler EndZoomChanged = delegate { };

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Stays false until UserControl_Loaded, so slider changes during setup are ignored.
		/// </summary>
		private bool loaded;
		private System.Windows.Threading.DispatcherTimer timer;
		/// <summary>
		/// Set by a button click and cleared by SetInitialize; while set, the mouse leaving the
		/// control starts the EndZoomChanged timer.
		/// </summary>
		private bool leaveEffctive;

		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		
		#region ScaleValueプロパティ

		private int scaleValue = 100;
		public int ScaleValue
		{
			get { return scaleValue; }
			set
			{
				// Out-of-range values are clamped: 250 stores 200 and 5 stores 10.
				if (value > 200)
				{
					scaleValue = 200;
				}
				else if (value < 10)
				{
					scaleValue = 10;
				}
				else
				{
					scaleValue = value;
				}
				// Before the slider exists the value is only stored; UserControl_Loaded later
				// copies it to the slider.
				if (scaleSlider != null)
				{
					scaleSlider.Value = scaleValue;
				}
			}
		}
		#endregion
		#region ValueChangeプロパティ
		private bool valueChanged;
		public bool ValueChange
		{
			get { return valueChanged; }
		}
		#endregion

		#region DefaultScaleValueプロパティ
		/// <summary>
		/// Clamped like ScaleValue; this is the value the default button restores.
		/// </summary>
		private int defaultScaleValue = 100;
		public int DefaultScaleValue
		{
			get { return defaultScaleValue; }
			set
			{
				if (value > 200)
				{
					defaultScaleValue = 200;
				}
				else if (value < 10)
				{
					defaultScaleValue = 10;
				}
				else
				{
					defaultScaleValue = value;
				}
			}
		}
		#endregion

		#region StartScaleValueプロパティ
		/// <summary>
		/// Not clamped; compared with the slider to decide whether the default button and a drag
		/// end do anything.
		/// </summary>
		private int startScaleValue = 100;
		public int StartScaleValue
		{
			get { return startScaleValue; }
			set { startScaleValue = value; }
		}
		#endregion

		public PreviewZoomWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// After this, a mouse leave raises nothing until a button is clicked again.
		/// </summary>
		public void SetInitialize(bool valueChanged)
		{
			this.valueChanged = valueChanged;
			this.leaveEffctive = false;
		}

		private void EnableButton()
		{
			// A value outside the slider range leaves that button's state unchanged, since neither
			// branch matches.
			if (this.scaleSlider.Value == this.scaleSlider.Minimum)
			{
				this.minusButton.IsEnabled = false;
			}
			else if (this.scaleSlider.Value > this.scaleSlider.Minimum)
			{
				this.minusButton.IsEnabled = true;
			}

			if (this.scaleSlider.Value == this.scaleSlider.Maximum)
			{
				this.plusButton.IsEnabled = false;
			}
			else if (this.scaleSlider.Value < this.scaleSlider.Maximum)
			{
				this.plusButton.IsEnabled = true;
			}
		}

		public void SetFocusSlider()
		{
			scaleSlider.Focus();
		}

		#region ボタンイベント

		private void minusButton_Click(object sender, System.EventArgs e)
		{
			// Tests the cached scaleValue against the limit, so a click at the limit does nothing
			// and sets no flags.
			if (this.scaleValue == scaleSlider.Minimum)
			{
				return;
			}
			this.scaleSlider.Value -= 1;
			this.valueChanged = true;
			this.leaveEffctive = true;
		}

		private void plusButton_Click(object sender, System.EventArgs e)
		{
			if (this.scaleValue == scaleSlider.Maximum)
			{
				return;
			}
			this.scaleSlider.Value += 1;
			this.valueChanged = true;
			this.leaveEffctive = true;
		}

		private void defaultButton_Click(object sender, System.EventArgs e)
		{
			this.leaveEffctive = true;
			// leaveEffctive is set before this early return, so a later mouse leave can still
			// raise EndZoomChanged.
			if ((this.scaleSlider.Value == startScaleValue && this.scaleSlider.Value == defaultScaleValue) && valueChanged == false)
			{
				return;
			}
			scaleSlider.Value = defaultScaleValue;
			// Raised here directly, whether or not the slider value actually changed.
			ScaleValueChanged(sender, EventArgs.Empty);
			this.valueChanged = true;
		}
		#endregion

		#region スライダーイベント
		private void scaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!this.loaded)
			{
				return;
			}
			// Fractional values round up: 99.2 gives 100.
			this.scaleValue = (int)Math.Ceiling(e.NewValue);
			// These limits are literal, not read from the slider; EnableButton below then applies
			// the slider's own Minimum and Maximum.
			if (e.NewValue == 10)
			{
				if (minusButton.IsEnabled)
				{
					minusButton.IsEnabled = false;
				}
				plusButton.IsEnabled = true;
			}
			else if (e.NewValue == 200)
			{
				if (plusButton.IsEnabled)
				{
					plusButton.IsEnabled = false;
				}
				minusButton.IsEnabled = true;
			}
			else
			{
				plusButton.IsEnabled = true;
				minusButton.IsEnabled = true;
			}
			ScaleValueChanged(sender, EventArgs.Empty);
			EnableButton();
			this.valueChanged = true;
		}
		#endregion

		#region ラッパーイベント
		/// <summary>
		/// ラッパーがロードされた場合に発生
		/// </summary>
		/// <param name="sender">イベントを発生させたオブジェクト</param>
		/// <param name="e">イベントのデータ</param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.loaded = true;
			this.scaleSlider.Value = scaleValue;
			this.valueChanged = false;
		}
		#endregion

		private void scaleSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			// The slider value is truncated here, so 100.7 counts as 100 and a drag ending there
			// raises nothing.
			if ((int)this.scaleSlider.Value == startScaleValue)
			{
				return;
			}
			EndZoomChanged(this, EventArgs.Empty);
		}

		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only Hidden resets; Collapsed, or being hidden through a parent, leaves valueChanged
			// and any pending timer in place.
			if (this.Visibility == Visibility.Hidden)
			{
				valueChanged = false;
				if (timer != null)
				{
					timer.Stop();
					timer = null;
				}
			}
		}

		private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel turned away from the user (positive Delta) lowers the value by one; turned
			// toward the user raises it.
			if (e.Delta > 0)
			{
				if (scaleValue == scaleSlider.Minimum)
				{
					return;
				}
				this.scaleSlider.Value -= 1;
				return;
			}
			else if (e.Delta < 0)
			{
				if (scaleValue == scaleSlider.Maximum)
				{
					return;
				}
				this.scaleSlider.Value += 1;
				return;
			}
		}

		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Left || e.Key == Key.Up )
			{
				// Handled is set even at a limit, so these keys never reach the slider's own key
				// handling.
				e.Handled = true;
				if (scaleValue == scaleSlider.Minimum)
				{
					return;
				}
				this.scaleSlider.Value -= 1;
				return;
			}
			else if (e.Key == Key.Right || e.Key == Key.Down)
			{
				e.Handled = true;
				if (scaleValue == scaleSlider.Maximum)
				{
					return;
				}
				this.scaleSlider.Value += 1;
				return;
			}
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			// Each leave replaces any pending timer, so only the last leave within 500 ms raises
			// EndZoomChanged.
			if (this.leaveEffctive)
			{
				if (this.timer != null)
				{
					timer.Stop();
					timer = null;
				}
				timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
				timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
				timer.Tick += new EventHandler(timer_Tick);
				timer.Start();
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// Dropped on the first tick, so each timer fires once.
			timer.Stop();
			timer = null;
			this.EndZoomChanged(this, EventArgs.Empty);
		}
	}
}
