/*
 * Checks that CSF keeps the software name and user type, takes its product key from
 * CS.Core.System.Init, and maps file names to and from the RDS and bin folders that CS_RDS_FOLDER
 * names.
 */
using System;
using CS.Base.Doc;
using CS.Core;
using Xunit;

namespace CS.Base.Tests
{
    public class CSFTests
    {
        const string RDS = @"C:\Users\Public\Microsoft Robotics Dev Studio 4";

        [Fact]
        public void SoftwareAndUserAreKept()
        {
            CSF.SetSoftwareAndUser("CSE", "U2");
            Assert.Equal("CSE", CSF.GetSoftwareName());
            Assert.Equal("U2", CSF.GetUserType());
        }

        [Fact]
        public void InitTakesTheKeyAndIsNotActivated()
        {
            CSF.Init("CSP", "U1", 1);
            // Init's result is the key and the flag joined by ';', and the flag is always False,
            // so ProductKey must be the key alone; both sides hash the same machine name.
            Assert.Equal(CS.Core.System.Init("CSP", "U1", 1), CSF.ProductKey + ";False");
            Assert.False(CSF.IsActivated());
        }

        [Fact]
        public void FileNamesUnderTheRdsAndBinFolders()
        {
            // With this set, GetCSFolder yields RDS plus a backslash, and RDS plus "\bin\" for the
            // Bin folder.
            Environment.SetEnvironmentVariable("CS_RDS_FOLDER", RDS);
            foreach (string name in new[] { @"samples\config\arm.xml", "store.xml" })
            {
                Assert.Equal(name, CSF.GetShortFile(RDS + @"\" + name, CSFolder.RDS));
                Assert.Equal(RDS + @"\" + name, CSF.GetFullFile(name, CSFolder.RDS));
            }
            // Only a leading bin folder is the Bin folder: "cabin" and "Robin" stay as they are.
            foreach (string name in new[] { "CS.Base.dll", @"plugins\Tribot.dll", @"cabin\Robin.dll" })
            {
                Assert.Equal(name, CSF.GetShortFile(RDS + @"\bin\" + name, CSFolder.Bin));
                Assert.Equal(RDS + @"\bin\" + name, CSF.GetFullFile(name, CSFolder.Bin));
                // A name that is already a full path under the folder comes back unchanged.
                Assert.Equal(RDS + @"\bin\" + name, CSF.GetFullFile(RDS + @"\bin\" + name, CSFolder.Bin));
            }
        }

        [Fact]
        public void FullFileOutsideTheRdsFolderIsRefused()
        {
            Environment.SetEnvironmentVariable("CS_RDS_FOLDER", RDS);
            string full = null;
            // A path outside the RDS folder shows one message box and yields an empty string.
            Assert.Equal(1, Machine.ClosingMessageBoxes(() => full = CSF.GetFullFile(@"D:\Robots\arm.xml", CSFolder.RDS)));
            Assert.Equal("", full);
        }
    }
}
