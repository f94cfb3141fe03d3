// Stand-in for the serial event thread that Mono lacks: Mono on Linux never raises
// SerialPort.DataReceived. Off Windows, this watches the ports ZigBeeCom holds open (its private
// list _ComPorts, reached by reflection) and raises DataReceived on a port whenever new bytes have
// arrived, through SerialPort's internal OnDataReceived, on its own thread as Windows does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using CS.Base.ZigbeeCOM;

namespace CS.Base.Stubs
{
    public static class SerialEvents
    {
        private static Thread _Thread;

        public static void Start()
        {
            if (_Thread != null || Environment.OSVersion.Platform == PlatformID.Win32NT)
                return;
            _Thread = new Thread(Watch);
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        private static void Watch()
        {
            BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            IList comPorts = (IList)typeof(ZigBeeCom).GetField("_ComPorts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            MethodInfo onDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", hidden, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            object args = typeof(SerialDataReceivedEventArgs).GetConstructor(hidden, null, new[] { typeof(SerialData) }, null)
                .Invoke(new object[] { SerialData.Chars });
            Dictionary<SerialPort, int> waiting = new Dictionary<SerialPort, int>();
            while (true)
            {
                Thread.Sleep(20);
                List<SerialPort> ports = new List<SerialPort>();
                try
                {
                    foreach (object comPort in comPorts)
                        ports.Add((SerialPort)comPort.GetType().GetField("Port").GetValue(comPort));
                }
                catch (InvalidOperationException)
                {
                    // The list changed while it was read: read it again next time.
                    continue;
                }
                Dictionary<SerialPort, int> seen = new Dictionary<SerialPort, int>();
                foreach (SerialPort port in ports)
                {
                    try
                    {
                        // Bytes waiting in another number than the last event saw have arrived
                        // since, even while that event ran.
                        int count = port.IsOpen ? port.BytesToRead : 0;
                        int before;
                        waiting.TryGetValue(port, out before);
                        if (count > 0 && count != before)
                            onDataReceived.Invoke(port, new[] { args });
                        seen[port] = count;
                    }
                    catch (Exception)
                    {
                        // The port was closed meanwhile: as on Windows, its events just stop.
                    }
                }
                waiting = seen;
            }
        }
    }
}
