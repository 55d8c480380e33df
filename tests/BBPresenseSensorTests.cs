/*
 * Tests for the presence sensor and its TCP connection, covering both a live run and direct calls.
 * The end-to-end test starts the built program as a child process on port 11000 and drives it with
 * two TCP clients. It checks the printed lines, the encrypted records and the disconnect log
 * entries. The other tests call BBSensorObjects and BBSensorConnectionManager in-process. Every
 * test works in its own temporary directory, and that directory is process-wide state, so the
 * assembly disables test parallelization.
 */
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
        /// <summary>
        /// Each test gets a new empty temporary directory as the current directory. The relative
        /// BBEL and QUANOZO files are written there, so logs and records from earlier tests cannot
        /// affect the counts asserted here.
        /// </summary>
        public BBPresenseSensorTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        }

        /// <summary>
        /// Copies the ASCII text into the start of the sensor's receive buffer, as a socket receive
        /// would, and hands over its length. MessagesAreFramedByOneTerminator relies on consecutive
        /// calls adding to one pending message.
        /// </summary>
        private static void Fill(BBSensorObjects sensor, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            bytes.CopyTo(sensor.Buffer, 0);
            sensor.BuildIncomingMessage(bytes.Length);
        }

        /// <summary>
        /// Waits up to 10 seconds for the child process to print a line, so a stalled program fails
        /// the test instead of hanging it.
        /// </summary>
        private static string ReadLine(Process program)
        {
            Task<string> line = program.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(10000), "the program printed nothing");
            return line.Result;
        }

        [Fact]
        public void SensorMessagesArePrintedRecordedAndDisconnectLogged()
        {
            // Starts the program with redirected input and output, in the test's temporary
            // directory, so its relative data and log folders appear there.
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
                    // The listener takes time to come up. Connection attempts repeat every 100 ms,
                    // and the exception filter lets the 101st failure propagate, which fails the
                    // test after about 10 seconds.
                    for (int i = 0; sensor == null; i++)
                    {
                        try { sensor = new TcpClient("127.0.0.1", 11000); } catch (SocketException) when (i < 100) { Thread.Sleep(100); }
                    }
                    // A second, independent client stands for another sensor on the same listener.
                    var porch = new TcpClient("127.0.0.1", 11000);
                    // A message that comes in two receives is read as one.
                    sensor.GetStream().Write(Encoding.ASCII.GetBytes("START,hall,21"));
                    // The pause makes the two halves arrive as separate receives, so the program
                    // must join them before it finds <END>.
                    Thread.Sleep(200);
                    sensor.GetStream().Write(Encoding.ASCII.GetBytes(".5,40<END>"));
                    string started = ReadLine(program);
                    // Each sensor has its own START and STOP.
                    Thread.Sleep(200);
                    // A nan temperature is expected to be replaced by the last valid reading,
                    // which comes from hall: 21.5 appears in porchStarted even though porch never
                    // sent it.
                    porch.GetStream().Write(Encoding.ASCII.GetBytes("START,porch,nan,60<END>"));
                    string porchStarted = ReadLine(program);
                    sensor.GetStream().Write(Encoding.ASCII.GetBytes("STOP,hall,nan,41&nbsp;<END>"));
                    string stopped = ReadLine(program);
                    // Both sensors disconnect at the same time.
                    sensor.Close();
                    porch.Close();

                    // Console lines end the readings with a space, while decrypted records use a
                    // comma, so each prefix checks the fields and their terminator.
                    Assert.StartsWith("hall,START,21.5,40 ", started);
                    Assert.StartsWith("porch,START,21.5,60 ", porchStarted);
                    Assert.StartsWith("hall,STOP,21.5,41 ", stopped);
                    string[] log = new string[0];
                    // Disconnect logging happens after Close on the program's side, so the log is
                    // polled every 100 ms for up to about 10 seconds until it holds two lines.
                    for (int i = 0; log.Length < 2 && i < 100; i++)
                    {
                        Thread.Sleep(100);
                        log = File.Exists(@"BBEL\sensorErrorLog.txt") ? File.ReadAllLines(@"BBEL\sensorErrorLog.txt") : log;
                    }
                    Assert.All(log, line => Assert.StartsWith("Client disconnected", line));
                    Assert.Equal(2, log.Length);
                    // The program must survive both clients disconnecting; WaitForExit returning
                    // false within one second shows it is still running.
                    Assert.False(program.WaitForExit(1000), "the program ended");
                    // One encrypted line per printed message is expected, three in all; only the
                    // hall records at index 0 and 2 are checked.
                    string[] records = File.ReadAllLines(@"QUANOZO\presenceData.xml");
                    Assert.Equal(3, records.Length);
                    Assert.StartsWith("hall,START,21.5,40,", BBSensorDataDecryption.DecryptData(records[0]));
                    Assert.StartsWith("hall,STOP,21.5,41,", BBSensorDataDecryption.DecryptData(records[2]));
                }
                finally
                {
                    // Kills the child in every outcome, so a failed assertion leaves no program
                    // holding port 11000.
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
            // The porch START arrives while hall's START is still open and is expected to print
            // nothing. The STOP with nan for both readings falls back to 21.5 and 40 from the
            // first message.
            foreach (string message in new[] { "START,hall,21.5,40<END>", "START,porch,18.0,60<END>", "STOP,hall,nan,nan<END>" })
            {
                Fill(sensor, message);
                sensor.PrintMessage();
                sensor.ClearIncomingMessage();
            }

            // Two lines show the second START was dropped rather than printed.
            string[] lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("hall,START,21.5,40 ", lines[0]);
            Assert.StartsWith("hall,STOP,21.5,40 ", lines[1]);
        }

        [Fact]
        public void ListenerOnAddressInUseLogsError()
        {
            // Occupies port 11001 first, so the listener created below cannot bind.
            var other = new TcpListener(IPAddress.Loopback, 11001);
            other.Start();
            try
            {
                // The string gives the address and port the next call binds to. The bind failure
                // is expected to be written to the error log rather than thrown.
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
            // Outgoing messages get exactly one <END> appended.
            sensor.CreateOutgoingMessage("STOP,hall,21.5,40");
            Assert.Equal("STOP,hall,21.5,40<END>", Encoding.ASCII.GetString(sensor.OutgoingMessageToBytes()));

            // A message cut inside the terminator is not complete; it becomes complete only once
            // the rest of <END> arrives in a later fill.
            Fill(sensor, "STOP,hall<EN");
            Assert.False(sensor.MessageReceived());
            Fill(sensor, "D>");
            Assert.True(sensor.MessageReceived());
        }
    }
}
