using System.ComponentModel;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// The grid of the editor canvas: the same four values as GridCanvas, held as data so the
    /// canvas, its renderer, the page view models and the toolbar's grid button can share them.
    /// </summary>
    class GridData : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty delegate means PropertyChanged is never null, so setters can raise it without
        /// a check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Width of one grid step in millimetres.
        /// </summary>
        public int GridSize
        {
            get { return gridSize; }
            set
            {
                gridSize = value;
                PropertyChanged(this, new PropertyChangedEventArgs("GridSize"));
            }
        }

        /// <summary>
        /// Point the grid lines are aligned to.
        /// </summary>
        public Point GridStartPoint
        {
            get { return gridStartPoint; }
            set
            {
                gridStartPoint = value;
                PropertyChanged(this, new PropertyChangedEventArgs("GridStartPoint"));
            }
        }

        /// <summary>
        /// Whether the grid is shown.
        /// </summary>
        public Visibility GridVisible
        {
            get { return gridVisible; }
            set
            {
                gridVisible = value;
                PropertyChanged(this, new PropertyChangedEventArgs("GridVisible"));
            }
        }

        /// <summary>
        /// Zoom the grid is drawn at.
        /// </summary>
        public double GridZoom
        {
            get { return gridZoom; }
            set
            {
                gridZoom = value;
                PropertyChanged(this, new PropertyChangedEventArgs("GridZoom"));
            }
        }

        /// <summary>
        /// Default of 5 mm, the smallest preset, until the saved setting is applied.
        /// </summary>
        private int gridSize = 5;
        private Point gridStartPoint = new Point(0, 0);
        private Visibility gridVisible = Visibility.Hidden;
        private double gridZoom = 1.0;

        /// <summary>
        /// Sets the grid width. 0, 1 and 2 select the 5, 10 and 20 mm presets of the toolbar; any
        /// other value is a width in millimetres from the grid setting window, whose smallest width
        /// is 3 mm, so the two never overlap.
        /// </summary>
        /// <param name="size">Preset index or width in millimetres.</param>
        public void SetGridSize(int size)
        {
            switch (size)
            {
                case 0:
                    GridSize = 5;
                    break;
                case 1:
                    GridSize = 10;
                    break;
                case 2:
                    GridSize = 20;
                    break;
                default:
                    GridSize = size;
                    break;
            }
        }
    }
}
