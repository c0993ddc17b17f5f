using System ;

namespace TalvoNo.Utility
{
	/// <summary>
	/// Object that our process will pass via event notification when it wants to share
	/// information received from another process.
	/// </summary>
	internal sealed class SimpleProcessEventArgs : EventArgs
	{
		/// <summary>
		/// Local storage of the message data.
		/// </summary>
		private string message = string.Empty ;

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="message">The message to transmit.</param>
		public SimpleProcessEventArgs( string message )
		{
			//
			// Hold the provided message.
			//
			this.message = message ;
		}

		/// <summary>
		/// Returns the value of the message data.
		/// </summary>
		public string Message { get { return this.message ; } }
	}
}
