/*
 * Keeps two shared static on/off flags, each overwritten by its own setter, and offers an instance
 * method that returns its argument unchanged.
 */
namespace BBTaskerThermostatStatus
{
    public class BBThermostatStatus
    {
        public static bool isRunning = false;
        public static bool isPRunning = false;
        public static string thermostatNames = "";

        /// <summary>
        /// The fields are static, so the last call wins for every caller.
        /// </summary>
        public static void SensorStatus(bool Status){isRunning = Status;}
        public static void SensorPStatus(bool Status){isPRunning = Status;}
        public string SensorNames(string names)
        {
            return names;
        }
    }

}
