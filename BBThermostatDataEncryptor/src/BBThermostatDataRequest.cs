/*
 * Polls the thermostat for humidity and then full status, turns the JSON replies into one
 * comma-separated record of readable values, and hands that record to BBThermostatDataEncryption
 * for encrypted storage before printing it. BBThermostatCheck drives the sequence, and its order
 * fixes the field order, because both get methods append to the shared static BBThermostatData:
 * humidity, current temperature, heat and cool targets, the mode and state labels, then time and
 * date. The buffer is cleared after every success or failure so that records never run together.
 */
using System;
using BBThermostatDefinitions;
using Newtonsoft.Json;
using BBTaskerThermostatStatus;
using BBSensorsErrorLog;

namespace BBThermostatDataEncryptor
{
    public class BBThermostatDataRequest
    {
        private static string BBThermostatData;
        private static string BBThermostatAllStat;
        private static string BBThermostatHumidity;

        private static void GetBBThermostatAllData()
        {
            BBThermostatAllStat = BBThermostatConnection.BBThermostatConnect.BBThermostatRequestStatus();
            BBThermostatDefinition BBThermostatStat = JsonConvert.DeserializeObject<BBThermostatDefinition>(BBThermostatAllStat);
            BBThermostatData = BBThermostatData + TempConvertor(BBThermostatStat.temp) + ",";
            BBThermostatData = BBThermostatData + TempConvertor(BBThermostatStat.t_heat) + ",";
            BBThermostatData = BBThermostatData + TempConvertor(BBThermostatStat.t_cool) + ",";
            // Each code is matched against a fixed set of values, and a code outside that set
            // appends nothing, not even a comma, so every later field shifts one position left.
            if (BBThermostatStat.tmode.ToString() == "0") { BBThermostatData = BBThermostatData + "OFF,"; }
            if (BBThermostatStat.tmode.ToString() == "1") { BBThermostatData = BBThermostatData + "HEAT,"; }
            if (BBThermostatStat.tmode.ToString() == "2") { BBThermostatData = BBThermostatData + "COOL,"; }
            if (BBThermostatStat.tmode.ToString() == "3") { BBThermostatData = BBThermostatData + "AUTO,"; }
            if (BBThermostatStat.fmode.ToString() == "0") { BBThermostatData = BBThermostatData + "AUTO,"; }
            if (BBThermostatStat.fmode.ToString() == "1") { BBThermostatData = BBThermostatData + "AUTO/CIRCULATE,"; }
            if (BBThermostatStat.fmode.ToString() == "2") { BBThermostatData = BBThermostatData + "ON,"; }
            if (BBThermostatStat.hold.ToString() == "0") { BBThermostatData = BBThermostatData + "DISABLE,"; }
            if (BBThermostatStat.hold.ToString() == "1") { BBThermostatData = BBThermostatData + "ENABLE,"; }
            if (BBThermostatStat.tstate.ToString() == "0") { BBThermostatData = BBThermostatData + "OFF,"; }
            if (BBThermostatStat.tstate.ToString() == "1") { BBThermostatData = BBThermostatData + "HEAT,"; }
            if (BBThermostatStat.tstate.ToString() == "2") { BBThermostatData = BBThermostatData + "COOL,"; }
            if (BBThermostatStat.ttarget.ToString() == "0") { BBThermostatData = BBThermostatData + "OFF,"; }
            if (BBThermostatStat.ttarget.ToString() == "1") { BBThermostatData = BBThermostatData + "HEAT,"; }
            if (BBThermostatStat.ttarget.ToString() == "2") { BBThermostatData = BBThermostatData + "COOL,"; }
            if (BBThermostatStat.program_mode.ToString() == "0") { BBThermostatData = BBThermostatData + "Program A,"; }
            if (BBThermostatStat.program_mode.ToString() == "1") { BBThermostatData = BBThermostatData + "Program B,"; }
            if (BBThermostatStat.program_mode.ToString() == "2") { BBThermostatData = BBThermostatData + "Vacation,"; }
            if (BBThermostatStat.program_mode.ToString() == "3") { BBThermostatData = BBThermostatData + "Holiday,"; }
            if (BBThermostatStat.fstate.ToString() == "0") { BBThermostatData = BBThermostatData + "OFF,"; }
            if (BBThermostatStat.fstate.ToString() == "1") { BBThermostatData = BBThermostatData + "ON,"; }
            // The record ends with a 24-hour time and a yyyy-MM-dd date and has no trailing comma;
            // EncryptData then adds its own 12-hour time and date after it.
            BBThermostatData = BBThermostatData + DateTime.Now.ToString("HH:mm:ss") + "," + DateTime.Now.ToString("yyyy-MM-dd");
        }
        private static void GetBBThermostatHumidityData()
        {
            BBThermostatHumidity = BBThermostatConnection.BBThermostatConnect.BBThermostatRequestHumidity();
            BBThermostatDefinition BBThermostatHum = JsonConvert.DeserializeObject<BBThermostatDefinition>(BBThermostatHumidity);
            BBThermostatData = BBThermostatData + BBThermostatHum.humidity.ToString() + ",";
        }

        /// <summary>
        /// Converts Fahrenheit to whole Celsius. The cast truncates first, and integer division
        /// then truncates toward zero: 72.9 becomes 72, and (40*5)/9 gives 22; 20 gives -60/9,
        /// which is -6.
        /// </summary>
        private static string TempConvertor(float value)
        { return (Convert.ToString(((((int)value - 32) * 5) / 9))); }

        public static void BBThermostatCheck()
        {
            try
            {
                GetBBThermostatHumidityData();
                GetBBThermostatAllData();
                BBThermostatDataEncryption.EncryptData(BBThermostatData);
                Console.WriteLine(BBThermostatData);
                Console.WriteLine(Environment.NewLine);
                // Clearing is needed because the field is static and the get methods append to it
                // rather than assign it.
                BBThermostatData = "";
            }
            catch (Exception ex) 
            { 
                // A failure at any step, such as a request error, a null deserialization result or
                // a file error, throws away the partial record, passes false to
                // BBThermostatStatus.SensorStatus and logs the exception message.
                BBThermostatData = "";
                BBThermostatStatus.SensorStatus(false);
                BBSensorErrorLog.SaveErrorData(ex.Message);
                
            }
        }
    }
}
