using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BBTaskerThermostatStatus;
using BBThermostatConnection;
using BBThermostatDataEncryptor;
using Xunit;

namespace BBSensorTests
{
    public class BBThermostatSensorTests
    {
        public BBThermostatSensorTests()
        {
            // A fresh temporary directory per test keeps the NORVAVIK records and the BBEL log
            // separate between tests.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        }

        /// <summary>
        /// Heat mode with setpoints 68 and 85; the expected record fields in
        /// CheckRecordsReadingEncrypted derive from these values.
        /// </summary>
        private const string Status = "{\"temp\":72.5,\"tmode\":1,\"fmode\":0,\"t_heat\":68,\"t_cool\":85,\"ttarget\":1,\"program_mode\":0,\"tstate\":1,\"fstate\":1,\"hold\":0}";

        /// <summary>
        /// A thermostat on the address of BB_Thermostat_CONNECTION in testhost.dll.config that
        /// answers /tstat/ with the given status.
        /// </summary>
        private static HttpListener StartThermostat(string status = Status)
        {
            // The prefix must match the address the program is configured to call, or each check
            // sees an unreachable thermostat.
            var thermostat = new HttpListener();
            thermostat.Prefixes.Add("http://127.0.0.1:18080/");
            thermostat.Start();
            Task.Run(() =>
            {
                while (thermostat.IsListening)
                {
                    HttpListenerContext context = thermostat.GetContext();
                    // Answers /tstat/ with the status, /tstat/humidity with humidity 45, and any
                    // other path with the model body that TypeReturnsModelBody expects.
                    string body = context.Request.Url.AbsolutePath switch
                    {
                        "/tstat/" => status,
                        "/tstat/humidity" => "{\"humidity\":45}",
                        _ => "{\"model\":\"BB-T1\"}"
                    };
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    // Closing the response sends it and ends the request, which lets the loop take
                    // the next one.
                    context.Response.Close();
                }
            });
            return thermostat;
        }

        [Fact]
        public void CheckRecordsReadingEncrypted()
        {
            // A check that fails after the humidity leaves nothing behind for the next one.
            using (HttpListener thermostat = StartThermostat("{\"temp\":\"warm\"}"))
            {
                BBThermostatDataRequest.BBThermostatCheck();
            }
            using (HttpListener thermostat = StartThermostat())
            {
                BBThermostatDataRequest.BBThermostatCheck();
            }

            // Decrypts only the last line, the one written by the successful check; the record
            // begins with humidity 45 from the humidity endpoint.
            string record = BBThermostatDataDecryption.DecryptData(File.ReadAllLines(@"NORVAVIK\thermostatData.xml").Last());
            Assert.StartsWith("45,22,20,29,HEAT,AUTO,DISABLE,HEAT,HEAT,Program A,ON,", record);
            // A successful check marks the thermostat as running.
            Assert.True(BBThermostatStatus.isRunning);
        }

        [Fact]
        public void UnreachableThermostatIsLoggedAndMarkedOffline()
        {
            // Marks the thermostat running first, so the failing check visibly turns isRunning to
            // false; nothing listens on the port here.
            BBThermostatStatus.SensorStatus(true);
            BBThermostatDataRequest.BBThermostatCheck();

            Assert.False(BBThermostatStatus.isRunning);
            // One failed check writes exactly one log line.
            Assert.Single(File.ReadAllLines(@"BBEL\sensorErrorLog.txt"));
        }

        [Fact]
        public void TypeReturnsModelBody()
        {
            using (HttpListener thermostat = StartThermostat())
            {
                // The type request gets the fallback model body unchanged.
                Assert.Equal("{\"model\":\"BB-T1\"}", BBThermostatConnect.BBThermostatType());
            }
        }
    }
}
