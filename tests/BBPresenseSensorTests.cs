using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BBSensorConnection;
using BBSensorDataEncryptor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BBSensorTests
{
    public class BBPresenseSensorTests
    {
        public BBPresenseSensorTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        }

        private static void Fill(BBSensorObjects sensor, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            bytes.CopyTo(sensor.Buffer, 0);
            sensor.BuildIncomingMessage(bytes.Length);
        }

        private static string ReadLine(Process program)
        {
            Task<string> line = program.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(10000), "the program printed nothing");
            return line.Result;
        }

        [Fact]
        public void SensorMessagesArePrintedRecordedAndDisconnectLogged()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "BBPresenseSensor.dll"))
            {
                WorkingDirectory = Directory.GetCurrentDirectory(),
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process program = Process.Start(start))
            {
                try
                {
                    TcpClient sensor = null;
                    for (int i = 0; sensor == null; i++)
                    {
                        try { sensor = new TcpClient("127.0.0.1", 11000); } catch (SocketException) when (i < 100) { Thread.Sleep(100); }
                    }
                    sensor.GetStream().Write(Encoding.ASCII.GetBytes("START,hall,21.5,40<END>"));
                    string started = ReadLine(program);
                    sensor.GetStream().Write(Encoding.ASCII.GetBytes("STOP,hall,nan,41&nbsp;<END>"));
                    string stopped = ReadLine(program);
                    sensor.Close();

                    Assert.StartsWith("hall,START,21.5,40 ", started);
                    Assert.StartsWith("hall,STOP,21.5,41 ", stopped);
                    string log = "";
                    for (int i = 0; !log.StartsWith("Client disconnected") && i < 100; i++)
                    {
                        Thread.Sleep(100);
                        log = File.Exists(@"BBEL\sensorErrorLog.txt") ? File.ReadAllText(@"BBEL\sensorErrorLog.txt") : "";
                    }
                    Assert.StartsWith("Client disconnected", log);
                    string[] records = File.ReadAllLines(@"QUANOZO\presenceData.xml");
                    Assert.Equal(2, records.Length);
                    Assert.StartsWith("hall,START,21.5,40,", BBSensorDataDecryption.DecryptData(records[0]));
                    Assert.StartsWith("hall,STOP,21.5,41,", BBSensorDataDecryption.DecryptData(records[1]));
                }
                finally
                {
                    program.Kill();
                }
            }
        }

        [Fact]
        public void RepeatedStartIsDroppedAndNanTakesLastValidReading()
        {
            var output = new StringWriter();
            Console.SetOut(output);
            var sensor = new BBSensorObjects();
            foreach (string message in new[] { "START,hall,21.5,40<END>", "START,porch,18.0,60<END>", "STOP,hall,nan,nan<END>" })
            {
                Fill(sensor, message);
                sensor.PrintMessage();
                sensor.ClearIncomingMessage();
            }

            string[] lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("hall,START,21.5,40 ", lines[0]);
            Assert.StartsWith("hall,STOP,21.5,40 ", lines[1]);
        }

        [Fact]
        public void ListenerOnAddressInUseLogsError()
        {
            var other = new TcpListener(IPAddress.Loopback, 11001);
            other.Start();
            try
            {
                BBSensorConnectionManager.parseConnectionData("127.0.0.1,11001");
                BBSensorConnectionManager.CreateListener();
                Assert.StartsWith("PIR Sensor ", File.ReadAllText(@"BBEL\sensorErrorLog.txt"));
            }
            finally
            {
                other.Stop();
            }
        }

        [Fact]
        public void MessagesAreFramedByOneTerminator()
        {
            var sensor = new BBSensorObjects();
            sensor.CreateOutgoingMessage("STOP,hall,21.5,40");
            Assert.Equal("STOP,hall,21.5,40<END>", Encoding.ASCII.GetString(sensor.OutgoingMessageToBytes()));

            Fill(sensor, "STOP,hall<EN");
            Assert.False(sensor.MessageReceived());
            Fill(sensor, "D>");
            Assert.True(sensor.MessageReceived());
        }
    }
}
