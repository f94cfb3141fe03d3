using System;
using System.Linq;
using CS.Base.ZigbeeCOM;
using Xunit;

namespace CS.Base.Tests
{
    public class COMPortInfoTests
    {
        [Fact]
        public void FindsTheUsbAndArduinoPorts()
        {
            // COM3 is expected only among the USB ports, COM7 only among the Arduino ports, and
            // COM9, with error code 28, and the mouse in neither.
            Machine.DeviceTable(
                "USB Serial Port (COM3)\tFTDIBUS\\VID_0403+PID_6001+A6008ISPA\\0000\t0",
                "Arduino Mega 2560 (COM4)\tACPI\\PNP0501\\1\t0",
                "Arduino Leonardo (COM7)\tUSB\\VID_2341&PID_8036\\7\t0",
                "Silicon Labs CP210x USB to UART Bridge (COM5)\tUSB\\VID_10C4&PID_EA60\\0001\t0",
                "USB-SERIAL CH340 (COM8)\tUSB\\VID_1A86&PID_7523\\5\t0",
                "HID-compliant mouse\tHID\\VID_046D&PID_C077\\7\t0",
                "USB Serial Port (COM9)\tFTDIBUS\\VID_0403+PID_6001+B1\\0000\t28");
            COMPortInfo.Update_COMPortsInfo();

            var usb = COMPortInfo.GetUSBComPort();
            Assert.Equal(new[] { "COM3", "COM4", "COM5", "COM8" }, usb.Select(p => p.Name));
            Assert.Equal("USB Serial Port (COM3)", usb[0].Description);
            // The expected serial number is the DeviceID's letters and digits in reverse order,
            // cut to 20; the ACPI device leaves 12, padded with zeros to 20.
            Assert.Equal("0000APSI8006A1006DIP", usb[0].SerialNumber);
            Assert.Equal("11050PNPIPCA00000000", usb[1].SerialNumber);

            var arduino = COMPortInfo.GetArduinoCOMPorts();
            Assert.Equal(new[] { "COM4", "COM7", "COM5", "COM8" }, arduino.Select(p => p.Name));
            Assert.Equal(new[] { 1, 0, 0, 1 }, COMPortInfo.PortType);
        }

        [Fact]
        public void FailedQueryKeepsThePreviousList()
        {
            Machine.DeviceTable("USB Serial Port (COM3)\tFTDIBUS\\A1\t0");
            COMPortInfo.Update_COMPortsInfo();
            // A folder that does not exist makes the stub's Connect throw, so the refresh fails.
            Environment.SetEnvironmentVariable("WMI_DATA_DIR", "no-such-folder");
            Assert.ThrowsAny<Exception>(() => COMPortInfo.Update_COMPortsInfo());
            Assert.Equal("COM3", Assert.Single(COMPortInfo.GetUSBComPort()).Name);
        }
    }
}
