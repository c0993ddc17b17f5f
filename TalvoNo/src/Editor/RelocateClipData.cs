/*
 * Holds where and how one clip is placed, as a serializable record: its stacking order, page,
 * zoom, size, cover mode, two points, a restore flag and an id. It only carries values, and
 * nothing here checks or uses them.
 */
using System;
using System.Windows;

namespace TalvoNo.Editor
{
	[Serializable()]
	internal class RelocateClipData
	{
		public RelocateClipData()
		{
			this.Zorder = 0;
			this.PageNumber = 0;
			this.Zoom = 0;
			this.ClipSize = new Size();
			this.Cover = BookletClipMode.Nomal;
			this.PagePoint = new Point();
			this.EditPoint = new Point();
			this.Restore = false;
			// Every property starts at zero, empty or false except Id, which starts at -1.
			this.Id = -1;
		}

		#region Zorderプロパティ
		public int Zorder
		{
			get;
			set;
		}
		#endregion
		#region PageNumberプロパティ
		public int PageNumber
		{
			get;
			set;
		}
		#endregion

		#region Zoomプロパティ
		public double Zoom
		{
			get;
			set;
		}
		#endregion
		#region ClipSizeのプロパティ
        public Size ClipSize
		{
			get;
			set;
		}
		#endregion


		public BookletClipMode Cover
		{
			get;
			set;
		}

		#region PagePointプロパティ
		public Point PagePoint
		{
			get;
			set;
		}
		#endregion
		#region EditPointプロパティ
		public Point EditPoint
		{
			get;
			set;
		}
		#endregion

		public bool Restore
		{
			get;
			set;
		}

		public int Id
		{
			get;
			set;
		}
	}
}
