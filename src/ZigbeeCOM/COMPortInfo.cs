/*
 * Finds working Plug and Play devices through WMI and keeps those whose caption contains "(COM" as
 * a static snapshot of port entries. Update_COMPortsInfo replaces that snapshot as a whole.
 * GetArduinoCOMPorts and GetUSBComPort only filter the latest snapshot by description text, so
 * they see no new or removed device until Update_COMPortsInfo runs again. GetArduinoCOMPorts also
 * rebuilds the static PortType list so that it stays index-aligned with the ports it returns.
 * ZigBeeCom.DetectUnplug relies on GetUSBComPort to decide which of its open ports are gone.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace CS.Base.ZigbeeCOM
{ 
    public class COMPortInfo
    {
        /// <summary>
        /// Aligned by index with the list last returned by GetArduinoCOMPorts. An entry is 1 for a
        /// port that also passes the second, narrower description test there, and 0 otherwise.
        /// </summary>
        public static  List<int> PortType = new List<int>();
        public string Name { get; set; }
        public string Description { get; set; }
        public string DeviceID { get; set; }
        public string SerialNumber { get; set; }
        public bool bRegged { get; set; }

        public override string ToString()
        {
            return Name;
        }
        
        /// <summary>
        /// Empty until Update_COMPortsInfo first completes. It is replaced by a new list rather
        /// than edited, so code still iterating the old list is not affected.
        /// </summary>
        private static List<COMPortInfo> _ComPortInfoList = new List<COMPortInfo>();
        
        public static void Update_COMPortsInfo()
        {
            List<COMPortInfo> ComInfo = new List<COMPortInfo>();
            // Connects to the local machine's root\CIMV2 namespace. ConnectionScope calls Connect,
            // so a connection error throws out of this method and leaves the previous snapshot in
            // place.
            ConnectionOptions ConnectOptions = ProcessConnection.ProcessConnectionOptions();
            ManagementScope ConnectScope = ProcessConnection.ConnectionScope(Environment.MachineName, ConnectOptions, @"\root\CIMV2");
            // Win32_PnPEntity for all devices or Win32_SerialPort for serial port
            // devices
            // SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0 所有正常设备
            System.Management.ObjectQuery objectQuery =
                new System.Management.ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            System.Management.ManagementObjectSearcher Searcher = new
                System.Management.ManagementObjectSearcher(ConnectScope, objectQuery);

            #region Find the port specification and add to list
            // Find the port specification and add to list
            using (Searcher)
            {
                string desc = null;
                using (ManagementObjectCollection found = Searcher.Get())
                foreach (ManagementObject obj in found)
                {
                    using (obj)
                    if (obj != null)
                    {
                        // Only the Caption decides whether a device is a port, and a device
                        // without one is skipped.
                        object captionObj = obj["Caption"];
                        if (captionObj != null)
                        {
                            desc = captionObj.ToString();
                            if (desc.Contains("(COM"))
                            {
                                COMPortInfo Port = new COMPortInfo();
                                // Takes the text from the last "(COM" and removes the parentheses.
                                // For example, the caption "USB Serial Device (COM5)" gives the
                                // Name COM5.
                                Port.Name = desc.Substring(desc.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                Port.Description = desc;
                                ComInfo.Add(Port);
                                Port.DeviceID = obj["DeviceID"].ToString();
                                string deviceID = Port.DeviceID;

                                if (deviceID != null || deviceID.Length > 0)
                                {
                                    Port.SerialNumber = "";
                                    // Builds SerialNumber by walking DeviceID backwards and
                                    // keeping only ASCII letters and digits, stopping at 20
                                    // characters.
                                    for (int i = deviceID.Length - 1; i >= 0; i--)
                                    {
                                        if ((deviceID[i] >= '0' && deviceID[i] <= '9') ||
                                            (deviceID[i] >= 'a' && deviceID[i] <= 'z') ||
                                            (deviceID[i] >= 'A' && deviceID[i] <= 'Z')
                                            )
                                            Port.SerialNumber += deviceID[i].ToString();

                                        if (Port.SerialNumber.Length >= 20)
                                        {
                                            break;
                                        }
                                    }
                                    // Right-pads with '0' to exactly 20 characters. For example,
                                    // DeviceID X\AB_1 is read as 1, B, A, X, which gives 1BAX
                                    // followed by sixteen zeros.
                                    if (Port.SerialNumber.Length < 20)
                                    {
                                        for (int i = Port.SerialNumber.Length; i < 20; i++)
                                            Port.SerialNumber += "0";
                                    } 
                                }
                                else
                                    Port.SerialNumber = "00000000000000000000";
                            } 
                        }
                    }
                }
            }
            #endregion

            // The new list becomes visible only here, so an exception during the query or the loop
            // leaves the earlier snapshot untouched.
            _ComPortInfoList = ComInfo; 
        }

        /// <summary>
        /// 获取Arduino、2560、CP210、CH340类型的串口，并在PortType中记录对应的类型
        /// </summary>
        /// <returns></returns>
        public static List<COMPortInfo> GetArduinoCOMPorts()
        {
            List<COMPortInfo> ports = new List<COMPortInfo>();

            // PortType is cleared and refilled on every call, so its indexes match only the list
            // this call returns.
            PortType.Clear();

            foreach (COMPortInfo item in _ComPortInfoList)
            {
                // The substring tests are case-sensitive. A description that matches several
                // keywords is still added only once.
                if (item.Description.Contains("Arduino") || item.Description.Contains("2560") || item.Description.Contains("CP210") || item.Description.Contains("CH340"))
                {
                    ports.Add(item);
                    if (item.Description.Contains("CH340") || item.Description.Contains("2560"))
                        PortType.Add(1);
                    else
                        PortType.Add(0);
                }
            }
            return ports;
        }

        /// <summary>
        /// Filters the latest snapshot with its own keyword set, which differs from the one in
        /// GetArduinoCOMPorts. The result is empty if Update_COMPortsInfo has not run or found no
        /// ports.
        /// </summary>
        public static List<COMPortInfo> GetUSBComPort()
        {
            List<COMPortInfo> ports =  new List<COMPortInfo>();
            foreach (COMPortInfo item in _ComPortInfoList)
            {
                if (item.Description.Contains("USB Serial") || item.Description.Contains("CP210x") || item.Description.Contains("Arduino Uno") || item.Description.Contains("USB-SERIAL")|| item.Description.Contains("2560"))
                    ports.Add(item);
            }
            return ports;
        }
         
    }

}
