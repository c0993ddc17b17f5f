/*
 * Holds an input bin's identifier, display label and constrained flag as plain mutable properties
 * with no validation; unset strings stay null.
 */
namespace TalvoNo.Utility
{
	public class InputBinInformation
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

		private bool isConstrained;

		public bool IsConstrained
		{
			get { return isConstrained; }
			set { isConstrained = value; }
		}
	}
}
