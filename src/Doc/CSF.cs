/*
 * Holds process-wide settings and turns file names into paths under a folder chosen by CSFolder.
 * Init runs once, and either overload sets bInited, so later calls to both do nothing. GetFullFile
 * and GetShortFile both reduce a name with GetShortFile_MSRDS to the part after the RDS_NAME
 * segment, then strip the folder's own reduced prefix. GetFullFile puts the folder path back in
 * front, and GetShortFile returns the relative rest. SetSoftwareAndUser overwrites the two names
 * that the getters return.
 */
using System; 
using CS.Core;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace CS.Base.Doc
{
    public static class CSF
    {
        /// <summary>
        /// Set by the three-argument Init to the text before the first ',' or ';' of the string
        /// returned by CS.Core.System.Init.
        /// </summary>
        public static string ProductKey = null;
        public static bool bSuperTeam = false;
        /// <summary>
        /// Path segment that GetShortFile_MSRDS searches for, ignoring case. GetFullFile refuses
        /// drive-qualified names that do not contain it exactly, because Contains is
        /// case-sensitive.
        /// </summary>
        static string RDS_NAME = "Microsoft Robotics Dev Studio 4";
        static string SoftwareName = "CSP";// the software is running on
        /// <summary>
        /// A value of 1 selects the Chinese message texts in this file and in ZigBeeCom, and any
        /// other value selects English.
        /// </summary>
        public static int iLanguage = 0;
        static string UserType = "U1";//the software is running on
        
        public static void SetSoftwareAndUser(string Software,string user)
        {
            SoftwareName = Software;
            UserType = user;
        }

        public static string GetSoftwareName()
        {
            return SoftwareName;
        }

        public static string GetUserType()
        {
            return UserType;
        }
         
        /// <summary>
        /// Looks up the folder by the integer value of fd. GetFullFile appends a relative name with
        /// no separator added, so any separator between them has to come from this path.
        /// </summary>
        public static string Get(CSFolder fd)
        { 
            return CS.Core.System.GetCSFolder((int)fd);
        }

        /// <summary>
        /// 是否已激活
        /// </summary>
        public static bool IsActivated()
        {
            return bActivated;
        }

        static bool bInited = false;
        static bool bActivated = false;

        public static void Init(string Platform, string User, int ID)
        {
            if (bInited) return;

            // The result has the form key[,;]flag. For example, "ABC,true" gives ProductKey "ABC"
            // and bActivated true. With no second item bActivated stays false, and
            // Convert.ToBoolean throws on any flag text other than true or false.
            ProductKey = CS.Core.System.Init(Platform, User, ID);
            String[] delimiterChars = { ",", ";" };
            String[] Key = ProductKey.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            ProductKey = Key[0];
            if (Key.Length > 1) bActivated = Convert.ToBoolean(Key[1]);

            bInited = true;
        }
        /// <summary>
        /// Initialises CS.Core.System with fixed arguments and leaves ProductKey and bActivated
        /// untouched. Because it sets bInited, a later three-argument Init returns at once.
        /// </summary>
        public static void Init()
        {
            if (bInited) return;
            CS.Core.System.Init("TOOL", "User", 0);
            bInited = true;
        }

        public static string GetFullFile(string FileName, CSFolder fd)
        { 
            // Null and names shorter than four characters come back unchanged, with no folder
            // added.
            if (FileName == null || FileName.Length < 4)
            {
                return FileName;
            }

            //:有时候是磁盘的位置的字母，判断RDS字符串，MRS<=RDS4
            if (FileName.Contains(":") && !FileName.Contains(RDS_NAME))
            {
                // A drive-qualified name outside the RDS_NAME tree is refused: the user sees a
                // message and the method returns an empty string.
                if(iLanguage == 1)
                   MessageBox.Show("文件：\"" + FileName + "\"不在Robotics Dev Studio 4 文件夹。");
                else
                   MessageBox.Show("The file \"" + FileName + "\" is not in Robotics Studio Folder.");
                return "";
            }

            // Example: C:\x\RDS_NAME\store\a.xml reduces to store\a.xml. If Get(fd) is
            // C:\x\RDS_NAME\store\, its reduced form is store, so the name becomes a.xml and the
            // method returns C:\x\RDS_NAME\store\a.xml.
            FileName = GetShortFile_MSRDS(FileName);
            string path = Get(fd);
            string folder = GetShortFile_MSRDS(path);
             
            if (folder.Length > 0 && FileName.StartsWith(folder + "\\"))
                FileName = FileName.Substring(folder.Length + 1);
             
            // Collapses doubled separators in the name.
            FileName = FileName.Replace("\\\\", "\\");

            return path + FileName;
        }

        /// <summary>
        /// Unlike GetFullFile, this never refuses a name and never shows a message. A
        /// drive-qualified name outside the RDS_NAME tree comes back unchanged, apart from doubled
        /// separators being collapsed.
        /// </summary>
        public static string GetShortFile(string FileName, CSFolder fd)
        {
            FileName = GetShortFile_MSRDS(FileName);

            if (FileName == null || FileName.Length < 4)
                { 
                return FileName;
            }

            // The path is reduced once here and then reduced again for folder. The second pass
            // changes it only when RDS_NAME occurs again in what is left.
            string path = GetShortFile_MSRDS(Get(fd));
            string folder = GetShortFile_MSRDS(path);
            
            // A leading folder segment and its separator are removed, leaving a path relative to
            // that folder.
            if (folder.Length > 1 && FileName.StartsWith(folder + "\\"))
                FileName = FileName.Substring(folder.Length + 1);
            
            FileName = FileName.Replace("\\\\", "\\");
            
            return FileName;
        }

        // 有时候是磁盘的位置的字母，判断MSRDS字符串
        private static string GetShortFile_MSRDS(string FileName)
        {
            if (FileName == null || FileName.Length < 4)
                return FileName;

            String[] delimiterChars = { "\\" };
            String[] path1 = FileName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            bool bRDS = false;
            string FileName2 = string.Empty;
            for (int i = 0; i < path1.Length; i++)
            {
                if (bRDS)
                {
                    FileName2 += path1[i];
                    if (i < path1.Length - 1)
                        FileName2 += "\\";
                }
                if (string.Compare(path1[i], RDS_NAME, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    bRDS = true;
                    FileName2 = string.Empty;
                }
            }
            if (bRDS)
                return FileName2;
            else
                return FileName;
        }
 
    }
}
