using System;
using System.Collections.Generic;
using System.Windows;

namespace TalvoNo.Editor
{
    /// <summary>
    /// Converts between view, page and print coordinates. Print coordinates run down the pages
    /// without a break: page n covers Y from n * editorial height to (n + 1) * editorial height,
    /// and X is the same as on the page.
    /// </summary>
    static class PositionConverter
    {
        /// <summary>
        /// A point on one page.
        /// </summary>
        public class PagePositionPoint
        {
            /// <summary>
            /// ページ番号
            /// </summary>
            public int PageNumber;

            /// <summary>
            /// ページ内の座標
            /// </summary>
            public Point PagePoint;
        }

        /// <summary>
        /// The piece of a print rectangle that lies on one page.
        /// </summary>
        public class PagePositionRect
        {
            /// <summary>
            /// ページ番号
            /// </summary>
            public int PageNumber;

            /// <summary>
            /// ページ内の矩形
            /// </summary>
            public Rect ClipRect;
        }

        /// <summary>
        /// Finds the page under a view point and the point on it, in view units from the page
        /// area's top left. pageAreas are in page order, line to a row. A point outside the pages
        /// is taken to the nearest page edge; in the blank between two pages it goes to the page
        /// before (above or left) when isAdjustUpper, else to the page after.
        /// </summary>
        /// <param name="pageAreas">ページごとの編集領域（ビュー座標）</param>
        /// <param name="viewPoint">ビュー座標</param>
        /// <param name="line">1段のページ数</param>
        /// <param name="isAdjustUpper">true:前のページへ寄せる false:後のページへ寄せる</param>
        /// <returns>ページ位置</returns>
        public static PagePositionPoint ConvertViewToPagePoint(Rect[] pageAreas, Point viewPoint, int line, bool isAdjustUpper)
        {
            List<double> lefts = new List<double>();
            List<double> rights = new List<double>();
            for (int i = 0; i < line && i < pageAreas.Length; i++)
            {
                lefts.Add(pageAreas[i].Left);
                rights.Add(pageAreas[i].Right);
            }
            List<double> tops = new List<double>();
            List<double> bottoms = new List<double>();
            for (int i = 0; i < pageAreas.Length; i += line)
            {
                tops.Add(pageAreas[i].Top);
                bottoms.Add(pageAreas[i].Bottom);
            }
            int column = FindIndex(viewPoint.X, lefts, rights, isAdjustUpper);
            int row = FindIndex(viewPoint.Y, tops, bottoms, isAdjustUpper);

            PagePositionPoint result = new PagePositionPoint();
            result.PageNumber = Math.Min(row * line + column, pageAreas.Length - 1);
            Rect area = pageAreas[result.PageNumber];
            result.PagePoint.X = Math.Min(Math.Max(viewPoint.X, area.Left), area.Right) - area.Left;
            result.PagePoint.Y = Math.Min(Math.Max(viewPoint.Y, area.Top), area.Bottom) - area.Top;
            return result;
        }

        /// <summary>
        /// Converts a view point to a print point.
        /// </summary>
        /// <param name="pageAreas">ページごとの編集領域（ビュー座標）</param>
        /// <param name="viewPoint">ビュー座標</param>
        /// <param name="line">1段のページ数</param>
        /// <param name="viewZoom">ビューのズーム率</param>
        /// <param name="isAdjustUpper">true:前のページへ寄せる false:後のページへ寄せる</param>
        /// <param name="editorialSize">編集サイズ</param>
        /// <returns>印刷座標</returns>
        public static Point ConvertViewToPrintPoint(Rect[] pageAreas, Point viewPoint, int line, double viewZoom, bool isAdjustUpper, Size editorialSize)
        {
            return ConvertPageToPrintPoint(editorialSize, ConvertViewToPagePoint(pageAreas, viewPoint, line, isAdjustUpper), viewZoom);
        }

        /// <summary>
        /// Converts a page point, scaled by zoom, to a print point.
        /// </summary>
        /// <param name="editorialSize">編集サイズ</param>
        /// <param name="pagePosition">ページ位置</param>
        /// <param name="zoom">ページ座標のズーム率</param>
        /// <returns>印刷座標</returns>
        public static Point ConvertPageToPrintPoint(Size editorialSize, PagePositionPoint pagePosition, double zoom)
        {
            return new Point(pagePosition.PagePoint.X / zoom, (pagePosition.PageNumber * editorialSize.Height) + (pagePosition.PagePoint.Y / zoom));
        }

        /// <summary>
        /// Cuts a print rectangle into its piece on each page it crosses, in page order; there is
        /// always at least one piece.
        /// </summary>
        /// <param name="editorialSize">編集サイズ</param>
        /// <param name="printRect">印刷座標の矩形</param>
        /// <returns>ページごとの矩形</returns>
        public static PagePositionRect[] ConvertPrintToPageRect(Size editorialSize, Rect printRect)
        {
            List<PagePositionRect> result = new List<PagePositionRect>();
            int pageNumber = (int)(printRect.Top / editorialSize.Height);
            double top = printRect.Top;
            do
            {
                // Each next piece starts at the top of the next page.
                double pageTop = pageNumber * editorialSize.Height;
                double bottom = Math.Min(printRect.Bottom, pageTop + editorialSize.Height);
                PagePositionRect piece = new PagePositionRect();
                piece.PageNumber = pageNumber;
                piece.ClipRect = new Rect(printRect.Left, top - pageTop, printRect.Width, bottom - top);
                result.Add(piece);
                top = bottom;
                pageNumber++;
            } while (top < printRect.Bottom);
            return result.ToArray();
        }

        /// <summary>
        /// Returns the index of the span [starts, ends] that holds value; a value between two
        /// spans goes to the one before when isAdjustUpper, else to the one after.
        /// </summary>
        private static int FindIndex(double value, List<double> starts, List<double> ends, bool isAdjustUpper)
        {
            for (int i = 0; i < starts.Count; i++)
            {
                if (value <= ends[i])
                {
                    if (value < starts[i] && isAdjustUpper && i > 0)
                    {
                        return i - 1;
                    }
                    return i;
                }
            }
            return starts.Count - 1;
        }
    }
}
