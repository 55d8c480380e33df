/*
 * Turns Base64 text made with the shared DES key and IV back into UTF-8 text. DecryptData builds
 * an 8-byte key and IV from the stored strings, decodes the Base64, and passes the result through
 * a DES decrypting stream into memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BBSensorDataEncryptor
{
    public class BBSensorDataDecryption
    {


        private static string pSensor = "";

        private static string SensorKey = BBSensorDataEncrypDecrypKey.sKey();
        private static string SensorIV = BBSensorDataEncrypDecrypKey.sIV();
        private static byte[] SensorIVByte = new byte[0], SensorKeyByte = new byte[0];
        private static byte[] inputByteArray;
        private static MemoryStream ms = null;
        private static CryptoStream cs = null;

        public static string DecryptData(string SensorData)
        {
            SensorIVByte = Encoding.UTF8.GetBytes(SensorIV.Substring(0, 8));
            SensorKeyByte = Encoding.UTF8.GetBytes(SensorKey.Substring(0, 8));

            // Spaces are turned back into '+' so that Base64 whose plus signs were replaced by
            // spaces still decodes.
            inputByteArray = Convert.FromBase64String(SensorData.Replace(" ", "+"));


            using (DESCryptoServiceProvider dES = new DESCryptoServiceProvider())
            {
                ms = new MemoryStream();
                cs = new CryptoStream(ms, dES.CreateDecryptor(SensorKeyByte, SensorIVByte), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // This checks and strips the padding of the last block, so a wrong key or cut-off
                // input usually throws here.
                cs.FlushFinalBlock();
                pSensor = Encoding.UTF8.GetString(ms.ToArray());
            }

            return pSensor;
        }



    }
}
