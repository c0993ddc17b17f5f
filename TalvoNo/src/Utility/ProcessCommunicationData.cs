using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace TalvoNo.Utility
{
	/// <summary>
	/// The object that will be responsible for handling process communication data.
	/// All of its public methods are publically available and are visible to client
	/// process over remoting. Such as the FireNotification() method, that will be
	/// remotely invoked by the ProcessEventTransmitter object to indicate to this
	/// process to raise its DataReceived event with the data fromwhatever process the
	/// transmitted.
	/// </summary>
	internal sealed class ProcessCommunicationData : MarshalByRefObject
	{
		/// <summary>
		/// Event notification when remote data has been received.
		/// </summary>
		public event EventHandler<SimpleProcessEventArgs> DataReceived
		{
			// The backing delegate starts as an empty handler, so removing every subscriber can
			// set it back to null and FireNotification would then throw.
			add { this.dataReceived += value ; }
			remove { this.dataReceived -= value ; }
		}

		/// <summary>
		/// The object that will handle our event notifications.
		/// </summary>
		private EventHandler<SimpleProcessEventArgs> dataReceived
							= delegate( object sender , SimpleProcessEventArgs args ) { } ;

		/// <summary>
		/// Method that should be invoked remotely to indicate that this process should
		/// fire its DataReceived event.
		/// </summary>
		/// <param name="message">The message that the remote process transmitted.</param>
		public void FireNotification( string message )
		{
			//
			// Fire our event notification.
			//
			this.dataReceived( this , new SimpleProcessEventArgs( message ) ) ;
		}

		/// <summary>
		/// Served for the life of the process: the default lease would disconnect it after a few
		/// idle minutes.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null ;
		}

		/// <summary>
		/// Serves a new instance at ipc://channelName/ProcessCommunicationData, where a
		/// ProcessEventTransmitter for channelName reaches it.
		/// </summary>
		/// <exception cref="RemotingException">Another process serves that channel.</exception>
		internal static ProcessCommunicationData Serve( string channelName )
		{
			ChannelServices.RegisterChannel( new IpcServerChannel( channelName ) , false ) ;
			ProcessCommunicationData communicationData = new ProcessCommunicationData() ;
			RemotingServices.Marshal( communicationData , "ProcessCommunicationData" ) ;
			return communicationData ;
		}
	}
}
