/*
 * Lays out a list of PageData on a canvas and keeps each page's area and checkbox label in step
 * with the page count, zoom mode, canvas size and orientation. Every change ends in
 * UpdatePageData. That method first lets PageAreaCalculator work out the page information, the
 * paper zoom and the rows value, then fits each page's checkbox label to its page width.
 * SetPageZoom supplies a fixed zoom for percent modes, and the calculator's PaperZoom is always
 * stored back afterwards. HitTest and GetCanvasSizeFromPagePosition read the page areas and rows
 * that this leaves behind.
 */
using System;
using System.Windows;
using System.Windows.Media ;
using System.Globalization ;
using System.ComponentModel;

namespace TalvoNo.Utility
{
	class PageManager : INotifyPropertyChanged
	{
		#region PagaData
		private PageDataCollection pageList;
		public PageDataCollection PageList
		{
			get { return this.pageList; }
		}
		#endregion
		#region ViewZoom
		/// <summary>
		/// Both constructors overwrite this initial value.
		/// </summary>
		private PageViewZoomMode viewZoomMode = PageViewZoomMode.Percent100;
		public PageViewZoomMode ViewZoomMode
		{
			get { return this.viewZoomMode; }
			set
			{
				this.viewZoomMode = value;
				// The zoom must be set before the relayout, because CalcPageSize hands paperZoom
				// to the calculator.
				this.SetPageZoom();
				// SetPageZoom runs first so the layout uses the new zoom. The event name
				// matches the property name ViewZoomMode, so bindings to
				// ViewZoomMode are told of the change.
				this.UpdatePageData( pageList.Count );
				this.OnPropertyChanged( "ViewZoomMode" );
			}
		}
		#endregion
		#region PaperZoom
		private double paperZoom;
		/// <summary>
		/// The value is read-only from outside. It changes only through SetPageZoom and
		/// CalcPageSize, and it stays 0.0 until the first layout.
		/// </summary>
		public double PaperZoom
		{
			get { return this.paperZoom; }
		}
		#endregion
		#region Production Mode
		private bool bookletMode;
		public bool BookletMode
		{
			get { return this.bookletMode; }
		}
		#endregion
		#region IsLandscape
		private bool isLandscape;
		public bool IsLandscape
		{
			get { return this.isLandscape; }
		}
		#endregion
        //ここから2010.09.21
        int rows = 1;
        //ここまで2010.09.21

		public PageManager()
		{
			this.paperZoom = 0.0;
			this.viewZoomMode = PageViewZoomMode.TwoPages;
			this.bookletMode = false;
			this.mainCanvasSize = new Size( 0.0 , 0.0 );
		}

		/// <summary>
		/// The zoom and orientation are set before any pages exist, and mainCanvasSize is set
		/// before the first UpdatePageData, because the layout reads all three.
		/// </summary>
		public PageManager( int pageCount , PageViewZoomMode pageViewZoomMode , Size mainCanvasSize , bool isLandscape )
		{
			this.paperZoom = 0.0;
			this.viewZoomMode = pageViewZoomMode;
			this.isLandscape = isLandscape;
			// For a mode that is not a percentage (such as TwoPages), this leaves paperZoom at 0.0
			// when it is passed to the calculator.
			this.SetPageZoom();
			this.pageList = new PageDataCollection();
			for ( int i = 0 ; i < pageCount ; ++i )
			{
				this.pageList.Add( new PageData() );
			}
			this.bookletMode = false;
			this.mainCanvasSize = mainCanvasSize;
			this.UpdatePageData( pageCount );
		}

		private Size mainCanvasSize;

		/// <summary>
		/// The order matters: the labels are fitted to the PageArea widths that CalcPageSize has
		/// just produced.
		/// </summary>
		private void UpdatePageData( int newPageCount )
		{
			this.CalcPageSize( newPageCount );
			this.SetCheckBoxContent();
		}

		/// <summary>
		/// newPageCount can differ from pageList.Count. For example, InsertPage passes one more,
		/// and the calculator receives both the list and that count.
		/// </summary>
		private void CalcPageSize( int newPageCount )
		{
			// The current paperZoom goes in, and the calculator's result replaces it below,
			// together with rows, which GetCanvasSizeFromPagePosition later uses for the canvas
			// width.
			PageAreaCalculator pageAreaCalculator
							= new PageAreaCalculator( this.pageList , newPageCount , this.paperZoom ) ;
			//
			// Set the orientation direction.
			//
			pageAreaCalculator.Direction = this.isLandscape ;
			//
			// Calculate and store the new page information.
			//
			this.rows = pageAreaCalculator.GetPageInformationList( this.mainCanvasSize , this.viewZoomMode ) ;
			//
			// Store the calculated paper zoom.
			//
			this.paperZoom = pageAreaCalculator.PaperZoom ;
		}

		/// <summary>
		/// Each label is measured in the main window's font, and the shorter form is chosen when
		/// the full label would not fit beside the checkmark.
		/// </summary>
		private void SetCheckBoxContent()
		{
			int index = 0;
			string TitleString;
			string numString;
			double checkBoxMinWidth = System.Windows.SystemParameters.MenuCheckmarkWidth;
			TitleString = TalvoNo.Properties.Resources.labelPrintCheckBox;
            // The font family and size come from the main window, so while there is no window
            // every label keeps its previous text.
            if (System.Windows.Application.Current.MainWindow == null)
            {
                return;
            }
			foreach ( PageData pageData in this.pageList )
			{
				// For the 3rd page of 10 this gives "(3/10)", appended to the resource title.
				numString = string.Format( "({0}/{1})" , index + 1 , this.pageList.Count );
				FormattedText formatted = new FormattedText(
													TitleString + numString ,
													CultureInfo.GetCultureInfo( CultureInfo.CurrentCulture.Name ),
													FlowDirection.LeftToRight ,
													new Typeface( Application.Current.MainWindow.FontFamily.Source ) ,
													Application.Current.MainWindow.FontSize ,
													new SolidColorBrush( Colors.Black ) ) ;
				// If the title plus "(3/10)" plus the checkmark width is wider than the page, the
				// label drops the title and parentheses and becomes just "3/10".
				if ( formatted.Width + checkBoxMinWidth > pageData.PageArea.Width )
				{
					numString = string.Format( "{0}/{1}" , index + 1 , this.pageList.Count );
					pageData.CheckBoxContent = numString;
				}
				else
				{
					pageData.CheckBoxContent = TitleString + numString;
				}
				++index;
			}
		}

