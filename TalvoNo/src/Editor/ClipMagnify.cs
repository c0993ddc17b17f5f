/*
 * Resizes one clip while one of its four corner grips is dragged. The constructor records the
 * press point, the clip's current scaled rectangle, the dragged corner as the reference point and
 * the page column and row the drag starts in, then computes the allowed zoom range once. Each
 * MagnifyClip call converts the pointer to page coordinates, pins it to the starting page's column
 * and row, measures the offset from the reference corner and dispatches by clip type. Image clips
 * get one uniform zoom factor with the opposite corner pinned, while text clips get their edges
 * moved and their stored size rewritten. Both paths end by pushing the new geometry to the clip's
 * control.
 */
namespace TalvoNo.Editor
{
	using System;
	using System.Linq;
	using System.Windows;

	/// <summary>
	/// Clip変倍管理クラス
	/// </summary>
	internal class ClipMagnify
	{
		/// <summary>
		/// 座標位置列挙型
		/// </summary>
		internal enum PointPosition
		{
			/// <summary>Editor内範囲指定</summary>
			InPage,

			/// <summary>左側</summary>
			Left,

			/// <summary>上部</summary>
			Top,

			/// <summary>右側</summary>
			Right,

			/// <summary>下部</summary>
			Bottom
		}

		/// <summary>
		/// 変倍Clipデータ
		/// </summary>
		private ClipData activeClip;

		/// <summary>
		/// 基準印刷座標
		/// </summary>
		private Point startPrintPoint;

		/// <summary>
		/// 複数Clip用基準座標
		/// </summary>
		private Point startPoint;

		/// <summary>
		/// 編集領域サイズ
		/// </summary>
		private Size editorialSize;

		/// <summary>
		/// 変倍操作グリップ
		/// </summary>
		private GripTypes gripType;

		/// <summary>
		/// 複数Clip用枠
		/// </summary>
		private Rect clipRect;

		/// <summary>
		/// 最小倍率
		/// </summary>
		private double minZoom;

		/// <summary>
		/// 最大倍率
		/// </summary>
		private double maxZoom;

		/// <summary>
		/// 開始ページ
		/// </summary>
		private int startPageIndex = 0;

		/// <summary>
		/// Editor列数
		/// </summary>
		private int line = 0;

		/// <summary>
		/// 基準列
		/// </summary>
		private int startColumn = 0;

		/// <summary>
		/// 基準step
		/// </summary>
		private int startStep = 0;

		/// <summary>
		/// ポイント位置（幅）
		/// </summary>
		private PointPosition posWidth;

		/// <summary>
		/// ポイント位置（高さ）
		/// </summary>
		private PointPosition posHeight;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClipMagnify"/> class.
		/// </summary>
		/// <param name="canvasPoint">キャンバス座標</param>
		/// <param name="clipData">変倍対象Clip</param>
		/// <param name="editSize">ページサイズ</param>
		/// <param name="type">変倍タイプ</param>
		/// <param name="line">Editor列数</param>
		public ClipMagnify(Point canvasPoint, ClipData clipData, Size editSize, GripTypes type, int line)
		{
			// 引数取得
			this.activeClip = clipData;
			this.editorialSize = editSize;
			this.gripType = type;
			this.startPageIndex = (int)(canvasPoint.Y / this.editorialSize.Height);
			this.line = line;
			this.startColumn = this.startPageIndex % this.line;
			this.startStep = this.startPageIndex / this.line;

			// 基準座標の保存
			this.startPrintPoint = canvasPoint;

			// 移動対象の情報取得
			Point lefttop = this.activeClip.PageLeftTop;
			// The displayed extent is the edited size scaled by ClipZoom, so a 200×100 clip at
			// zoom 1.5 starting at (10,20) ends at (310,170); this rectangle stays fixed for the
			// whole drag and every later offset and limit is measured against it.
			Point rightbottom = new Point(lefttop.X + (this.activeClip.EditedData.EditedSize.Width * this.activeClip.EditedData.ClipZoom), lefttop.Y + (this.activeClip.EditedData.EditedSize.Height * this.activeClip.EditedData.ClipZoom));

			// Clip範囲を取得
			this.clipRect = new Rect(lefttop, rightbottom);

			// Grip位置に応じて値を設定
			switch (type)
			{
				// 左上
				case GripTypes.ZoomLeftTop:
					// startPoint is the corner under the dragged grip, and MagnifyClip subtracts
					// it from the pointer, so the offset is how far that corner has moved.
					this.startPoint = this.clipRect.TopLeft;
					break;

				// 右上
				case GripTypes.ZoomRightTop:
					this.startPoint = this.clipRect.TopRight;
					break;

				// 左下
				case GripTypes.ZoomLeftBottom:
					this.startPoint = this.clipRect.BottomLeft;
					break;

				// 右下
				case GripTypes.ZoomRightBottom:
					this.startPoint = this.clipRect.BottomRight;
					break;

				// ここは来ない
				default:
					// Any other grip type falls back to the pressed canvas point as the reference.
					this.startPoint = canvasPoint;
					break;
			}

			// 最小・最大変倍率を取得
			this.SetZoomValue();
		}

