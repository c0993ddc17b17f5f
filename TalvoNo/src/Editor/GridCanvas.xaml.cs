/*
 * Draws a light grey millimetre grid on a canvas as one-unit-wide Border elements. Any change to
 * the four dependency properties, or a resize of the control, clears the canvas. It then rebuilds
 * every line from GridStartPoint outward in both directions, scaled by GridZoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TalvoNo.Editor
{
    /// <summary>
    /// GridCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class GridCanvas : UserControl
    {
        /// <summary>
        /// Grid spacing in millimetres; a value below 1 stops any redraw.
        /// </summary>
        public static readonly DependencyProperty GridSizeProperty =
            DependencyProperty.Register("GridSize", typeof(int), typeof(GridCanvas), new FrameworkPropertyMetadata(0, OnPropertyChanged));

        public static readonly DependencyProperty GridStartPointProperty =
            DependencyProperty.Register("GridStartPoint", typeof(Point), typeof(GridCanvas), new FrameworkPropertyMetadata(new Point(0, 0), OnPropertyChanged));

        public static readonly DependencyProperty GridVisibleProperty =
            DependencyProperty.Register("GridVisible", typeof(Visibility), typeof(GridCanvas), new FrameworkPropertyMetadata(Visibility.Hidden, OnPropertyChanged));

        public static readonly DependencyProperty GridZoomProperty =
            DependencyProperty.Register("GridZoom", typeof(double), typeof(GridCanvas), new FrameworkPropertyMetadata(1.0, OnPropertyChanged));

        /// <summary>
        /// All four properties share this callback, so setting several in a row rebuilds the grid
        /// once per setter.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GridCanvas control = (GridCanvas)obj;
            control.setGridLine();
        }

        public int GridSize
        {
            get { return (int)GetValue(GridSizeProperty); }
            set { SetValue(GridSizeProperty, value); }
        }
        public Point GridStartPoint
        {
            get { return (Point)GetValue(GridStartPointProperty); }
            set { SetValue(GridStartPointProperty, value); }
        }
        public Visibility GridVisible
        {
            get { return (Visibility)GetValue(GridVisibleProperty); }
            set { SetValue(GridVisibleProperty, value); }
        }
        public double GridZoom
        {
            get { return (double)GetValue(GridZoomProperty); }
            set { SetValue(GridZoomProperty, value); }
        }

        public GridCanvas()
        {
            InitializeComponent();
        }

        private void setGridLine()
        {
            // Returning before Clear leaves any previously drawn lines in place.
            if (GridSize < 1) return;

            gridDrawCanvas.Children.Clear();
            // Only Hidden suppresses drawing; the canvas has already been emptied above.
            if (GridVisible == Visibility.Hidden) return;

            // Converts millimetres to device-independent units at 96 per inch, then applies zoom.
            // GridSize 5 gives 480 / 25.4 ≈ 18.9, and about 37.8 at zoom 2. GridSize * 96 is
            // integer arithmetic done before the division by the double 25.4.
            double size = GridSize * 96 / 25.4 * GridZoom;  // 25.4mmに対して96ドット
            double y;
            // Walks from the start point toward the top edge. Start Y 10 at zoom 1 with 18.9
            // spacing draws only at 10, since the next step is -8.9.
            for (y = GridStartPoint.Y * GridZoom; y > 0; y -= size)
            {
                addVerticalBorder(y);
            }
            // Walks from the same start down to the canvas height, so a start line inside the
            // canvas is added by both loops.
            for (y = GridStartPoint.Y * GridZoom; y < gridDrawCanvas.ActualHeight; y += size)
            {
                addVerticalBorder(y);
            }

            double x;
            for (x = GridStartPoint.X * GridZoom; x > 0; x -= size)
            {
                addHorizonBorder(x);
            }
            for (x = GridStartPoint.X * GridZoom; x < gridDrawCanvas.ActualWidth; x += size)
            {
                addHorizonBorder(x);
            }
        }
        private void addVerticalBorder(double y)
        {
            Border b = new Border();
            b.Height = 1;
            // The line spans the canvas's ActualWidth at draw time, which is why SizeChanged
            // triggers a redraw.
            b.Width = gridDrawCanvas.ActualWidth;
            b.Background = new SolidColorBrush(Color.FromArgb((byte)(255), (byte)(228), (byte)(228), (byte)(228)));
            gridDrawCanvas.Children.Add(b);
            Canvas.SetLeft(b, 0);
            Canvas.SetTop(b, y);
        }
        private void addHorizonBorder(double x)
        {
            Border b = new Border();
            b.Height = gridDrawCanvas.ActualHeight;
            b.Width = 1;
            b.Background = new SolidColorBrush(Color.FromArgb((byte)(255), (byte)(228), (byte)(228), (byte)(228)));
            gridDrawCanvas.Children.Add(b);
            Canvas.SetLeft(b, x);
            Canvas.SetTop(b, 0);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            setGridLine();
        }
    }
}
