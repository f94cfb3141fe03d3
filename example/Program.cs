using System;
using System.IO.Ports;
using System.Threading;
using CS.Base.Stubs;
using CS.Base.ZigbeeCOM;

namespace CS.Base.Example
{
    /// <summary>
    /// The host's part: finds the USB serial ports, opens the first for robot 01, sends frames for
    /// robots 01 and 02, prints what reaches robot 01's handler, and closes.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            SerialEvents.Start();

            COMPortInfo.Update_COMPortsInfo();
            var ports = COMPortInfo.GetUSBComPort();
            foreach (COMPortInfo info in ports)
                Console.WriteLine("USB port " + info.Name + ": " + info.Description);

            ComPara para = new ComPara();
            para.PortName = ports[0].Name;
            para.BaudRate = 57600;
            para.DataBits = 8;
            para.Parity = Parity.None;
            para.StopBits = StopBits.One;
            para.ReadTimeout = 500;
            para.WriteTimeout = 500;
            para.ReadBufferSize = 4096;
            para.WriteBufferSize = 2048;

            ZigBeeCom.ParsePacket tribot = data => Console.WriteLine("Robot 01 got: " + new string(data));
            if (!ZigBeeCom.Open(para, "01", tribot, null, 0))
                return;
            ZigBeeCom.Send(para, "<!01forward!><!02turn left!><!01stop!>".ToCharArray());
            Thread.Sleep(500);
            Console.WriteLine("Close: " + ZigBeeCom.Close(para, "01"));
        }
    }
}