		/// <summary>
		/// Clip倍率変更
		/// </summary>
		/// <param name="pagePosition">Pageポイント</param>
		public void MagnifyClip(PositionConverter.PagePositionPoint pagePosition)
		{
			// 印刷ポイント取得
			Point printPoint = PositionConverter.ConvertPageToPrintPoint(this.editorialSize, pagePosition, 1);

			// 操作前と座標が同じ場合は何もしない
			if (this.startPrintPoint == printPoint)
			{
				// A pointer that has not moved since the press leaves the clip unchanged.
				return;
			}

			// Page検証（editor範囲外にならないように位置調整）
			int pageNumber = pagePosition.PageNumber;
			Point chkpoint = pagePosition.PagePoint;

			// The target page's column and row are derived the same way as in the constructor so
			// they can be compared with the starting column and step.
			int toX = pageNumber % this.line;
			int toY = pageNumber / this.line;

			this.posWidth = PointPosition.InPage;
			this.posHeight = PointPosition.InPage;

			// A pointer in a column left of the starting one is pinned to X 0, and one to the
			// right is pinned to width − 1; within the same column the page-local X is kept. The
			// edge detection below looks for exactly these pinned values.
			if (toX < this.startColumn)
			{
				chkpoint.X = 0;
			}
			else if (toX > this.startColumn)
			{
				chkpoint.X = this.editorialSize.Width - 1;
			}

			// Y is turned from page-local into canvas Y. For image clips, a pointer in an earlier
			// or later row keeps its page-local Y but is offset by the page index startPageIndex −
			// line or + line. Other clips are pinned to the first or last pixel row of the
			// starting page.
			if (this.activeClip.GetClipType() == ClipTypes.Image)
			{
				if (toY < this.startStep)
				{
					chkpoint.Y += (this.startPageIndex - this.line) * this.editorialSize.Height;
				}
				else if (toY > this.startStep)
				{
					chkpoint.Y += (this.startPageIndex + this.line) * this.editorialSize.Height;
				}
				else
				{
					chkpoint.Y += this.startPageIndex * this.editorialSize.Height;
				}
			}
			else
			{
				if (toY < this.startStep)
				{
					chkpoint.Y = this.startPageIndex * this.editorialSize.Height;
				}
				else if (toY > this.startStep)
				{
					chkpoint.Y = ((this.startPageIndex + 1) * this.editorialSize.Height) - 1;
				}
				else
				{
					chkpoint.Y += this.startPageIndex * this.editorialSize.Height;
				}
			}

			// editor内か、外か判定する
			if (chkpoint.X == 0)
			{
				this.posWidth = PointPosition.Left;
			}
			else if (chkpoint.X == this.editorialSize.Width - 1)
			{
				this.posWidth = PointPosition.Right;
			}

			if (chkpoint.Y == 0)
			{
				this.posHeight = PointPosition.Top;
			}
			else if ((int)(chkpoint.Y + 1) % (int)this.editorialSize.Height == 0)
			{
				this.posHeight = PointPosition.Bottom;
			}

			// 操作前との差分計算
			double offsetx = chkpoint.X - this.startPoint.X;
			double offsety = chkpoint.Y - this.startPoint.Y;

			// TypeによってZoom処理分ける
			if (this.activeClip.GetClipType() == ClipTypes.Text)
			{
				// テキスト変倍
				this.MagnifyTextClip(offsetx, offsety);
			}
			else
			{
				// 画像変倍
				this.MagnifyImageClip(offsetx, offsety);
			}
		}

