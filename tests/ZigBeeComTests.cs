/*
 * Opens robots on two loopback ports, sends frames and checks what each robot's handler gets,
 * along with the return codes of Open, Close and DetectUnplug. Handlers push into a
 * BlockingCollection that Next drains with a timeout. SerialEvents is started first so the receive
 * events fire off Windows too, and Dispose closes every robot id any test opens so the next test
 * finds both ports free.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using CS.Base.Stubs;
using CS.Base.ZigbeeCOM;
using Xunit;

namespace CS.Base.Tests
{
    /// <summary>
    /// Runs over COM3 and COM4, the loopback robots of stubs/Serial/robot.sh: all that is sent
    /// comes back.
    /// </summary>
    public class ZigBeeComTests : IDisposable
    {
        ComPara COM3 = Port("COM3");
        ComPara COM4 = Port("COM4");

        public ZigBeeComTests()
        {
            SerialEvents.Start();
        }

        public void Dispose()
        {
            // Robots a test already closed just return a negative code here, which is ignored.
            ZigBeeCom.Close(COM3, "01");
            ZigBeeCom.Close(COM3, "02");
            ZigBeeCom.Close(COM4, "03");
        }

        static ComPara Port(string name)
        {
            ComPara para = new ComPara();
            para.PortName = name;
            para.BaudRate = 57600;
            para.DataBits = 8;
            para.Parity = Parity.None;
            para.StopBits = StopBits.One;
            para.ReadTimeout = 500;
            para.WriteTimeout = 500;
            para.ReadBufferSize = 4096;
            para.WriteBufferSize = 2048;
            return para;
        }

        /// <summary>
        /// Waits at most 3 s for the next item, so a lost frame fails the test instead of hanging
        /// it.
        /// </summary>
        static T Next<T>(BlockingCollection<T> received)
        {
            T item;
            Assert.True(received.TryTake(out item, 3000), "nothing received");
            return item;
        }

        static byte[] Bytes(string text)
        {
            // Each char keeps only its low byte, so "\x91" in a frame becomes the byte 0x91.
            return text.Select(c => (byte)c).ToArray();
        }

        static void Ignore(char[] data)
        {
        }

        [Fact]
        public void OpenAndClose()
        {
            Assert.True(ZigBeeCom.Open(COM3, "01", Ignore, null, 0));
            bool opened = true;
            // Opening a robot id already open on the port shows one message box and fails.
            Assert.Equal(1, Machine.ClosingMessageBoxes(() => opened = ZigBeeCom.Open(COM3, "01", Ignore, null, 0)));
            Assert.False(opened);
            Assert.True(ZigBeeCom.Open(COM3, "02", Ignore, null, 0));

            Assert.Equal(1, ZigBeeCom.Close(COM3, "01"));
            // Close gives -2 while COM3 is still open for robot 02, and -1 once no robot holds the
            // port or for COM9, which was never opened.
            Assert.Equal(-2, ZigBeeCom.Close(COM3, "01"));
            Assert.Equal(-1, ZigBeeCom.Close(Port("COM9"), "02"));
            Assert.Equal(1, ZigBeeCom.Close(COM3, "02"));
            Assert.Equal(-1, ZigBeeCom.Close(COM3, "02"));

            ComPara noBaudRate = COM3;
            noBaudRate.BaudRate = 0;
            // A baud rate of 0 is refused with one message box.
            Assert.Equal(1, Machine.ClosingMessageBoxes(() => opened = ZigBeeCom.Open(noBaudRate, "01", Ignore, null, 0)));
            Assert.False(opened);
        }

        [Fact]
        public void TribotFramesReachTheHandlerOfTheirRobot()
        {
            var received = new BlockingCollection<string>();
            Assert.True(ZigBeeCom.Open(COM3, "01", data => received.Add("01:" + new string(data)), null, 0));
            Assert.True(ZigBeeCom.Open(COM3, "02", data => received.Add("02:" + new string(data)), null, 0));

            ZigBeeCom.Send(COM3, "<!01hello!><!02world!>".ToCharArray());
            Assert.Equal("01:hello", Next(received));
            Assert.Equal("02:world", Next(received));

            // A frame in two parts arrives whole, and the frame before it only once.
            ZigBeeCom.Send(COM3, "<!01ab!><!02".ToCharArray());
            Assert.Equal("01:ab", Next(received));
            ZigBeeCom.Send(COM3, "second!>".ToCharArray());
            Assert.Equal("02:second", Next(received));

            // "<!01!>" carries no data, and the next item expected is 02's, so the empty frame
            // gives 01's handler nothing.
            ZigBeeCom.Send(COM3, "<!01!><!02ok!>".ToCharArray());
            Assert.Equal("02:ok", Next(received));

            // A frame still arriving on one port is kept apart from another port's data.
            Assert.True(ZigBeeCom.Open(COM4, "03", data => received.Add("03:" + new string(data)), null, 0));
            ZigBeeCom.Send(COM3, "<!01abcdef".ToCharArray());
            // The pause lets the first part be read before COM4's frame goes out.
            Thread.Sleep(200);
            ZigBeeCom.Send(COM4, "<!03xyz!>".ToCharArray());
            Assert.Equal("03:xyz", Next(received));
            ZigBeeCom.Send(COM3, "ghijklmn!>".ToCharArray());
            Assert.Equal("01:abcdefghijklmn", Next(received));
        }

        [Fact]
        public void HumanoidFramesReachTheirHandlerWhenTheChecksumHolds()
        {
            var received = new BlockingCollection<byte[]>();
            Assert.True(ZigBeeCom.Open(COM3, "01", null, data => received.Add(data), 1));

            // The byte before '>' is the checksum: the low byte of the sum of the two id
            // characters and the data bytes, here 0x30+0x31+0x10+0x20 = 0x91.
            byte[] frame = Bytes("<01\x10\x20\x91>");
            ZigBeeCom.Send(COM3, frame, frame.Length);
            // Only the leading bytes are checked; the test makes no claim about the array's
            // length.
            Assert.Equal(new byte[] { 0x10, 0x20 }, Next(received).Take(2));

            // A wrong checksum is dropped; an escaped '>' stays data.
            frame = Bytes("<01\x10\x20\x92><01A\\>B\x22>");
            // The escaping backslash is not summed: 0x61+0x41+0x3E+0x42 = 0x122, low byte 0x22;
            // the first frame's 0x92 is one off and gives nothing.
            ZigBeeCom.Send(COM3, frame, frame.Length);
            Assert.Equal(Bytes("A>B"), Next(received).Take(3));

            // An escaped 0x5c is one data byte.
            frame = Bytes("<01\x10\\\\\x20\xED>");
            // 0x61 for the id plus 0x10+0x5C+0x20 gives 0xED, counting the escaped byte once.
            ZigBeeCom.Send(COM3, frame, frame.Length);
            Assert.Equal(new byte[] { 0x10, 0x5c, 0x20 }, Next(received).Take(3));

            // A frame still arriving on one port is kept apart from another port's data.
            Assert.True(ZigBeeCom.Open(COM4, "03", null, data => received.Add(data), 1));
            ZigBeeCom.Send(COM3, Bytes("<01\x10"), 4);
            Thread.Sleep(200);
            // For id "03": 0x30+0x33+0x30+0x31 = 0xC4.
            frame = Bytes("<03\x30\x31\xC4>");
            ZigBeeCom.Send(COM4, frame, frame.Length);
            Assert.Equal(0x30, Next(received)[0]);
            frame = Bytes("\x20\x91>");
            ZigBeeCom.Send(COM3, frame, frame.Length);
            Assert.Equal(new byte[] { 0x10, 0x20 }, Next(received).Take(2));
        }

        [Fact]
        public void DetectUnplugClosesAPortThatLeftTheDeviceTable()
        {
            Machine.DeviceTable("USB Serial Port (COM3)\tFTDIBUS\\A1\t0");
            COMPortInfo.Update_COMPortsInfo();
            Assert.True(ZigBeeCom.Open(COM3, "01", Ignore, null, 0));
            Assert.Equal(0, ZigBeeCom.DetectUnplug());

            Machine.DeviceTable("Arduino Mega 2560 (COM4)\tACPI\\PNP0501\\1\t0");
            COMPortInfo.Update_COMPortsInfo();
            int result = 0;
            // The device list is refreshed before each call; once COM3 has left the table,
            // DetectUnplug shows one message box, returns -1 and closes the port, so Close then
            // finds nothing.
            Assert.Equal(1, Machine.ClosingMessageBoxes(() => result = ZigBeeCom.DetectUnplug()));
            Assert.Equal(-1, result);
            Assert.Equal(-1, ZigBeeCom.Close(COM3, "01"));
        }
    }
}
