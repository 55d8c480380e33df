/*
 * Keeps per-connection state for one sensor socket. Received bytes land in Buffer, and
 * BuildIncomingMessage appends them as ASCII text. Once MessageReceived sees the terminator,
 * PrintMessage handles START and STOP reports, which alternate. parseData turns each report into a
 * comma-separated record, writes it to the console and passes it to the encryptor. Outgoing
 * replies are built with CreateOutgoingMessage and sent as bytes from OutgoingMessageToBytes. The
 * temperature and humidity fallbacks are static, so all connections share them.
 */
namespace BBSensorConnection
{
    using System;
    using System.Net.Sockets;
    using System.Text;
    using BBSensorDataEncryptor;
    using BBSensorsErrorLog;
    using System.Text.RegularExpressions;

    public class BBSensorObjects
    {
        /// <summary>
        /// These two flags alternate so a START is handled only after a STOP, and the reverse;
        /// repeated events of the same kind are dropped. Each connection keeps its own state.
        /// </summary>
        private bool isMovement = true;
        private bool noMovement = false;
        private string presenceData = "";

        private string location = "";
        private string status = "";
        private string temperature = "";
        private string humidity = "";
        /// <summary>
        /// Holds the last real reading from any connection, used in place of "nan"; it starts at
        /// "0.0" until a real value arrives.
        /// </summary>
        private static string temperatureBuffer = "0.0";
        private static string humidityBuffer = "0.0";

        public Socket Socket { get; set; }
        public byte[] Buffer { get; set; }
        /// <summary>
        /// The buffer is allocated once, in the constructor, at 256 bytes. Setting BufferSize
        /// afterwards does not resize Buffer.
        /// </summary>
        public int BufferSize { get; set; } = 256;
        private StringBuilder IncomingMessage { get; set; }
        private StringBuilder OutgoingMessage { get; set; }
        public string MessageTerminator { get; set; } = "<END>";

        public bool move = false;

        public bool isRunning { get; set; }
        public BBSensorObjects()
        {
            Buffer = new byte[BufferSize];
            IncomingMessage = new StringBuilder();
            OutgoingMessage = new StringBuilder();
            isRunning = true;
        }
        public byte[] OutgoingMessageToBytes()
        {
            // The terminator is added only if it is missing, so a message from
            // CreateOutgoingMessage does not get a second one.
            if (OutgoingMessage.ToString().IndexOf(MessageTerminator) < 0)
            {
                OutgoingMessage.Append(MessageTerminator);
            }
            return Encoding.ASCII.GetBytes(OutgoingMessage.ToString());
        }
        public void CreateOutgoingMessage(string msg)
        {
            OutgoingMessage.Clear();
            OutgoingMessage.Append(msg);
            OutgoingMessage.Append(MessageTerminator);
        }
        public void BuildIncomingMessage(Int32 bytesRead)
        {
            // Only the first bytesRead bytes are decoded, so leftovers from earlier reads are
            // ignored. Non-ASCII bytes decode as '?'.
            IncomingMessage.Append(Encoding.ASCII.GetString(Buffer, 0, bytesRead));
        }
        public Boolean MessageReceived()
        {
            // The terminator may appear anywhere; any text after it stays in the builder until
            // ClearIncomingMessage.
            return (IncomingMessage.ToString().IndexOf(MessageTerminator) > -1);
        }
        public void ClearIncomingMessage()
        {
            IncomingMessage.Clear();
        }
        public Int32 IncomingMessageLength()
        {
            return IncomingMessage.Length;
        }
        public void Close()
        {
            try
            {
                // Shutdown throws on a socket that is not connected. The error is logged, and
                // Close in finally still runs.
                Socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {
                BBSensorErrorLog.SaveErrorData("PIR Sensor connection already closed " + e.Message);
            }
            finally
            {
                Socket.Close();
            }
        }
        public String GetRemoteEndPoint()
        {
            return Socket.RemoteEndPoint.ToString();
        }

        public void PrintMessage()
        {
            // The whole accumulated text is tested. For example, with isMovement true, text
            // holding both "START" and "STOP" passes both branches: it is parsed twice and the
            // flags end where they began.
            if (IncomingMessage.ToString().Contains("START") && isMovement)
            { 
                parseData(IncomingMessage.ToString());
                isMovement = false; noMovement = true;
            }
            if (IncomingMessage.ToString().Contains("STOP") && noMovement)
            {
                parseData(IncomingMessage.ToString());
                isMovement = true; noMovement = false;
            }
        }
        private void parseData(string data)
        {
            try
            {
                // Strips tags such as the terminator and "&nbsp;" before splitting, e.g.
                // "START,hall,21.5,nan<END>" yields status START, location hall, temperature 21.5,
                // humidity from the buffer.
                presenceData = Regex.Replace(data, "<[^>]+>|&nbsp;", "");
                int counter = 0;
                string[] substr = presenceData.Split(",".ToCharArray());
                foreach (string token in substr)
                {
                    // Tokens after the fourth are ignored. If there are fewer than four, the
                    // missing fields keep the values from this instance's last parse.
                    if (counter == 0) { status = token; }
                    if (counter == 1) { location = token; }
                    if (counter == 2) { temperature = token; }
                    if (counter == 3) { humidity = token; }
                    counter++;
                }
                // Only the exact lowercase text "nan" counts as a missing reading.
                if (temperature == "nan")
                {
                    temperature = temperatureBuffer;
                }
                else
                {
                    temperatureBuffer = temperature;
                }
                if (humidity == "nan")
                {
                    humidity = humidityBuffer;
                }
                else
                {
                    humidityBuffer = humidity;
                }
                // The console line has a space before the time and no comma. The encrypted record
                // below separates every field with a comma.
                Console.Write(location + "," + status + "," + temperature + "," + humidity + DateTime.Now.ToString(" HH:mm:ss") + "," + DateTime.Now.ToString("yyyy-MM-dd") + Environment.NewLine);
                BBSensorDataEncryption.EncryptData(location + "," + status + "," + temperature + "," + humidity + "," + DateTime.Now.ToString("HH:mm:ss") + "," + DateTime.Now.ToString("yyyy-MM-dd"));
            }
            catch (Exception e)
            {
                // Any error here, including one from the encryptor, marks this connection as not
                // running and is logged.
                isRunning = false;
                BBSensorErrorLog.SaveErrorData("PIR Sensor " + e.Message);
            }
        }
    }
}
