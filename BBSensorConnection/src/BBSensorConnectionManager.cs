/*
 * Holds one process-wide sensor address, parsed from an "ip,port" string, and opens an IPv4 TCP
 * listener on it. All state is static, so every caller shares the last parsed address.
 * parseConnectionData must run first: until it does, sensorIP is null and LocalIPAddress throws.
 * EndPoint and CreateListener read the address through those properties each time.
 */
namespace BBSensorConnection
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using BBSensorsErrorLog;

    public class BBSensorConnectionManager
    {
        /// <summary>
        /// Shared token index; it is reset at the start of each parse, so concurrent parses would
        /// interfere.
        /// </summary>
        private static int counter = 0;
        private static string sensorIP;
        private static UInt16 sensorPort;

        public static IPAddress LocalIPAddress
        {
            get
            {
                // Parsed anew on every read; text that is not a valid address throws
                // FormatException here.
                return IPAddress.Parse(sensorIP);
            }
        }
        public static int Port
        {
            get
            {
                return sensorPort;
            }
        }
        public static IPEndPoint EndPoint
        {
            get
            {
                return new IPEndPoint(LocalIPAddress, Port);
            }
        }
        /// <summary>
        /// Expects "ip,port"; tokens past the second are ignored. A port above 65535 or non-numeric
        /// text makes Convert.ToUInt16 throw, and a missing port leaves the previous value.
        /// </summary>
        public static void parseConnectionData(string connection)
        {
            counter = 0;
            string[] substr = connection.Split(",".ToCharArray());
            foreach (string token in substr)
            {
                if (counter == 0)
                {
                    sensorIP = token;
                }
                if (counter == 1)
                {
                    sensorPort = Convert.ToUInt16(token);
                }
                counter++;
            }
        }

        public static Socket CreateListener()
        {
            Socket socket = null;
            try
            {
                socket = CreateSocket();
                socket.Bind(EndPoint);
                // Up to 10 pending connections may queue before Accept.
                socket.Listen(10);
            }
            catch (Exception e)
            {
                // Failures are logged, not rethrown. The caller may get null, or a socket that is
                // not bound or not listening.
                BBSensorErrorLog.SaveErrorData("PIR Sensor " + e.Message);
            }
            return socket;
        }
        public static Socket CreateSocket()
        {
            // Uses the IPv4 family, so an IPv6 address in sensorIP fails at Bind.
            return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
    }
}
