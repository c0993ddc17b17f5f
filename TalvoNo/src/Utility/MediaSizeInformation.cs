/*
 * Holds a media size's identifier, display label, width, height and constrained flag as plain
 * mutable properties with no validation or defaults.
 */
namespace TalvoNo.Utility
{
	public class MediaSizeInformation
	{
		private string name;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string displayName;

		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		/// <summary>
		/// The width and height carry no unit of their own, so callers must agree on one.
		/// </summary>
		private double width;

		public double Width
		{
			get { return width; }
			set { width = value; }
		}

		private bool isConstrained;

		public bool IsConstrained
		{
			get { return isConstrained; }
			set { isConstrained = value; }
		}

		private double height;

		public double Height
		{
			get { return height; }
			set { height = value; }
		}
	}
}
