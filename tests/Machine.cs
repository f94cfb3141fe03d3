using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// ZigBeeCom, COMPortInfo and CSF keep static state, and there is one loopback port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CS.Base.Tests
{
    static class Machine
    {
        /// <summary>
        /// Runs call, closing each MessageBox it shows, and returns how many were closed.
        /// </summary>
        public static int ClosingMessageBoxes(Action call)
        {
            int closed = 0;
            using (Timer timer = new Timer())
            {
                timer.Interval = 300;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Close();
                        closed++;
                    }
                };
                timer.Start();
                call();
                timer.Stop();
            }
            return closed;
        }

        /// <summary>
        /// Points WMI_DATA_DIR at a new folder whose Win32_PnPEntity table holds these lines
        /// (Caption, DeviceID, ConfigManagerErrorCode, tab-separated).
        /// </summary>
        public static void DeviceTable(params string[] devices)
        {
            string folder = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "Win32_PnPEntity.tsv"),
                new[] { "Caption\tDeviceID\tConfigManagerErrorCode" }.Concat(devices));
            Environment.SetEnvironmentVariable("WMI_DATA_DIR", folder);
        }
    }
}
