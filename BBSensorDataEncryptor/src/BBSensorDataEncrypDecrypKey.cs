/*
 * Holds the key and IV strings that both cipher classes copy into static fields on load. Only the
 * first eight characters of each are used.
 */
using System.Security.Cryptography;

namespace BBSensorDataEncryptor
{
    public class BBSensorDataEncrypDecrypKey
    {

        private static readonly string SensorKey = "SENSOR_KEY_PLACEHOLDER";
        private static readonly string SensorIV = "SENSOR_IV_PLACEHOLDER";


        public static string sKey()
        {
            return SensorKey;
        }
        public static string sIV()
        {
            return SensorIV;
        }

    }
}
