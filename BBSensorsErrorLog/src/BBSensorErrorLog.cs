using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace BBSensorsErrorLog
{
    public class BBSensorErrorLog
    {
        /// <summary>
        /// Relative path, so the file lands under the process working directory; the BBEL folder is
        /// created when it is absent.
        /// </summary>
        private static readonly string dataPath = @"BBEL\sensorErrorLog.txt";

        // One caller at a time, as sensor callbacks may log at the same moment.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SaveErrorData(string error)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataPath)));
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
