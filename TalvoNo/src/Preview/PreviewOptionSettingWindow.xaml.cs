/*
 * Dialog that lets the user switch two preview print options with check boxes and hands the result
 * back through EditedData. When the window loads, the check boxes are filled from the starting
 * data. OK builds the result from the boxes and sets DialogResult to true, Cancel sets it to
 * false, and the default button checks both boxes again without closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalvoNo.Preview
{
	/// <summary>
	/// PreviewOptionSettingWindow.xaml の相互作用ロジック
	/// </summary>
	partial class PreviewOptionSettingWindow : Window
	{
        PreviewOptionData beforeData;
        PreviewOptionData editedData;
        public PreviewOptionData EditedData { get { return editedData; } }

        // デザイナー用コンストラクタ
        public PreviewOptionSettingWindow()
		{
			this.InitializeComponent();
            beforeData = new PreviewOptionData();
            editedData = new PreviewOptionData();
		}
		
		public PreviewOptionSettingWindow(PreviewOptionData optionData)
        {
            this.InitializeComponent();
            beforeData = optionData;
            // Until OK is pressed, EditedData returns the same object that was passed in, so a
            // cancelled dialog hands back the caller's data as it was.
            editedData = optionData;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            printTitleCheckBox.IsChecked = beforeData.ShouldTitleAndPageNumber;
            printAddressCheckBox.IsChecked = beforeData.ShouldPrintAddressAndDate;
            printTitleCheckBox.Focus();
        }

        // OKボタンハンドラ
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // A new object is built here, so the object the caller passed in is not modified.
            editedData = new PreviewOptionData();
            editedData.ShouldTitleAndPageNumber = (bool)printTitleCheckBox.IsChecked;
            editedData.ShouldPrintAddressAndDate = (bool)printAddressCheckBox.IsChecked;
            this.DialogResult = true;
            this.Close();
        }

        // Cancelボタンハンドラ
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        
        // 初期値ボタンハンドラ
        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            PreviewOptionData data = new PreviewOptionData();
            printTitleCheckBox.IsChecked = true;
            printAddressCheckBox.IsChecked = true;
        }
    }
}