		/// <summary>
		/// 画像Clip変倍
		/// </summary>
		/// <param name="difX">X差分値</param>
		/// <param name="difY">Y差分値</param>
		private void MagnifyImageClip(double difX, double difY)
		{
			Size edit = this.activeClip.EditedData.EditedSize;

			// For each grip, areaWidth and areaHeight are the room the clip may grow into with the
			// opposite corner fixed, and clipWidth and clipHeight are the requested size. Dragging
			// a left or top edge subtracts the offset, and a right or bottom edge adds it; e.g. a
			// top-left grip on a 300-wide rect moved 50 left asks for width 350. Bottom grips use
			// edit height × maxZoom as their height room.
			double areaWidth = 0;
			double areaHeight = 0;

			double clipWidth = 0;
			double clipHeight = 0;

			// 戻る区画
			switch (this.gripType)
			{
				// 左上グリップ操作
				case GripTypes.ZoomLeftTop:
					areaWidth = this.clipRect.Right;
					areaHeight = this.clipRect.Bottom;
					clipHeight = this.clipRect.Height - difY;
					clipWidth = this.clipRect.Width - difX;
					break;

				// 右上グリップ操作
				case GripTypes.ZoomRightTop:
					areaWidth = this.editorialSize.Width - this.clipRect.Left;
					areaHeight = this.clipRect.Bottom;
					clipHeight = this.clipRect.Height - difY;
					clipWidth = this.clipRect.Width + difX;
					break;

				// 左下グリップ操作
				case GripTypes.ZoomLeftBottom:
					areaWidth = this.clipRect.Right;
					areaHeight = edit.Height * this.maxZoom;
					clipHeight = this.clipRect.Height + difY;
					clipWidth = this.clipRect.Width - difX;
					break;

				// 右下グリップ操作
				case GripTypes.ZoomRightBottom:
					areaWidth = this.editorialSize.Width - this.clipRect.Left;
					areaHeight = edit.Height * this.maxZoom;
					clipHeight = this.clipRect.Height + difY;
					clipWidth = this.clipRect.Width + difX;
					break;

				// それ以外は想定しない
				default:
					// Other grip types leave every room and requested size at zero.
					break;
			}

			// 戻しきる座標までの値を計算
			double widthZoom = areaWidth / edit.Width;
			double heightZoom = areaHeight / edit.Height;

			// Grip移動位置からのZoom値計算
			double clipHeightZoom = clipHeight / edit.Height;
			double clipWidthZoom = clipWidth / edit.Width;

			// Zoom値の決定
			this.activeClip.EditedData.ClipZoom = this.GetClipZoom(clipWidthZoom, clipHeightZoom, widthZoom, heightZoom);

			// 算出したZoom値から編集領域での開始座標を決定する
			this.SetCLipStartPont(this.activeClip.EditedData.ClipZoom);
			
			// The page number is recomputed from the new top edge, since resizing from a top grip
			// can move the clip onto another page.
			this.activeClip.PageNumber = (int)(this.activeClip.PageLeftTop.Y / this.editorialSize.Height);

			// Clip表示を再設定
			this.activeClip.SetClipControlData(this.editorialSize);
		}

