/*
 * Holds public running, sensor count and sensor name state, defaulting to false, zero and empty.
 */
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Timers;

namespace BBTaskerFitnessStatus
{
    public class BBFitnessStatus
    {
        
         
        public bool isRunning = false;
        public int sensorCount = 0;
        public string sensorNames = "";

        /// <summary>
        /// Returns its argument unchanged; no field is read or set.
        /// </summary>
        public bool SensorStatus(bool Status)
        {
            return Status;
        }
    }

}
