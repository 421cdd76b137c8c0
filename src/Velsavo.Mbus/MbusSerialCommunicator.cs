/*
 * Connects the M-Bus communicator base class to a serial transport. Outgoing packet bytes go to
 * the transport's write call, and each chunk the transport raises is handed to ReceivedData.
 * Connected becomes true only after the transport reports a successful setup, and OnConnectedEvent
 * fires at that point.
 */
using Velsavo.Serial;
using log4net;
using System;
using System.Threading.Tasks;

// EN-13573-2
// https://www.itk-engineering.de/fileadmin/PDF/wireless_M-BUS.pdf

namespace Velsavo.Mbus
{
	[Serializable]
	public class MbusSerialConnectedEventArgs : EventArgs
	{
		public SerialConfiguration Configuration { get; set; }
	}


	public class MbusSerialCommunicator : AbstractMbusCommunicator
	{
		private static readonly ILog Logger = LogManager.GetLogger( typeof( MbusSerialCommunicator ) );

		public event EventHandler<MbusSerialConnectedEventArgs> OnConnectedEvent;

		private AbstractSerialTransport Transport { get; set; }
		public bool Connected { get; private set; }


		public MbusSerialCommunicator( AbstractSerialTransport transport )
		{
			Transport = transport;
			Transport.OnReceivedTransportData += Transport_OnReceivedTransportData;
			Connected = false;
		}

		/// <summary>
		/// Returns true or throws, and never returns false. An AUTO_DETECT port name skips setup
		/// entirely, so that case always ends in the exception.
		/// </summary>
		public async Task<bool> ConnectAsync( SerialConfiguration config )
		{
			Logger.Info( "Connecting... " + config?.ToString() );
			Connected = false;
			if( !config.PortName.Equals( SerialConfiguration.AUTO_DETECT ) )
			{
				Logger.Info( "Attempt to connect to specified config... " );
				try
				{
					if( await Transport.SetupTransportAsync( config ) )
					{
						// The transport's cleanup drops its receivers, so a reconnect subscribes again
						Transport.OnReceivedTransportData -= Transport_OnReceivedTransportData;
						// Together with the removal just above, this leaves a single subscription
						// whether or not the transport dropped the handler, so incoming data is
						// not forwarded twice.
						Transport.OnReceivedTransportData += Transport_OnReceivedTransportData;
						Connected = true;
					}
				}
				catch( Exception ex )
				{
					Logger.Warn( "Failed opening port", ex );
				}
			}

			if( Connected )
			{
				Logger.Info( "Great success using config: " + config?.ToString() );
				OnConnectedEvent?.Invoke( this, new MbusSerialConnectedEventArgs()
				{
					Configuration = config
				} );
			}
			else
			{
				Logger.Error( "Connect failed" );
				throw new Exception( "Connect failed on config: " + config?.ToString() );
			}
			return Connected;
		}

		/// <summary>
		/// If cleanup throws, Connected keeps its previous value and false is returned.
		/// </summary>
		public async Task<bool> DisconnectAsync()
		{
			Logger.Info( "Disconnecting..." );

			try
			{
				await Transport.CleanupTransportAsync();
				Connected = false;

				return true;
			}
			catch( Exception ex )
			{
				Logger.Warn( "Failed closing port", ex );
			}
			return false;
		}

		/// <summary>
		/// Only detaches the handler and clears subscribers; the transport itself is not cleaned up
		/// here.
		/// </summary>
		public void Dispose()
		{
			Transport.OnReceivedTransportData -= Transport_OnReceivedTransportData;
			OnConnectedEvent = null;
		}

		/// <summary>
		/// Null or empty input writes nothing.
		/// </summary>
		protected override async Task TransferPacketAsync( byte[] mbusPacketBytes )
		{
			if( mbusPacketBytes == null || mbusPacketBytes.Length == 0 )
			{
				return;
			}

			await Transport.WriteTransportDataAsync( mbusPacketBytes );
		}

		private void Transport_OnReceivedTransportData( object sender, byte[] e )
		{
			ReceivedData( e );
		}
	}
}
