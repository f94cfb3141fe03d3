/*
 * Builds WMI connection options with impersonation and privileges enabled, and opens a scope with
 * them. ConnectionScope connects before it returns, so connection errors surface there and not at
 * the first query.
 */
using System.Management;

namespace CS.Base.ZigbeeCOM
{
    class ProcessConnection
    {
        public static ConnectionOptions ProcessConnectionOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;
            return options;
        }

        public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope connectScope = new ManagementScope();
            // For example, machine PC1 and path \root\CIMV2 give \\PC1\root\CIMV2.
            connectScope.Path = new ManagementPath(@"\\" + machineName + path);
            connectScope.Options = options;
            connectScope.Connect();
            return connectScope;
        }
    }
}
