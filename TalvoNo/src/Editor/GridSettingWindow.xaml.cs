/*
 * A dialog that reads a grid width from one text box and stores it in GridWidth as a whole number
 * of millimetres. On load, regions that are not metric switch to inch entry: the box shows the
 * width divided by 25, and an accepted value is multiplied back by 25. KeyDown limits keys to
 * digits, the decimal point and Return. The IME composition handlers put back the text saved when
 * composition started. OK or Return runs enterGridSize, which closes the window only for an
 * in-range value and otherwise writes a limit into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The window of setting the size of the grid.
    /// </summary>
    partial class GridSettingWindow : Window
    {
        /// <summary>
        /// Also writes the value to the text box once the box exists. Before InitializeComponent
        /// the box is null, and only the field changes.
        /// </summary>
        public int GridWidth
        {
            get { return _GridWidth; }
            set
            {
                _GridWidth = value;
                if (textBoxGrid != null)
                {
                    textBoxGrid.Text = String.Format("{0}", _GridWidth);
                }
            }
        }

        private bool isMM = true;
        /// <summary>
        /// Default of 5 mm, shown as 0.2 in inch mode.
        /// </summary>
        private int _GridWidth = 5;

        // Minimum of the grid's width [mm]
        private const int mmMin = 3;
        // Maximum of the grid's width [mm]
        private const int mmMax = 40;

        // Minimum of the grid's width [inch]
        private const double inchMin = 0.1;
        // Maximum of the grid's width [inch]
        private const double inchMax = 1.6;

        /// <summary>
        /// isIme is true while an IME composition holds text, and oldGridText holds the box text
        /// from when that composition started.
        /// </summary>
        private bool isIme = false;
        private string oldGridText;

        public GridSettingWindow()
        {
            InitializeComponent();

            TextCompositionManager.AddPreviewTextInputHandler(textBoxGrid, onPreviewTextInput);
            TextCompositionManager.AddPreviewTextInputStartHandler(textBoxGrid, onPreviewTextInputStart);
            TextCompositionManager.AddPreviewTextInputUpdateHandler(textBoxGrid, onPreviewTextInputUpdate);
        }

        private void onPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (isIme)
            {
                // Puts back the text saved at composition start when the input came from an IME
                // composition.
                textBoxGrid.Text = oldGridText;
            }
        }

        private void onPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            oldGridText = textBoxGrid.Text;
        }

        private void onPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            isIme = true;
            // An empty composition string means the composition was cleared, so the flag is reset.
            if (e.TextComposition.CompositionText.Length == 0)
            {
                isIme = false;
            }
        }

        private void textBoxGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Set the grid's width by entered value.
        /// </summary>
        private void enterGridSize()
        {
            int inputValueMM = 0;
            double inputValueInch = 0;
            bool Convert = false;

            if (isMM)
            {
                if (int.TryParse(textBoxGrid.Text, out inputValueMM))
                {
                    // Out-of-range or unparsable input only rewrites the box with a limit and
                    // keeps the window open. For example, 50 becomes "40" and "abc" becomes "3".
                    if (inputValueMM < mmMin)
                    {
                        textBoxGrid.Text = mmMin.ToString();
                    }
                    else if (inputValueMM > mmMax)
                    {
                        textBoxGrid.Text = mmMax.ToString();
                    }
                    else
                    {
                        // Only an accepted millimetre value is stored here directly; inch values
                        // are converted after this branch.
                        GridWidth = inputValueMM;
                        Convert = true;
                    }
                }
                else
                {
                    // input string isn't number or range of number
                    textBoxGrid.Text = mmMin.ToString();
                }
            }
            else
            {
                // double.TryParse reads the text using the current culture's number format.
                if (double.TryParse(textBoxGrid.Text, out inputValueInch))
                {
                    if (inputValueInch < inchMin)
                    {
                        textBoxGrid.Text = inchMin.ToString();
                    }
                    else if (inputValueInch > inchMax)
                    {
                        textBoxGrid.Text = inchMax.ToString();
                    }
                    else
                    {
                        // The accepted inch value stays in inputValueInch until ConvertInchToMM
                        // turns it into millimetres.
                        Convert = true;
                    }
                    
                }
                else
                {
                    // input string isn't number or range of number
                    textBoxGrid.Text = inchMin.ToString();
                }
            }

            // Close the window, if grid's width was set.
            if (Convert)
            {
                if (!isMM)
                {
                    // For example, 0.3 inch gives 0.3 * 25 = 7.5, rounded away from zero to 8. The
                    // inch limits 0.1 and 1.6 map to 3 (2.5 rounded up) and 40, the same as the
                    // millimetre limits.
                    ConvertInchToMM(inputValueInch);
                }

                Close();
            }
        }

        /// <summary>
        /// Handler of "OK" button.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            enterGridSize();
        }

        /// <summary>
        /// Handler of "Cancel" button.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void textBoxGrid_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                case Key.Decimal:
                case Key.OemPeriod:
                    break;
                default:
                    // Keys not listed, such as Back and Delete, are swallowed here.
                    e.Handled = true;
                    break;
            }

            // In the metric system, change the Enter '.' key to 'handled'.
            if ((isMM && e.Key == Key.Decimal) || (isMM && e.Key == Key.OemPeriod))
            {
                // Millimetre mode accepts whole numbers only, so both period keys are blocked as
                // well.
                e.Handled = true;
            }

            if (e.Key == Key.Return)
            {
                // Return is left unhandled and submits the current text.
                enterGridSize();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Change the labels by regions..
            if (!RegionInfo.CurrentRegion.IsMetric)
            {
                // In inch mode the label shows the 0.1 to 1.6 range, and MaxLength 3 fits values
                // such as "1.6".
                labelUnit.Content = string.Format(
                    Properties.Resources.labelGridSettingRange_inch, inchMin, inchMax);
                isMM = false;
                textBoxGrid.MaxLength = 3;
                // Runs after InitializeComponent, so a GridWidth that was already assigned is
                // shown converted to inches.
                ConvertMMtoInch();
            }
            else
            {
                labelUnit.Content = string.Format(
                    Properties.Resources.labelGridSettingRange, mmMin, mmMax);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void ConvertInchToMM(double grid)
        {
            // Both conversions do nothing in millimetre mode.
            if (isMM) {
                return;
            }
            // Uses 25 mm per inch, the same factor ConvertMMtoInch divides by.
            GridWidth = (int)Math.Round(grid * 25, 0, MidpointRounding.AwayFromZero);
        }

        private void ConvertMMtoInch()
        {
            if (isMM) {
                return;
            }
            // Rounds to one decimal place using Math.Round's default to-even rounding. For
            // example, 12 mm gives 0.48, shown as "0.5", and 5 mm gives 0.2.
            double dVal = Math.Round(GridWidth / 25.0, 1);
            textBoxGrid.Text = dVal.ToString();
        }
    }
}