		/// <summary>
		/// テキストClip変倍
		/// </summary>
		/// <param name="difX">X差分値</param>
		/// <param name="difY">Y差分値</param>
		private void MagnifyTextClip(double difX, double difY)
		{
			// ClipのRectを作成
			Point lefttop = new Point(this.clipRect.Left, this.clipRect.Top);
			Point rightbottom = new Point(this.clipRect.Right, this.clipRect.Bottom);
			Size clipSize = new Size(this.clipRect.Width, this.clipRect.Height);

			// 範囲判定用Rect（選択ページ分に合わせて上下Yを増加させる！！）
			Rect editRange = new Rect(0, 0, this.editorialSize.Width - 1, this.editorialSize.Height - 1);
			// The bounds are one page (width − 1 by height − 1) shifted down to the clip's current
			// page, so text corners stay on that page; e.g. height 1000 on page 2 gives Top 2000
			// and Bottom 2999.
			editRange.Offset(0, this.editorialSize.Height * this.activeClip.PageNumber);

			// Grip位置ごとに座標を調整する
			switch (this.gripType)
			{
				// 左上
				case GripTypes.ZoomLeftTop:

					// Clip移動
					lefttop.X += difX;
					// Both edges of the top-left corner follow the pointer. Each is then clamped
					// to the page's left or top edge, or else pulled back so the minimum text
					// width or height is kept from the fixed right or bottom edge.
					lefttop.Y += difY;

					// 範囲チェック
					if (lefttop.X < 0)
					{
						lefttop.X = 0;
					}
					else
					{
						// 最小サイズチェック
						if (rightbottom.X - lefttop.X < ClipMinMaxInfo.minTextWidth)
						{
							// E.g. with the right edge at 300, a minimum of 50 and the left edge
							// dragged to 280, the left edge is reset to 250.
							lefttop.X = rightbottom.X - ClipMinMaxInfo.minTextWidth;
						}
					}

					if (lefttop.Y < editRange.Top)
					{
						lefttop.Y = editRange.Top;
					}
					else
					{
						// 最小サイズチェック
						if (rightbottom.Y - lefttop.Y < ClipMinMaxInfo.minTextHeight)
						{
							lefttop.Y = rightbottom.Y - ClipMinMaxInfo.minTextHeight;
						}
					}

					// Clipのサイズ取得
					clipSize = this.GetClipSize(lefttop, rightbottom);

					break;

				// 右上
				case GripTypes.ZoomRightTop:

					// Clip移動
					rightbottom.X += difX;
					lefttop.Y += difY;

					// The right edge is capped at editRange.Width (page width − 1). The top edge
					// gets the same clamp and minimum-height rule as the top-left grip.
					if (rightbottom.X > editRange.Width)
					{
						rightbottom.X = editRange.Width;
					}

					if (lefttop.Y < editRange.Top)
					{
						lefttop.Y = editRange.Top;
					}
					else
					{
						// 最小サイズチェック
						if (rightbottom.Y - lefttop.Y < ClipMinMaxInfo.minTextHeight)
						{
							lefttop.Y = rightbottom.Y - ClipMinMaxInfo.minTextHeight;
						}
					}

					// Clipのサイズ取得
					clipSize = this.GetClipSize(lefttop, rightbottom);
					break;

				// 左下
				case GripTypes.ZoomLeftBottom:

					// Clip移動
					lefttop.X += difX;
					// The left edge gets the top-left grip's rules, and the bottom edge is capped
					// at the page's last row.
					rightbottom.Y += difY;

					// 範囲チェック
					if (lefttop.X < 0)
					{
						lefttop.X = 0;
					}
					else
					{
						// 最小サイズチェック
						if (rightbottom.X - lefttop.X < ClipMinMaxInfo.minTextWidth)
						{
							lefttop.X = rightbottom.X - ClipMinMaxInfo.minTextWidth;
						}
					}

					if (rightbottom.Y > editRange.Bottom)
					{
						rightbottom.Y = editRange.Bottom;
					}

					// Clipのサイズ取得
					clipSize = this.GetClipSize(lefttop, rightbottom);
					break;

				// 右下
				case GripTypes.ZoomRightBottom:

					// Clip移動
					rightbottom.X += difX;
					// Only growth past the page's right and bottom edges is limited here, and
					// GetClipSize supplies the minimum size for shrinking against the fixed
					// top-left corner.
					rightbottom.Y += difY;

					// 範囲チェック
					if (rightbottom.X > editRange.Right)
					{
						rightbottom.X = editRange.Right;
					}

					if (rightbottom.Y > editRange.Bottom)
					{
						rightbottom.Y = editRange.Bottom;
					}

					// Clipのサイズ取得
					clipSize = this.GetClipSize(lefttop, rightbottom);
					break;

				// ほかはありえない
				default:
					break;
			}

			// Clip左上座標設定
			this.activeClip.PageLeftTop = lefttop;

			// Clip化後のサイズ
			this.activeClip.EditedData.SourceData.OriginalSize = clipSize;
			// Text clips resize by changing their stored size rather than their zoom, so both the
			// source's original size and the edited size take the new rectangle size.
			this.activeClip.EditedData.EditedSize = clipSize;

			// Clip表示を再設定
			this.activeClip.SetClipControlData(this.editorialSize);
		}

