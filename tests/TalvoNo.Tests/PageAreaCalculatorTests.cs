/*
 * Lays out six pages on 800 x 1000 paper in each zoom mode and checks the zoom, the first page's
 * place and size, and the sixth page's corner. It also checks that the page list is grown or cut
 * to the page count while keeping its first item. The expected numbers assume view margins of 50
 * left and right, 30 top and 50 bottom, and blanks of 30 across and 50 down between pages.
 */
using System.Windows;
using TalvoNo.Utility;
using Xunit;

namespace TalvoNo.Tests
{
    public class PageAreaCalculatorTests
    {
        // Six pages on paper 800 x 1000 (portrait); a 1000 x 700 canvas leaves 900 x 620 inside the view
        // margins. lastLeft/lastTop are those of the sixth page.
        [Theory]
        [InlineData((int)PageViewZoomMode.Percent50, false, 0.5, 1000, 700, 1, 0.5, 300, 300, 2780)]
        [InlineData((int)PageViewZoomMode.Percent200, false, 2.0, 1000, 700, 1, 2.0, 50, 50, 10280)]
        [InlineData((int)PageViewZoomMode.PageWidth, false, 0, 1000, 700, 1, 1.125, 50, 50, 5905)]
        [InlineData((int)PageViewZoomMode.PageWhole, false, 0, 1000, 700, 1, 0.62, 252, 252, 3380)]
        [InlineData((int)PageViewZoomMode.PageWhole, false, 0, 0, 0, 1, 0, 50, 50, 280)]
        [InlineData((int)PageViewZoomMode.TwoPages, false, 0, 2000, 700, 2, 0.62, 489, 1015, 1370)]
        [InlineData((int)PageViewZoomMode.TwoPages, true, 0, 1000, 700, 2, 0.435, 50, 515, 826)]
        [InlineData((int)PageViewZoomMode.Thumbnail, false, 0, 1000, 700, 4, 0.253125, 50, 282.5, 333.125)]
        public void LaysOutPagesForZoomMode(int mode, bool landscape, double zoom, double canvasWidth,
            double canvasHeight, int columns, double expectedZoom, double firstLeft, double lastLeft, double lastTop)
        {
            PageDataCollection pages = new PageDataCollection();
            // The internal constructor takes the paper size directly, so no print ticket is read.
            PageAreaCalculator calculator = new PageAreaCalculator(pages, 6, zoom, new Size(800, 1000));
            calculator.Direction = landscape;

            Assert.Equal(columns, calculator.GetPageInformationList(new Size(canvasWidth, canvasHeight), (PageViewZoomMode)mode));
            // For TwoPages on the 2000 x 700 canvas, the width allows (2000 - 100 - 30) / 1600 =
            // 1.16875 and the height 620 / 1000 = 0.62, so 0.62 is used. The percent modes keep
            // the zoom that was passed in.
            Assert.Equal(expectedZoom, calculator.PaperZoom, 6);
            Rect first = pages[0].PageArea;
            Assert.Equal(firstLeft, first.Left, 6);
            Assert.Equal(30, first.Top, 6);
            Assert.Equal((landscape ? 1000 : 800) * expectedZoom, first.Width, 6);
            Assert.Equal((landscape ? 800 : 1000) * expectedZoom, first.Height, 6);
            Assert.Equal(first, pages[0].EditorialArea);
            // The sixth page is index 5; with two across it sits in column 1, row 2. For landscape
            // TwoPages its left is 50 + 435 + 30 = 515 and its top is 30 + (348 + 50) * 2 = 826.
            Assert.Equal(lastLeft, pages[5].PageArea.Left, 6);
            Assert.Equal(lastTop, pages[5].PageArea.Top, 6);
        }

        // PageManager.InsertPage and SetPageCount lay out a count other than the list holds.
        [Theory]
        [InlineData(2, 3)]
        [InlineData(3, 1)]
        public void MatchesPageListToPageCount(int listCount, int pageCount)
        {
            PageDataCollection pages = new PageDataCollection();
            for (int i = 0; i < listCount; i++)
            {
                pages.Add(new PageData());
            }
            // Holding the first page before the call lets Assert.Same show that existing pages are
            // kept rather than rebuilt.
            PageData first = pages[0];

            new PageAreaCalculator(pages, pageCount, 1.0, new Size(800, 1000))
                .GetPageInformationList(new Size(1000, 700), PageViewZoomMode.Percent100);

            Assert.Equal(pageCount, pages.Count);
            Assert.Same(first, pages[0]);
            // At zoom 1.0 each row steps down 1000 of page plus 50 of blank from the top margin of
            // 30.
            Assert.Equal(30 + 1050 * (pageCount - 1), pages[pageCount - 1].PageArea.Top);
        }
    }
}
