/*
 * Lists the serial ports the system reports, as names or as SerialPort objects. A port whose
 * object cannot be constructed is skipped, and a failed enumeration returns what was collected so
 * far.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Common.ModBusBase
{
    public class ComPort
    {
        public static List<string> GetFreeComsNameCollection()
        {
            return new List<string>(SerialPort.GetPortNames());
        }
        public static List<SerialPort> GetFreeComsCollection()
        {
            List<SerialPort> result = new List<SerialPort>();
            try
            {
                foreach (string s in SerialPort.GetPortNames())
                {
                    try
                    {
                        // The port is only constructed and not opened, so this does not check
                        // whether it is in use.
                        result.Add(new SerialPort(s));
                    }
                    catch (Exception) { }
                }
            }
            catch
            {
            }
            return result;
        }
    }
}
