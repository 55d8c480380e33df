/*
 * Runs a TCP listener that takes sensor connections one at a time and reads their data
 * asynchronously. StartListening blocks on a ManualResetEvent that AcceptCallback sets, so the
 * next accept is posted only after the previous one completes. Each accepted socket is wrapped in
 * a BBSensorObjects, added to a locked shared list and started on a receive chain in which
 * ReceiveCallback re-posts itself after every read. A zero-byte read or a socket error closes the
 * client and removes it from the list.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using BBTaskerThermostatStatus;
using BBSensorConnection;
using BBSensorsErrorLog;
using System.Configuration;

namespace BBPresenseSensor
{
    class Program
    {
		private static readonly string BBconnection = ConfigurationManager.ConnectionStrings["BB_Sensor_CONNECTION"].ConnectionString;
		private static ManualResetEvent _connected = new ManualResetEvent(false);
		public static Boolean isItRunning = false;
		private static Socket _sensorServer = null;
		private static List<BBSensorObjects> _sensors;

		static void Main(string[] args)
        {
			BBSensorConnectionManager.parseConnectionData(BBconnection);
			Console.Title = "BBPresenceSensor";
			_sensors = new List<BBSensorObjects>();
			// StartListening loops forever and returns only after its catch handles an exception,
			// so ReadLine and CloseAllSockets run only then.
			StartListening();
            Console.ReadLine();
            CloseAllSockets();
        }

		private static void StartListening()
		{
				try
				{
					_sensorServer = BBSensorConnectionManager.CreateListener();
				while (true) 
				{
					// Resetting before BeginAccept makes WaitOne below block until this accept's
					// callback sets the event, so the loop does not keep posting accepts.
					_connected.Reset();
					_sensorServer.BeginAccept(new AsyncCallback(AcceptCallback), _sensorServer);//AsyncCallback- Representa un método que se va a invocar cuando se completa una operación asincrónica asociada.
					// This runs once per posted accept, not once per connection that completes.
					BBThermostatStatus.SensorPStatus(true);
					_connected.WaitOne(); // Una vez que llegua a este punto se espera hasta que haya una nueva conexion.
				}
			}
				catch (Exception e)
				{
					BBSensorErrorLog.SaveErrorData("PIR Sensor " + e.Message);
				}
		}
		private static void AcceptCallback(IAsyncResult ar)
		{
			// The event is set first, so the loop posts the next accept even if EndAccept or the
			// receive setup below throws.
			_connected.Set();
			Socket _sensor = _sensorServer.EndAccept(ar);
			var client = new BBSensorObjects() {Socket = _sensor};
			
			// Callbacks run on thread-pool threads and CloseClient changes the same list, so every
			// change to it takes this lock.
			lock (_sensors)
			{
				_sensors.Add(client);
			}

			try
			{
				client.Socket.BeginReceive(client.Buffer, 0, client.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), client);
			}
            catch (System.Net.Sockets.SocketException)
            {
                CloseClient(client);
            }
            catch (Exception e)
			{
				BBSensorErrorLog.SaveErrorData("PIR Sensor "+e.Message);
			}
		}
		private static void ReceiveCallback(IAsyncResult ar)
		{
			Int32 read;
			String err;
			BBSensorObjects client;

			if (! CheckState(ar, out err, out client))
			{
				BBSensorErrorLog.SaveErrorData(err);
				return;
			}
			
			try 
			{
				read = client.Socket.EndReceive(ar);
			}
			catch (SocketException )
			{ 
				CloseClient(client);
				return; 
			}
			catch (Exception e)
			{
				BBSensorErrorLog.SaveErrorData("PIR Sensor "+e.Message);
				return;
			}
			
			// A zero-byte read means the peer shut down its side, so the client is closed and no
			// further receive is posted.
			if (read > 0)
			{
				client.BuildIncomingMessage(read);
				// A message split over several receives is printed once its terminator has come.
				if (client.MessageReceived())
				{
					client.PrintMessage();
					client.ClearIncomingMessage();
				}
			}
			else
			{
				CloseClient(client);
				return;
			}
			// Each completed read posts the next one; without this the client would stop being
			// read.
			try 
			{
               client.Socket.BeginReceive(client.Buffer, 0, client.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), client);
			}
			catch (SocketException )
			{ 
				CloseClient(client);
			}
			catch (Exception e)
			{
				BBSensorErrorLog.SaveErrorData("PIR Sensor "+e.Message);
			}
		}
        /// <summary>
        /// Returns false with a message when the async result or its state is missing; err stays
        /// empty on success.
        /// </summary>
        private static bool CheckState(IAsyncResult ar, out String err, out BBSensorObjects client)
        {
	        client = null;
	        err = "";
	        
	        if (ar == null)
	        {
		        err = "Async result null";
		        return false;
	        }
	        
	        client = (BBSensorObjects) ar.AsyncState;

	        if (client == null)
	        {
		        err ="Client null"; 
		        return false;
	        }
							            
	        return true;
        }
        private static void CloseClient(BBSensorObjects client)
        {
	        BBSensorErrorLog.SaveErrorData("Client disconnected");
	        client.Close();
	        lock (_sensors)
	        {
		        if (_sensors.Contains(client))
		        {
			        _sensors.Remove(client);
		        }
	            // Prints the clients that are still connected after the removal.
	            foreach (var x in _sensors)
	            {
		            System.Console.WriteLine(x);
	            }
	        }
        }
        private static void CloseAllSockets()
        {
	        // Closes every tracked client and then the listening socket.
	        foreach (var client in _sensors)
	        {
		        client.Close();
	        }
	        _sensorServer.Close();
        }
		
	}
}
