/*
 * Keeps shared static presence-sensor state that each of the two setters simply overwrites.
 */
using System;

namespace BBTaskerPresenceStatus
{
    public class BBPresenceSensorStatus
    {
        public static bool isRunning = false;
        /// <summary>
        /// Starts at zero; SensorList stores any int, negatives included, replacing the previous
        /// count.
        /// </summary>
        public static int sensorCount = 0;


        public static void SensorStatus(Boolean Status)
        {
            isRunning = Status;
        }

        public static void SensorList(int amount)
        {
            sensorCount = amount;
        }
    }
}
