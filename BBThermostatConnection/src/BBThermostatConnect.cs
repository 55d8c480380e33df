/*
 * Queries a thermostat with HTTP GET at three paths under /tstat/ on a host read from the
 * application's connection strings, and returns each raw response body as a string. Each public
 * method builds its own request, marks the thermostat online through BBThermostatStatus once a
 * response arrives, and on a non-200 status logs the failure and marks it offline before still
 * reading the body. All three write the shared static results field and return it. Exceptions
 * raised by the request pass to the caller.
 */
using BBSensorsErrorLog;
using BBTaskerThermostatStatus;
using System.Configuration;
using System.IO;
using System.Net;

namespace BBThermostatConnection
{
    public class BBThermostatConnect
    {
        /// <summary>
        /// Holds the body from the latest completed read by any method; if a response stream is
        /// null, the caller gets whatever an earlier call left here, or null before any read.
        /// </summary>
        public static string results;

        private static readonly string BBThermostatAddress = ConfigurationManager.ConnectionStrings["BB_Thermostat_CONNECTION"].ConnectionString;

        /// <summary>
        /// Set before every request; its enum name becomes the HTTP verb, so GET gives "GET".
        /// </summary>
        private static BBThermostatProtocol BBThermostatMethod { get; set; }

        public static string BBThermostatRequestStatus()
        {
            BBThermostatMethod = BBThermostatProtocol.GET;

            var http = (HttpWebRequest)WebRequest.Create("http://" + BBThermostatAddress + "/tstat/");

            http.Method = BBThermostatMethod.ToString();

            // GetResponse throws WebException for 4xx and 5xx replies, so the status is not
            // updated for those, and the check below only sees other non-200 codes.
            using (var response = (HttpWebResponse)http.GetResponse())
            {
                BBThermostatStatus.SensorStatus(true); //Thermostat shows that exchange is `online`

                if (response.StatusCode != HttpStatusCode.OK)
                {
                   BBSensorErrorLog.SaveErrorData("Thermostat unable to get request from " + BBThermostatAddress + "//tstat//"); 

                    BBThermostatStatus.SensorStatus(false); //Thermostat shows that exchange is `offline`
                }

                // The body is read even after a non-200 reply, so callers receive it either way.
                using (var stream = response.GetResponseStream())
                {
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            results = reader.ReadToEnd();
                        }
                }
            }

            return results;
        }

        public static string BBThermostatRequestHumidity()
        {
            BBThermostatMethod = BBThermostatProtocol.GET;

            // Same sequence as BBThermostatRequestStatus, against the humidity path.
            var http = (HttpWebRequest)WebRequest.Create("http://" + BBThermostatAddress + "/tstat/humidity");

            http.Method = BBThermostatMethod.ToString();

            using (var response = (HttpWebResponse) http.GetResponse())
            {
                BBThermostatStatus.SensorStatus(true); //Thermostat shows that exchange is `online`

                if (response.StatusCode != HttpStatusCode.OK)
                {
                   BBSensorErrorLog.SaveErrorData("Thermostat unable to get request from " + BBThermostatAddress + "//humidity//"); 

                    BBThermostatStatus.SensorStatus(false); //Thermostat shows that exchange is `offline`
                }

                using (var stream = response.GetResponseStream())
                {
                    if(stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            results = reader.ReadToEnd();
                        }
                }
                
            }

            return results;

        }

        public static string BBThermostatType()
        {
            BBThermostatMethod = BBThermostatProtocol.GET;

            // Same sequence again, against the model path.
            var http = (HttpWebRequest) WebRequest.Create("http://" + BBThermostatAddress + "/tstat/model");

            http.Method = BBThermostatMethod.ToString();

            using (var response = (HttpWebResponse) http.GetResponse())
            {
                BBThermostatStatus.SensorStatus(true); //Thermostat shows that exchange is `online`

                if (response.StatusCode != HttpStatusCode.OK)
                {
                   BBSensorErrorLog.SaveErrorData("Thermostat unable to get request from " + BBThermostatAddress + "//tstat//model"); 

                    BBThermostatStatus.SensorStatus(false); //Thermostat shows that exchange is `offline`
                }

                using (var stream = response.GetResponseStream())
                {
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            results = reader.ReadToEnd();
                        }
                }
            }

            return results;
        }

        #region Protocol Method

        /// <summary>
        /// The name of its single member is the verb string every request sends.
        /// </summary>
        public enum BBThermostatProtocol
        {
            GET,
        }

        #endregion
    }
}
