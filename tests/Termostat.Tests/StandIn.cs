/*
 * Runs a device emulator process for the tests. socat creates two linked pseudo-terminals in a
 * fresh temp folder: the program uses Port ("a") and the device process is given "b". The
 * constructor waits for both links, finds the newest DeviceStandIn.dll under the solution root,
 * starts it with dotnet and blocks until it prints "ready". Dev points the program's COM settings
 * at Port, and Dispose kills the device first, then socat.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Termostat.Drivers.MDev;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Tests
{
    /// <summary>
    /// Стенд-ин прибора (stubs/DeviceStandIn) на одном конце пары псевдотерминалов socat; программа - на другом.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process _socat;
        private readonly Process _device;

        /// <summary>
        /// Порт программы.
        /// </summary>
        public string Port { get; }

        private StandIn(string type)
        {
            string folder = Path.Combine(Path.GetTempPath(), "tm5-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Port = Path.Combine(folder, "a");
            string devicePort = Path.Combine(folder, "b");
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={devicePort}") { RedirectStandardError = true });
            // Polls up to 200 times at 10 ms, about 2 seconds, for socat to create both link
            // files.
            for (int i = 0; i < 200 && !(File.Exists(Port) && File.Exists(devicePort)); i++)
                Thread.Sleep(10);

            string root = global::System.AppContext.BaseDirectory;
            // Walks up from the test output folder until the folder holding Termostat.sln is
            // found, which is the repository root.
            while (!File.Exists(Path.Combine(root, "Termostat.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string dll = Directory.GetFiles(Path.Combine(root, "stubs", "DeviceStandIn", "bin"), "DeviceStandIn.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            _device = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {devicePort} --type {type}") { RedirectStandardOutput = true });
            // The first output line is read, so the constructor returns only after the device
            // process reports it is listening.
            if (_device.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException("стенд-ин прибора не запустился");
        }

        public static StandIn Start(string type)
        {
            return new StandIn(type);
        }

        /// <summary>
        /// COM-устройство программы на этом порту (параметры - в настройках, как их хранит окно подключения).
        /// </summary>
        public MDev Dev(int adress = 1)
        {
            // The port, speed and address go into the same settings section MDev reads, so the new
            // MDev opens the socat end at 19200.
            AppContext.Instance.iuniversalSettings.Setbykey(MDev.Section, "PortName", Port);
            AppContext.Instance.iuniversalSettings.Setbykey(MDev.Section, "BaudRate", "19200");
            AppContext.Instance.iuniversalSettings.Setbykey(MDev.Section, "Adress", adress.ToString());
            return new MDev(AppContext.Instance.iuniversalSettings);
        }

        public void Dispose()
        {
            // The device goes first so it stops before its terminal disappears. Kill(true) also
            // ends child processes.
            foreach (Process p in new[] { _device, _socat })
            {
                // InvalidOperationException is swallowed so that a process which has already
                // exited is still disposed.
                try { p.Kill(true); p.WaitForExit(); } catch (InvalidOperationException) { }
                p.Dispose();
            }
        }
    }
}
