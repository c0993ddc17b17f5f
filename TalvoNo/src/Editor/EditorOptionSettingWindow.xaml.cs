using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The editor's option dialog: whether image and text clips are shown from eviction images.
    /// </summary>
    internal partial class EditorOptionSettingWindow : Window
    {
        /// <summary>
        /// Gets or sets whether image clips are evicted; set before the dialog is shown, read
        /// after OK.
        /// </summary>
        public bool IsEvictionImage { get; set; }

        /// <summary>
        /// Gets or sets whether text clips are evicted; set before the dialog is shown, read
        /// after OK.
        /// </summary>
        public bool IsEvictionText { get; set; }

        public EditorOptionSettingWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            evictionImageCheckBox.IsChecked = IsEvictionImage;
            evictionTextCheckBox.IsChecked = IsEvictionText;
            evictionImageCheckBox.Focus();
        }

        // OKボタンハンドラ
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The check boxes have no three-state setting, so IsChecked is never null here.
            IsEvictionImage = (bool)evictionImageCheckBox.IsChecked;
            IsEvictionText = (bool)evictionTextCheckBox.IsChecked;
            this.DialogResult = true;
            this.Close();
        }

        // Cancelボタンハンドラ
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
