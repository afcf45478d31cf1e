// Stand-in for the БУН / ТМ-710 devices, used by tests and tries; not the devices' firmware.
// Program: command line and the serial loop.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;

namespace DeviceStandIn
{
    public static class Program
    {
        const int SilenceMs = 50;

        public static int Main(string[] args)
        {
            string port = null;
            string type = "pcu";
            int address = 1;
            int baud = 19200;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--type": type = args[++i]; break;
                        case "--address": address = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--baud": baud = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        default:
                            if (port != null || args[i].StartsWith("--"))
                                throw new ArgumentException("unexpected argument " + args[i]);
                            port = args[i];
                            break;
                    }
                }
                if (port == null)
                    throw new ArgumentException("no port given");
                if (address < 1 || address > 247)
                    throw new ArgumentException("address must be 1..247");
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: DeviceStandIn <port> [--type pcu|710|710_old|710_2|710_23|710_24] [--address N] [--baud B]");
                return 2;
            }

            Device device;
            try
            {
                device = new Device(type, (uint)address, (uint)baud);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            var slave = new RtuSlave((byte)address, device);
            using var serial = new SerialPort(port, baud, Parity.None, 8, StopBits.One);
            serial.Handshake = Handshake.None;
            serial.ReadTimeout = 10;
            serial.WriteTimeout = 1000;
            serial.Open();
            serial.DiscardInBuffer();

            Console.Out.WriteLine("ready");
            Console.Out.Flush();

            Action<byte[]> send = answer => serial.Write(answer, 0, answer.Length);
            var clock = Stopwatch.StartNew();
            long lastByteMs = 0;
            var buffer = new byte[512];
            while (true)
            {
                int n;
                try
                {
                    n = serial.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    n = 0;
                }
                if (n > 0)
                {
                    lastByteMs = clock.ElapsedMilliseconds;
                    slave.Receive(buffer, n, send);
                }
                else if (slave.HasPending && clock.ElapsedMilliseconds - lastByteMs >= SilenceMs)
                {
                    slave.Silence(send);
                }
            }
        }
    }
}
