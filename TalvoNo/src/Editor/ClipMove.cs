/*
 * Moves a set of selected clips together by a pointer or arrow-key offset. The constructor stores
 * each clip's starting top-left in a parallel list, sets the vertical range from the page count
 * (doubled when pasting) and builds one bounding rectangle around every clip. Each MoveClips call
 * takes the offset from the start point, clamps it against that rectangle and the range, and adds
 * it to every stored origin, so offsets never accumulate between calls. Text clips are then kept
 * off page bottoms, and each control is refreshed.
 */
namespace TalvoNo.Editor
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// Clip移動管理クラス
	/// </summary>
	internal class ClipMove
	{
		/// <summary>
		/// ページ数
		/// </summary>
		private int pageCount;

		/// <summary>
		/// 移動Clip
		/// </summary>
		private List<ClipData> selectedClipList = new List<ClipData>();

		/// <summary>
		/// 移動開始印刷座標
		/// </summary>
		private Point startPrintPoint = new Point(-1, -1);

		/// <summary>
		/// 移動範囲
		/// </summary>
		private Size clipMoveSize = new Size(0, 0);

		/// <summary>
		/// 複数Clip用枠
		/// </summary>
		private Rect clipRect = new Rect(0, 0, 0, 0);


		/// <summary>
		/// 初期Clip座標
		/// </summary>
		private List<Point> clipLeftTop = new List<Point>();

		/// <summary>
		/// ページサイズ
		/// </summary>
		private Size pageEditSize = new Size(0, 0);


		/// <summary>
		/// Initializes a new instance of the <see cref="ClipMove"/> class.
		/// </summary>
		/// <param name="canvasPrintPoint">Startポイント</param>
		/// <param name="clipList">選択Clip</param>
		/// <param name="editSize">ページサイズ</param>
		/// <param name="page">ページ数</param>
		/// <param name="isPaste">貼り付けフラグ</param>
		public ClipMove(Point canvasPrintPoint, List<ClipData> clipList, Size editSize, int page, bool isPaste)
		{
			// 引数の取得
			this.startPrintPoint = canvasPrintPoint;
			// The list is held by reference, and clipLeftTop is filled in the same order, so
			// MoveClips pairs the two lists by index.
			this.selectedClipList = clipList;
			this.pageCount = page;
			this.pageEditSize = editSize;

			// 移動範囲の設定（横）
			this.clipMoveSize.Width = editSize.Width;

			// 貼り付け時は縦２倍
			if (isPaste)
			{
				// With 3 pages and height 1000, pasting allows a range of 6000; otherwise the
				// range is 3999, one page beyond the last.
				this.clipMoveSize.Height = editSize.Height * (this.pageCount * 2);
			}
			else
			{
				this.clipMoveSize.Height = (editSize.Height * (this.pageCount + 1)) - 1;
			}

			// The accumulators start at opposite extremes. left collects the smallest X, right the
			// smallest top Y, top the largest right X and bottom the largest bottom Y, so the Rect
			// below spans from (left, right) to (top, bottom).
			double left = this.clipMoveSize.Width;
			double top = 0;
			double right = this.clipMoveSize.Height;
			double bottom = 0;

			// 移動対象選択部分の座標と移動範囲
			foreach (ClipData clip in this.selectedClipList)
			{
				// Clipの印刷座標を取得
				this.clipLeftTop.Add(clip.PageLeftTop);

				// Clipの右下印刷座標
				Point clipRightBottom = new Point(clip.PageLeftTop.X + (clip.EditedData.EditedSize.Width * clip.EditedData.ClipZoom), clip.PageLeftTop.Y + (clip.EditedData.EditedSize.Height * clip.EditedData.ClipZoom));

				// Clip座標左
				if (clip.PageLeftTop.X < left)
				{
					left = clip.PageLeftTop.X;
				}

				// Clip座標上
				if (clip.PageLeftTop.Y < right)
				{
					right = clip.PageLeftTop.Y;
				}

				// Clip座標右
				if (clipRightBottom.X > top)
				{
					top = clipRightBottom.X;
				}

				// Clip座標下
				if (clipRightBottom.Y > bottom)
				{
					bottom = clipRightBottom.Y;
				}
			}

			// Clip移動枠の設定
			this.clipRect = new Rect(new Point(left, right), new Point(top, bottom));
		}

		/// <summary>
		/// Clip移動
		/// </summary>
		/// <param name="printPoint">移動後印刷座標</param>
		/// <param name="arrowKey">矢印キー情報</param>
		public void MoveClips(Point printPoint, Key arrowKey)
		{
			// 移動前と印刷座標が同じ場合は終了
			if (this.startPrintPoint == printPoint)
			{
				return;
			}

			// 移動前と座標の差
			if (printPoint.Y > this.clipMoveSize.Height)
			{
				// A pointer below the range is pulled back to its last row before the offset is
				// taken.
				printPoint.Y = this.clipMoveSize.Height - 1;
			}

			double offsetx = printPoint.X - this.startPrintPoint.X;
			double offsety = printPoint.Y - this.startPrintPoint.Y;

			// Offsets are clamped so the bounding rectangle cannot cross X 0 or the range width,
			// nor Y 0 or one row short of the range height; e.g. Left 30 with offsetx −50 becomes
			// −30.
			if (offsetx < 0)
			{
				if (Math.Abs(offsetx) > this.clipRect.Left)
				{
					offsetx = 0 - this.clipRect.Left;
				}
			}
			else
			{
				if (offsetx > 0)
				{
					if (offsetx > this.clipMoveSize.Width - this.clipRect.Right)
					{
						offsetx = this.clipMoveSize.Width - this.clipRect.Right;
					}
				}
			}

			if (offsety < 0)
			{
				if (Math.Abs(offsety) > this.clipRect.Top)
				{
					offsety = 0 - this.clipRect.Top;
				}
			}
			else
			{
				if (offsety > 0)
				{
					if (offsety > (this.clipMoveSize.Height - this.clipRect.Bottom - 1))
					{
						offsety = this.clipMoveSize.Height - this.clipRect.Bottom - 1;
					}
				}
			}

			// Clip移動
			for (int loop = 0; loop < this.selectedClipList.Count; loop++)
			{
				// Clip
				ClipData clip = this.selectedClipList[loop];

				// Each new position is the clip's original top-left plus the total offset, and the
				// page number follows from the new Y.
				clip.PageLeftTop = new Point(this.clipLeftTop[loop].X + offsetx, this.clipLeftTop[loop].Y + offsety);
				clip.PageNumber = (int)(clip.PageLeftTop.Y / this.pageEditSize.Height);

				// テキストの場合はページ内に格納する
				if (clip.GetClipType() == ClipTypes.Text)
				{
					// Only text clips are kept inside a page; image clips may straddle page
					// boundaries.
					this.adjustTextPosition(clip, arrowKey);
				}

				// コントロール再設定
				clip.SetClipControlData(this.pageEditSize);
			}
		}

		/// <summary>
		/// テキストClipの移動位置調整
		/// </summary>
		/// <param name="clipData">テキストData</param>
		/// <param name="arrowKey">矢印キー</param>
		private void adjustTextPosition(ClipData clipData, Key arrowKey)
		{
			// テキストClipの表示位置算出
			double textY = clipData.PageLeftTop.Y;
			// The text bottom uses the unscaled edited size, and the page bottom is that page's
			// last pixel row; e.g. height 1000 on page 1 gives 1999.
			double textBottom = textY + clipData.EditedData.EditedSize.Height;

			// 現在のページ下部
			double bottom = this.pageEditSize.Height * (clipData.PageNumber + 1) - 1;

			// ページ範囲内に収まっている場合は何もしない
			if (bottom >= textBottom)
			{
				// Past this point the text crosses its page bottom. Down sends it to the top of
				// the next page, Up places its bottom on the current page's last row, and any
				// other key picks the side that holds more of it.
				return;
			}

			// 矢印キーによって移動位置が変わる
			if (arrowKey == Key.Down)
			{
				// 下矢印は下のページへ移動
				clipData.PageNumber = clipData.PageNumber + 1;

				// 左上位置を更新（Y座標）
				clipData.PageLeftTop = new Point(clipData.PageLeftTop.X, this.pageEditSize.Height * clipData.PageNumber);
			}
			else if (arrowKey == Key.Up)
			{
				// 上矢印は現在のページ内に収める

				// 左上位置を更新（Y座標）
				clipData.PageLeftTop = new Point(clipData.PageLeftTop.X, (this.pageEditSize.Height * (clipData.PageNumber + 1)) - (clipData.EditedData.EditedSize.Height + 1));
			}
			else
			{
				// 上部と下部のクリップ可視領域面積
				double topHide = bottom - textY;
				// topHide is the part above the page bottom and bottomHide the part below; e.g. Y
				// 1900, height 200 and bottom 1999 give 99 and 101, so the clip moves to the next
				// page's top at 2000.
				double bottomHide = textBottom - bottom;

				// 画面外に出た箇所が多い方のページに寄せる
				if (topHide >= bottomHide)
				{
					// 現在のページで治める位置に移動
					clipData.PageLeftTop = new Point(clipData.PageLeftTop.X, bottom - clipData.EditedData.EditedSize.Height);
				}
				else
				{
					// 次ページ側に移動
					clipData.PageNumber = clipData.PageNumber + 1;

					// Y座標更新
					clipData.PageLeftTop = new Point(clipData.PageLeftTop.X, this.pageEditSize.Height * clipData.PageNumber);
				}
			}
		}
	}
}
