using System.Security.Cryptography;
using System.Text;

namespace CS.Core
{
    public static class System
    {
        /// <summary>
        /// The full path of the folder, ending with a backslash. The Robotics Dev Studio 4 folder
        /// is the setting CS_RDS_FOLDER, or the folder the program runs from where it is unset.
        /// </summary>
        public static string GetCSFolder(int fd)
        {
            string folder = global::System.Environment.GetEnvironmentVariable("CS_RDS_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = global::System.AppDomain.CurrentDomain.BaseDirectory;
            folder = folder.TrimEnd('\\', '/') + "\\";
            if (fd == (int)CSFolder.Bin)
                folder += "bin\\";
            return folder;
        }

        /// <summary>
        /// Returns "key;activated". The key comes from Platform, User, ID and the machine's name.
        /// Only the maker's licence service can activate, and it is not here, so activation is
        /// always refused.
        /// </summary>
        public static string Init(string Platform, string User, int ID)
        {
            string source = Platform + "|" + User + "|" + ID + "|" + global::System.Environment.MachineName;
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
            }
            StringBuilder key = new StringBuilder();
            for (int i = 0; i < 10; i++)
                key.Append(hash[i].ToString("X2"));
            bool bActivated = false;
            return key.ToString() + ";" + bActivated.ToString();
        }
    }
}
