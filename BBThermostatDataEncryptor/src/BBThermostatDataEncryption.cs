/*
 * Encrypts one thermostat reading, stamped with the current time and date, with DES under the
 * shared key and IV, and adds the Base64 ciphertext as one line of a text file. EncryptData leaves
 * the ciphertext in the static field pSensor, and SaveSensorData writes that field, so the save
 * must run after encryption.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;

namespace BBThermostatDataEncryptor
{
    public class BBThermostatDataEncryption
    {
        private static string pSensor = "";
        private static string SensorKey = BBThermostatDataEncypDecrypKey.sKey();
        private static string SensorIV = BBThermostatDataEncypDecrypKey.sIV();
        private static byte[] inputByteArray;
        private static byte[] SensorIVByte = new byte[0];
        private static byte[] SensorKeyByte = new byte[0];
        private static MemoryStream ms = null;
        private static CryptoStream cs = null;
        private static readonly string dataPath = @"NORVAVIK\thermostatData.xml";

        public static void EncryptData(string SensorData)
        {
            SensorIVByte = Encoding.UTF8.GetBytes(SensorIV.Substring(0, 8));
            SensorKeyByte = Encoding.UTF8.GetBytes(SensorKey.Substring(0, 8));
            // The plaintext is the reading, then a 12-hour time with a leading space and a
            // culture-dependent AM/PM marker, then a yyyy-MM-dd date, all joined by commas.
            inputByteArray = Encoding.UTF8.GetBytes(SensorData + "," + DateTime.Now.ToString(" h:mm:ss tt") + "," + DateTime.Now.ToString("yyyy-MM-dd"));

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                ms = new MemoryStream();
                cs = new CryptoStream(ms, des.CreateEncryptor(SensorKeyByte, SensorIVByte), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                pSensor = Convert.ToBase64String(ms.ToArray());
            }

            SaveSensorData();
        }
        private static void SaveSensorData()
        {
            // The path is relative, so the NORVAVIK folder is resolved against the current
            // directory and created if it is missing; each record then takes its own line.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataPath)));
            if (!File.Exists(dataPath))
            {
                File.WriteAllText(dataPath, pSensor + Environment.NewLine);
            }
            else
            {
                File.AppendAllText(dataPath, pSensor + Environment.NewLine);
            }

        }
    }
}