		/// <summary>
		/// 切り抜きのズーム倍率を設定
		/// </summary>
		/// <param name="widthZoom">幅倍率</param>
		/// <param name="heightZoom">高さ倍率</param>
		/// <param name="maxWidthZoom">最大幅倍率</param>
		/// <param name="maxHeightZoom">最大高さ倍率</param>
		/// <returns>ズーム倍率</returns>
		private double GetClipZoom(double widthZoom, double heightZoom, double maxWidthZoom, double maxHeightZoom)
		{
			// Landscape or square clips start from the height-derived zoom and portrait ones from
			// the width-derived zoom. Each is capped by the room limits, snapped to a limit when
			// the pointer sits on the edge flagged for the dragged grip, and then forced into the
			// range minZoom to maxZoom.
			double zoom;

			Size edit = this.activeClip.EditedData.EditedSize;

			// 横長と縦長に場合によって調整する
			if (edit.Width >= edit.Height)
			{
				// 基準を高さに設定する
				zoom = heightZoom;

				// 最大値と高さ倍率で小さい方
				if (heightZoom > maxWidthZoom)
				{
					// E.g. a heightZoom of 2.4 with a maxWidthZoom of 2.0 gives 2.0, so the clip
					// cannot outgrow its horizontal room.
					zoom = maxWidthZoom;
				}

				// 左下・右下のときは、一番下に来た時は最大化させる
				if (((this.gripType == GripTypes.ZoomLeftBottom) ||
					(this.gripType == GripTypes.ZoomRightBottom)) &&
					(this.posHeight == PointPosition.Bottom))
				{
					zoom = maxWidthZoom;
				}

				// 左上・左下のときは、一番左に来た時は最大化させる
				if (((this.gripType == GripTypes.ZoomLeftTop) ||
					(this.gripType == GripTypes.ZoomLeftBottom)) &&
					(this.posWidth == PointPosition.Left))
				{
					zoom = maxWidthZoom;
				}

				// 右上・右下のときは、一番右に来た時は最大化させる
				if (((this.gripType == GripTypes.ZoomRightTop) ||
					(this.gripType == GripTypes.ZoomRightBottom)) &&
					(this.posWidth == PointPosition.Right))
				{
					zoom = maxWidthZoom;
				}

				// 高さの最大倍率も超えないようにする
				if ((maxHeightZoom != 0) &&
					(zoom > maxHeightZoom))
				{
					zoom = maxHeightZoom;
				}

				// 最小・最大倍率チェック
				if ((zoom < this.minZoom) ||
					(widthZoom < this.minZoom))
				{
					zoom = this.minZoom;
				}
				else if (zoom > this.maxZoom)
				{
					zoom = this.maxZoom;
				}
			}
			else
			{
				// 基準を幅に設定する
				zoom = widthZoom;

				// The width zoom is capped at maxWidthZoom, and it is also replaced by
				// maxWidthZoom when the height zoom exceeds it.
				if (widthZoom > maxWidthZoom)
				{
					zoom = maxWidthZoom;
				}
				else if (heightZoom > maxWidthZoom)
				{
					zoom = maxWidthZoom;
				}

				// （幅と高さ、最大の倍率チェック）・・・高さもチェックしないと小さい方が正しく取れない
				if ((maxHeightZoom != 0) &&
					(zoom > maxHeightZoom))
				{
					zoom = maxHeightZoom;
				}
				else if (((this.gripType == GripTypes.ZoomLeftTop) ||
					(this.gripType == GripTypes.ZoomRightTop)) &&
					(this.posHeight == PointPosition.Top))
				{
					zoom = maxHeightZoom;
				}

				// 最大・最小範囲チェック
				if ((zoom < this.minZoom) ||
					(heightZoom < this.minZoom))
				{
					zoom = this.minZoom;
				}
				else if (zoom > this.maxZoom)
				{
					zoom = this.maxZoom;
				}
			}

			// 小数点以下2桁に丸める
			zoom = Math.Round(zoom, 2, MidpointRounding.ToEven);

			return zoom;
		}