		/// <summary>
		/// サムネイル表示の場合のページズーム
		/// </summary>
		private void SetPageZoom()
		{
			// Only the percent modes set a value here. Any other mode leaves paperZoom as it was,
			// and the calculator's result then decides it.
			switch ( this.viewZoomMode )
			{
				case PageViewZoomMode.Percent25:
					this.paperZoom = 0.25d;
					break;
				case PageViewZoomMode.Percent50:
					this.paperZoom = 0.5d;
					break;
				case PageViewZoomMode.Percent75:
					this.paperZoom = 0.75d;
					break;
				case PageViewZoomMode.Percent100:
					this.paperZoom = 1.0d;
					break;
				case PageViewZoomMode.Percent150:
					this.paperZoom = 1.5d;
					break;
				case PageViewZoomMode.Percent200:
					this.paperZoom = 2.0d;
					break;
			}
		}

		/// <summary>
		/// The new count goes only to the layout. The method itself adds no PageData to pageList.
		/// </summary>
		public void SetPageCount( int newPageCount )
		{
			this.UpdatePageData( newPageCount );
		}

		public void SetViewZoomMode( PageViewZoomMode pageViewZoomMode )
		{
			// An unchanged mode returns early, so there is no relayout and no ViewZoomMode event.
			if ( this.viewZoomMode == pageViewZoomMode )
			{
				return;
			}
			ViewZoomMode = pageViewZoomMode;
		}

		public void SetMainCanvasSize( Size mainCanvas )
		{
			this.mainCanvasSize = mainCanvas;
			this.UpdatePageData( this.pageList.Count );
		}

		/// <summary>
		/// Unlike the ViewZoomMode setter, this writes the fields directly, so no PropertyChanged
		/// is raised even if the zoom mode changes.
		/// </summary>
		public void SetPageInformation( int newPageCount , PageViewZoomMode viewZoomMode , Size mainCanvas , bool isLandscape )
		{
			this.viewZoomMode = viewZoomMode;
			SetPageZoom();
			this.mainCanvasSize = mainCanvas;
			this.isLandscape = isLandscape;
			this.UpdatePageData( newPageCount );
		}

		/// <summary>
		/// The size is derived from the last page's area alone, plus fixed margins. An empty list
		/// gives 0 by 0.
		/// </summary>
		public Size GetCanvasSizeFromPagePosition()
		{
			Size retVal = new Size( 0.0 , 0.0 );
			if ( this.PageList.Count > 0 )
			{
				// Viewを新しく作成することにより、縮小後の状態になるため、
				// 倍率を掛けると補正されてしまう
				//2010.08.18 ここから
				Rect lastPageArea = this.PageList[ this.PageList.Count - 1 ].PageArea;
				retVal.Height = lastPageArea.Bottom + 50;

				// For example, with a last page 200 wide and rows = 2, the width is 200*2 + 30*1 +
				// 100 = 530, and the height is that page's Bottom + 50.
				double calcWidth = ( lastPageArea.Width * rows + 30 * ( rows - 1 ) );
				calcWidth += 100;
				retVal.Width = calcWidth;
				//2010.08.18 ここまで
			}
			return retVal;
		}

		public bool RemovePage( int pageNumber )
		{
			// A single page is never removed, and false tells the caller so. The remaining pages
			// keep their old areas and labels until the next update.
			if ( this.pageList.Count <= 1 )
			{
				return false;
			}
			this.pageList.RemoveAt( pageNumber );
			return true;
		}

		public void InsertPage()
		{
			this.UpdatePageData( this.pageList.Count + 1 );
		}

		public int HitTest( Point point )
		{
			// The first page whose area contains the point wins; the edges count as inside.
			// Returns -1 when the point is on no page.
			for ( int i = 0 ; i < this.pageList.Count ; ++i )
			{
				PageData pageData = this.PageList[ i ];
				if ( point.X < pageData.PageArea.Left )
				{
					continue;
				}
				if ( point.X > pageData.PageArea.Right )
				{
					continue;
				}
				if ( point.Y < pageData.PageArea.Top )
				{
					continue;
				}
				if ( point.Y > pageData.PageArea.Bottom )
				{
					continue;
				}
				return i;
			}
			return -1;
		}

        /// <summary>
        /// PageDataのPrint値がtrueである要素の存在をチェックする
        /// </summary>
        /// <returns>存在の有無（存在する場合はtrue、そうでない場合false）</returns>
        public bool IsPrintPageExists()
        {
            // This stops at the first page marked for printing. An empty list gives false.
            foreach (PageData data in pageList)
            {
                if (data.Print == true)
                {
                    return true;
                }
            }

            return false;
        }

		#region INotifyPropertyChanged メンバ

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Unlike PageData, this event starts out null, so it is raised only when a handler is
		/// attached.
		/// </summary>
		protected void OnPropertyChanged( string name )
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if ( handler != null )
			{
				PropertyChanged( this , new PropertyChangedEventArgs( name ) );
			}
		}

		#endregion
	}
}
