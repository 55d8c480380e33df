using BBThermostatDataEncryptor;
using System;
using System.Threading;

namespace BBThermostatSensor
{
    internal class Program
    {
        private const int timerInterval = 60000;
        // Held in a static field so that the timer is not collected while Main loops.
        private static Timer stateTimer;

        public static void Tick(Object stateInfo)
        {
            BBThermostatDataRequest.BBThermostatCheck();
        }

        private static void Main(string[] args)
        {
            // Due time 0 fires the first check immediately, then every 60000 ms (one minute).
            stateTimer = new Timer(Tick, null, 0, timerInterval);

            // Keeps the process alive; a Timer runs on thread-pool background threads, so
            // returning from Main would end the service.
            for (; ; )
            {
                Thread.Sleep(100);
            }
        }
    }
}