		/// <summary>
		/// Clipの位置をズームによって再設定
		/// </summary>
		/// <param name="zoom">ズーム値</param>
		private void SetCLipStartPont(double zoom)
		{
			// The corner opposite the grip keeps its clipRect position and the top-left is
			// recomputed from the new scaled size; e.g. a top-left grip on a rect ending at
			// (400,300) with a 200×100 clip at zoom 1.5 gives (100,150). Y for the top grips and X
			// for the bottom-left grip are floored at 0. For the bottom-right grip the top-left is
			// already the fixed corner.
			Size clip = this.activeClip.EditedData.EditedSize;

			// 切り取り方法によって取る値が違う
			switch (this.gripType)
			{
				// 左上（右下を固定）
				case GripTypes.ZoomLeftTop:
					this.activeClip.PageLeftTop = new Point(this.clipRect.Right - (clip.Width * zoom), Math.Max(0.0, this.clipRect.Bottom - (clip.Height * zoom)));
					break;

				// 右上（左下を固定）
				case GripTypes.ZoomRightTop:
					this.activeClip.PageLeftTop = new Point(this.clipRect.Left, Math.Max(0.0, this.clipRect.Bottom - (clip.Height * zoom)));
					break;

				// 左下（右上を固定）
				case GripTypes.ZoomLeftBottom:
					this.activeClip.PageLeftTop = new Point(Math.Max(0.0, this.clipRect.Right - (clip.Width * zoom)), this.clipRect.Top);
					break;

				// 右下（左上を固定）
				case GripTypes.ZoomRightBottom:
				default:
					break;
			}
		}

		/// <summary>
		/// 最小・最大変倍率を取得・設定
		/// </summary>
		private void SetZoomValue()
		{
			// 最小値取得
			Size edit = this.activeClip.EditedData.EditedSize;


			// The minimum zoom scales the longer side to its minimum length: minImageHeight /
			// height for portrait or square clips and minImageWidth / width for landscape ones,
			// raised to ClipMinMaxInfo.minZoom if lower.
			if (edit.Width <= edit.Height)
			{
				this.minZoom = ClipMinMaxInfo.minImageHeight / edit.Height;
			}
			else
			{
				this.minZoom = ClipMinMaxInfo.minImageWidth / edit.Width;
			}

			if (this.minZoom < ClipMinMaxInfo.minZoom)
			{
				this.minZoom = ClipMinMaxInfo.minZoom;
			}

			// 最大値取得
			double widthZoom = ClipMinMaxInfo.maxImageWidth / edit.Width;
			double heightZoom = ClipMinMaxInfo.maxImageHeight / edit.Height;

			// The maximum is the smaller of the two factors that fit the maximum image width and
			// height, then capped at ClipMinMaxInfo.maxZoom; e.g. limits of 1000×800 on a 200×400
			// clip give 5.0 and 2.0, so 2.0.
			if (widthZoom >= heightZoom)
			{
				this.maxZoom = heightZoom;
			}
			else
			{
				this.maxZoom = widthZoom;
			}

			if (this.maxZoom > ClipMinMaxInfo.maxZoom)
			{
				this.maxZoom = ClipMinMaxInfo.maxZoom;
			}
		}

		/// <summary>
		/// Clip画像データのサイズを取得する
		/// </summary>
		/// <param name="lefttop">左上座標</param>
		/// <param name="rightbottom">右下座標</param>
		/// <returns>画像データサイズ</returns>
		private Size GetClipSize(Point lefttop, Point rightbottom)
		{
			// Each side is the distance between the corners, raised to minTextWidth or
			// minTextHeight when shorter; both branches overwrite the initial clipRect size.
			Size clipSize = new Size(this.clipRect.Width, this.clipRect.Height);
			
			// サイズ計算と最低サイズの調整
			if (rightbottom.X - lefttop.X < ClipMinMaxInfo.minTextWidth)
			{
				clipSize.Width = ClipMinMaxInfo.minTextWidth;
			}
			else
			{
				clipSize.Width = rightbottom.X - lefttop.X;
			}

			if (rightbottom.Y - lefttop.Y < ClipMinMaxInfo.minTextHeight)
			{
				clipSize.Height = ClipMinMaxInfo.minTextHeight;
			}
			else
			{
				clipSize.Height = rightbottom.Y - lefttop.Y;
			}

			return clipSize;
		}
	}
}
