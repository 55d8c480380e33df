/*
 * Encrypts text with DES under the shared key and IV and adds the Base64 result as one line of a
 * file. EncryptData leaves that text in a static field and SaveSensorData writes it, so saving
 * must run after encryption.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace BBSensorDataEncryptor
{
    public class BBSensorDataEncryption
    {
        private static readonly string dataPath = "QUANOZO\\presenceData.xml";

        private static string pSensor = "";

        private static string SensorKey = BBSensorDataEncrypDecrypKey.sKey();
        private static string SensorIV = BBSensorDataEncrypDecrypKey.sIV();

        private static byte[] SensorIVByte = new byte[0], SensorKeyByte = new byte[0];
        private static byte[] inputByteArray;
        private static MemoryStream ms = null;
        private static CryptoStream cs = null;



        // One caller at a time, as the buffers above are shared by every sensor connection.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void EncryptData(string SensorData)
        {

            // Both strings need at least eight characters, or Substring throws. Those characters
            // must also encode to exactly 8 UTF-8 bytes, as DES requires.
            SensorIVByte = Encoding.UTF8.GetBytes(SensorIV.Substring(0, 8));
            SensorKeyByte = Encoding.UTF8.GetBytes(SensorKey.Substring(0, 8));
            inputByteArray = Encoding.UTF8.GetBytes(SensorData);


            using (DESCryptoServiceProvider dES = new DESCryptoServiceProvider())
            {
                ms = new MemoryStream();
                cs = new CryptoStream(ms, dES.CreateEncryptor(SensorKeyByte, SensorIVByte), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // Output is padded to whole 8-byte blocks: five input bytes give 8 bytes, or 12
                // Base64 characters, and eight input bytes give 16.
                pSensor = Convert.ToBase64String(ms.ToArray());
            }

            SaveSensorData();

        }

        private static void SaveSensorData()
        {

            // A relative path resolves against the current directory, and CreateDirectory does
            // nothing if the folder already exists.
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
