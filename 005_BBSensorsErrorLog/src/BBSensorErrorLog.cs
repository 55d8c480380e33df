using System;
using System.IO;

namespace BBSensorsErrorLog
{
    public class BBSensorErrorLog
    {
        /// <summary>
        /// Relative path, so the file lands under the process working directory; the BBEL folder is
        /// never created here, so writing fails if it is absent.
        /// </summary>
        private static readonly string dataPath = @"BBEL\sensorErrorLog.txt";

        public static void SaveErrorData(string error)
        {
            if (!File.Exists(dataPath))
            {
                // The message is not separated from the time, so the text runs straight into it,
                // e.g. "fault" gives "fault14:05:09,2024-03-01".
                File.WriteAllText(dataPath, error + DateTime.Now.ToString("HH:mm:ss") + "," + DateTime.Now.ToString("yyyy-MM-dd") + Environment.NewLine);
            }
            else
            {
                File.AppendAllText(dataPath, error + DateTime.Now.ToString("HH:mm:ss") + "," + DateTime.Now.ToString("yyyy-MM-dd") + Environment.NewLine);
            }
        }
    }
}
