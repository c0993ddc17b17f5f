/*
 * Hosts a TextEditControl in its own window. The constructor only keeps the control; Docking adds
 * it to mainDockPanel and UnDocking takes it out again. On Loaded the window starts following the
 * control's MoveTextEditor deltas and installs a Win32 message hook, and together with the
 * PreviewKeyDown handler this keeps Alt+F4 from closing the window. Activation and deactivation
 * are mirrored into the control's IsActive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace TalvoNo.Editor
{
    partial class TextEditWindow : Window
    {
        TextEditControl textEditControl;

        private const uint WM_SYSKEYDOWN = 0x0104;
        private const uint VK_F4 = 0x73;
        HwndSource receivingSource;
        /// <summary>
        /// Native message hook installed in Window_Loaded, where the window handle is available.
        /// </summary>
        IntPtr windowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Despite its name, this holds the message id, not wParam.
            uint wParamValue = (uint)msg;

            switch (wParamValue)
            {
                //ALT+F4キーを検知したらコールバックメソッド内でハンドルを終了させる
                case WM_SYSKEYDOWN:
                    // For WM_SYSKEYDOWN wParam is the virtual key code; marking it handled keeps
                    // Alt+F4 out of default processing. Every other message returns zero with
                    // handled left unset, so it passes through.
                    if (wParam.ToInt32() == VK_F4)
                    {
                        handled = true;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        public void Docking()
        {
            if (this.textEditControl != null)
            {
                this.mainDockPanel.Children.Add(this.textEditControl);
            }
        }

        public void UnDocking()
        {
            if (this.textEditControl != null)
            {
                this.mainDockPanel.Children.Remove(this.textEditControl);
            }
        }

        public TextEditWindow(TextEditControl ctrl)
        {
            InitializeComponent();
            // Not docked here; callers put the control in the panel with Docking.
            this.textEditControl = ctrl;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textEditControl.MoveTextEditor += new EventHandler<TextEditControl.MoveTextEditorEventArgs>(textEditControl_MoveTextEditor);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            this.receivingSource = HwndSource.FromHwnd(hwnd);
            this.receivingSource.AddHook(new HwndSourceHook(this.windowProc));
        }

        void textEditControl_MoveTextEditor(object sender, TextEditControl.MoveTextEditorEventArgs e)
        {
            // moveRange is a delta, so the window shifts by exactly that amount; for example (5,
            // -3) moves it 5 right and 3 up.
            this.Left += e.moveRange.X;
            this.Top += e.moveRange.Y;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (this.textEditControl != null)
            {
                this.textEditControl.IsActive = true;
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.textEditControl != null)
            {
                this.textEditControl.IsActive = false;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports the key as Key.System, so F4 is checked through the
            // keyboard state instead of e.Key.
            if (e.Key == Key.System
                && Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true; // ここで処理をキャンセルする
            }
        }
    }
}
