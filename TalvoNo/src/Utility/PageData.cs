/*
 * Holds the state of one laid-out page: whether it is to be printed, its editorial and page
 * rectangles, the text on its print checkbox, and the source it was made from. Every setter except
 * SorceData raises PropertyChanged with its property's name, so anything bound to a page refreshes
 * when these values change.
 */
using System.Windows;
using System.ComponentModel;

namespace TalvoNo.Utility
{
	internal sealed class PageData : INotifyPropertyChanged
	{
		#region Source Data
		private PageSourceData sorceData;
		/// <summary>
		/// Unlike the other properties, replacing the source raises no PropertyChanged event, so
		/// bound views are not told about it.
		/// </summary>
		public PageSourceData SorceData
		{
			get { return this.sorceData; }
			set { this.sorceData = value; }
		}
		#endregion

		#region Print
		private bool print;
		public bool Print
		{
			get { return this.print; }
			set
			{
				this.print = value;
				this.PropertyChanged( this , new PropertyChangedEventArgs( "Print" ) );
			}
		}
		#endregion

		#region Paper Area
		private Rect editorialArea;
		public Rect EditorialArea
		{
			get { return this.editorialArea; }
			set
			{
				this.editorialArea = value;
				this.PropertyChanged( this , new PropertyChangedEventArgs( "EditorialArea" ) );
			}
		}
		#endregion

		#region Page Area
		private Rect pageArea;
		public Rect PageArea
		{
			get { return this.pageArea; }
			set
			{
				this.pageArea = value;
				this.PropertyChanged( this , new PropertyChangedEventArgs( "PageArea" ) );
			}
		}
		#endregion

		#region Checkbox Content
		private string checkBoxContent;
		public string CheckBoxContent
		{
			get { return this.checkBoxContent; }
			set
			{
				this.checkBoxContent = value;
				this.PropertyChanged( this , new PropertyChangedEventArgs( "CheckBoxContent" ) );
			}
		}
		#endregion

		#region INotifyPropertyChanged メンバ

		/// <summary>
		/// The event starts with an empty handler, so the setters can raise it without a null
		/// check, even when nobody has subscribed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
					= delegate( object sender , PropertyChangedEventArgs args ) { } ;

		#endregion

		public PageData()
		{
			this.sorceData = new PageSourceData();
			// This goes through the property, so the event fires. At this point only the empty
			// handler can be attached, so every new page simply starts out marked for printing.
			this.Print = true;
		}
	}

	/// <summary>
	/// The source a page was made from. It holds nothing yet; PageData keeps one for each page.
	/// </summary>
	internal sealed class PageSourceData
	{
	}
}
