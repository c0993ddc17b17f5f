using System.Windows;
using TalvoNo.Editor;
using Xunit;

namespace TalvoNo.Tests
{
    public class PositionConverterTests
    {
        // Three 100x200 page areas, two to a row, 30 apart across and 50 apart down.
        static readonly Rect[] Pages = { new Rect(0, 0, 100, 200), new Rect(130, 0, 100, 200), new Rect(0, 250, 100, 200) };

        [Theory]
        [InlineData(140, 20, true, 1, 10, 20)]     // on a page
        [InlineData(50, 220, true, 0, 50, 200)]    // blank between rows: page above, at its bottom
        [InlineData(50, 220, false, 2, 50, 0)]     // blank between rows: page below, at its top
        [InlineData(200, 300, true, 2, 100, 50)]   // no page there in the last row: last page
        public void ViewPointGoesToItsPage(double x, double y, bool upper, int page, double pageX, double pageY)
        {
            PositionConverter.PagePositionPoint p = PositionConverter.ConvertViewToPagePoint(Pages, new Point(x, y), 2, upper);
            Assert.Equal(page, p.PageNumber);
            Assert.Equal(new Point(pageX, pageY), p.PagePoint);
        }

        [Fact]
        public void PagePointGoesDownThePages()
        {
            PositionConverter.PagePositionPoint p = new PositionConverter.PagePositionPoint { PageNumber = 2, PagePoint = new Point(40, 60) };
            Assert.Equal(new Point(20, 1030), PositionConverter.ConvertPageToPrintPoint(new Size(300, 500), p, 2));
        }

        [Theory]
        [InlineData(400, 300, 2)]   // crosses the break at 500
        [InlineData(400, 100, 1)]   // ends on the break: no empty piece on the next page
        public void PrintRectIsCutAtPageBreaks(double top, double height, int pieces)
        {
            PositionConverter.PagePositionRect[] r = PositionConverter.ConvertPrintToPageRect(new Size(300, 500), new Rect(10, top, 50, height));
            Assert.Equal(pieces, r.Length);
            Assert.Equal(new Rect(10, 400, 50, 100), r[0].ClipRect);
            Assert.Equal(0, r[0].PageNumber);
            if (pieces == 2)
            {
                Assert.Equal(new Rect(10, 0, 50, 200), r[1].ClipRect);
                Assert.Equal(1, r[1].PageNumber);
            }
        }
    }
}
