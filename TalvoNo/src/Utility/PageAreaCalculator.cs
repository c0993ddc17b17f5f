using System;
using System.Windows;
using System.Printing;

namespace TalvoNo.Utility
{
	/// <summary>
	/// Lays out the pages of a page list in the view. A page is the printer's paper (1/96 inch,
	/// turned for landscape) times the zoom; pages run left to right, a fixed number across a row
	/// for each zoom mode, and the rows are centred in the canvas but kept inside the view margins.
	/// </summary>
	internal sealed class PageAreaCalculator
	{
		/// <summary>
		/// Pages across a row in thumbnail view.
		/// </summary>
		private const int ThumbnailColumns = 4;

		private PageDataCollection pageList;
		private int pageCount;
		private Size paperSize;

		#region Direction
		private bool direction;
		/// <summary>
		/// True for landscape, where the paper's width and height are swapped.
		/// </summary>
		public bool Direction
		{
			get { return this.direction; }
			set { this.direction = value; }
		}
		#endregion
		#region PaperZoom
		private double paperZoom;
		/// <summary>
		/// The zoom of the last layout: the given one for the percent modes, else the fitted one.
		/// </summary>
		public double PaperZoom
		{
			get { return this.paperZoom; }
		}
		#endregion

		/// <summary>
		/// Uses the paper size of the current print ticket, the size the preview and editor print on.
		/// </summary>
		public PageAreaCalculator( PageDataCollection pageList , int pageCount , double paperZoom )
			: this( pageList , pageCount , paperZoom , GetPrinterPaperSize() )
		{
		}

		/// <param name="paperSize">The paper in portrait, in 1/96 inch.</param>
		internal PageAreaCalculator( PageDataCollection pageList , int pageCount , double paperZoom , Size paperSize )
		{
			this.pageList = pageList;
			this.pageCount = pageCount;
			this.paperZoom = paperZoom;
			this.paperSize = paperSize;
		}

		/// <summary>
		/// Makes the page list hold pageCount pages (added or removed at the end) and sets each
		/// page's PageArea and EditorialArea (the same paper rectangle).
		/// </summary>
		/// <returns>The number of pages across a row.</returns>
		public int GetPageInformationList( Size mainCanvasSize , PageViewZoomMode pageViewZoomMode )
		{
			Size paper = this.direction ? new Size( this.paperSize.Height , this.paperSize.Width ) : this.paperSize;
			int columns = 1;
			if ( pageViewZoomMode == PageViewZoomMode.TwoPages )
			{
				columns = 2;
			}
			else if ( pageViewZoomMode == PageViewZoomMode.Thumbnail )
			{
				columns = ThumbnailColumns;
			}

			// The fit modes share the room inside the view margins: the row fits the width, and for
			// the whole page and two pages the page fits the height too.
			double widthZoom = ( mainCanvasSize.Width - ViewMarginDefinition.ViewLeftMargin - ViewMarginDefinition.ViewRightMargin
								- ViewMarginDefinition.PageBlankWidth * ( columns - 1 ) ) / ( paper.Width * columns );
			double heightZoom = ( mainCanvasSize.Height - ViewMarginDefinition.ViewTopMargin - ViewMarginDefinition.ViewBottomMargin ) / paper.Height;
			switch ( pageViewZoomMode )
			{
				case PageViewZoomMode.PageWidth:
				case PageViewZoomMode.Thumbnail:
					this.paperZoom = Math.Max( 0.0 , widthZoom );
					break;
				case PageViewZoomMode.PageWhole:
				case PageViewZoomMode.TwoPages:
					// A canvas smaller than the margins (0 x 0 before the window is measured) gives
					// zoom 0, since a Rect takes no negative size.
					this.paperZoom = Math.Max( 0.0 , Math.Min( widthZoom , heightZoom ) );
					break;
			}

			while ( this.pageList.Count < this.pageCount )
			{
				this.pageList.Add( new PageData() );
			}
			while ( this.pageList.Count > this.pageCount )
			{
				this.pageList.RemoveAt( this.pageList.Count - 1 );
			}

			double pageWidth = paper.Width * this.paperZoom;
			double pageHeight = paper.Height * this.paperZoom;
			// The left edge depends only on the mode, so a layout with one page more (EditManager)
			// puts the existing pages at the same places.
			double left = Math.Max( ViewMarginDefinition.ViewLeftMargin ,
							( mainCanvasSize.Width - pageWidth * columns - ViewMarginDefinition.PageBlankWidth * ( columns - 1 ) ) / 2 );
			for ( int i = 0 ; i < this.pageList.Count ; ++i )
			{
				Rect area = new Rect( left + ( pageWidth + ViewMarginDefinition.PageBlankWidth ) * ( i % columns ) ,
							ViewMarginDefinition.ViewTopMargin + ( pageHeight + ViewMarginDefinition.PageBlankHeight ) * ( i / columns ) ,
							pageWidth , pageHeight );
				this.pageList[ i ].PageArea = area;
				this.pageList[ i ].EditorialArea = area;
			}
			return columns;
		}

		private static Size GetPrinterPaperSize()
		{
			PageMediaSize mediaSize = PrinterConfigurator.GetPrinterInformation().SettingPrintTicket.PageMediaSize;
			return new Size( mediaSize.Width.Value , mediaSize.Height.Value );
		}
	}
}
