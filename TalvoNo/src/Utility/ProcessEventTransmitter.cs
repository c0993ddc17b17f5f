using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace TalvoNo.Utility
{
	/// <summary>
	/// Simple object that will transmit simple string messages to a destination process.
	/// </summary>
	internal sealed class ProcessEventTransmitter : IDisposable
	{
		/// <summary>
		/// The communication channel that we will use to transfer messages.
		/// </summary>
		private IpcClientChannel clientChannel ;

		/// <summary>
		/// The string that identifies our destination channel.
		/// </summary>
		private string destinationID = string.Empty ;

		/// <summary>
		/// Inline Constructor.
		/// </summary>
		/// <param name="destinationID">The unique destination identifier.</param>
		public ProcessEventTransmitter( string destinationID )
		{
			//
			// Record our destination ID.
			//
			this.destinationID = destinationID ;

			//
			// Initialize the client comms channel.
			//
			this.clientChannel = new IpcClientChannel() ;

			//
			// Register the channel.
			//
			ChannelServices.RegisterChannel( this.clientChannel , false ) ;

			// Register as a client for remote objects.
			string connectionName = string.Format(
											"ipc://{0}/ProcessCommunicationData",
											this.destinationID ) ;
			
			// Binds the ProcessCommunicationData type to the destination URL, so later new
			// ProcessCommunicationData() calls in this AppDomain create a remote proxy and not a
			// local object.
			if ( null == RemotingConfiguration.IsWellKnownClientType( typeof( ProcessCommunicationData ) ) )
			{
				RemotingConfiguration.RegisterWellKnownClientType(
												typeof( ProcessCommunicationData ),
												connectionName ) ;
			}
		}

		/// <summary>
		/// Transmits a string message to our destination.
		/// </summary>
		/// <param name="message">The string to transmit. Make it short and simple.</param>
		public void SendMessage( string message )
		{
			//
			// Bind to the remote object exposed by our destination process unique channel.
			//
			string connectionName = string.Format(
										"ipc://{0}/ProcessCommunicationData",
										this.destinationID ) ;

			// GetObject only builds a proxy; no connection is made until the first call, so a
			// missing destination process shows up as an exception from FireNotification.
			ProcessCommunicationData communicaitonData = (ProcessCommunicationData)Activator.GetObject(
																							typeof( ProcessCommunicationData ),
																							connectionName ) ;

			// Runs synchronously across the IPC channel, so this call blocks until every
			// DataReceived handler in the destination process has returned.
			communicaitonData.FireNotification( message ) ;
		}
		
		/// <summary>
		/// IDisposable implementation.
		/// </summary>
		public void Dispose()
		{
			// The null check lets Dispose be called more than once without unregistering the same
			// channel twice.
			if ( null != this.clientChannel )
			{
				ChannelServices.UnregisterChannel( this.clientChannel ) ;
				this.clientChannel = null ;
			}
		}
	}
}
