/*
 * Decrypts one Base64 line written by BBThermostatDataEncryption back into UTF-8 text, using DES
 * with its default CBC mode and PKCS7 padding and the same key and IV strings from
 * BBThermostatDataEncypDecrypKey. The result and stream objects live in static fields that every
 * call overwrites.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using static System.Net.Mime.MediaTypeNames;
using System.Xml.Serialization;

namespace BBThermostatDataEncryptor
{
    public class BBThermostatDataDecryption
    {
        private static string pSensor = "";
        private static string SensorKey = BBThermostatDataEncypDecrypKey.sKey();
        private static string SensorIV = BBThermostatDataEncypDecrypKey.sIV();
        private static byte[] inputByteArray;
        private static byte[] SensorIVByte = new byte[0];
        private static byte[] SensorKeyByte = new byte[0];
        private static MemoryStream ms = null;
        private static CryptoStream cs = null;

        public static string DecryptData(string SensorData)
        {
            // DES needs an 8-byte IV and key, so only the first eight characters are used, and a
            // string shorter than eight throws ArgumentOutOfRangeException.
            SensorIVByte = Encoding.UTF8.GetBytes(SensorIV.Substring(0, 8));
            SensorKeyByte = Encoding.UTF8.GetBytes(SensorKey.Substring(0, 8));

            // A space is not a Base64 character, so spaces are turned back into '+' before
            // decoding.
            inputByteArray = Convert.FromBase64String(SensorData.Replace(" ", "+"));

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                ms = new MemoryStream();
                cs = new CryptoStream(ms, des.CreateDecryptor(SensorKeyByte, SensorIVByte), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // This strips the padding, and it throws CryptographicException when the key, IV
                // or ciphertext do not match.
                cs.FlushFinalBlock();
                pSensor = Encoding.UTF8.GetString(ms.ToArray());
            }
            return pSensor;
        }
    }
}
