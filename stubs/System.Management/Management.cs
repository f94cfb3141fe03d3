// Stand-in for WMI (System.Management), which Mono does not implement and this machine lacks.
// It holds only the members CS.Base calls. The instances of a class are the lines of the
// tab-separated table <Class>.tsv in the folder named by the environment variable WMI_DATA_DIR:
// its first line names the properties, each other line is one instance. A query is answered for
// real from that table, in the one form the code uses: SELECT * FROM Class [WHERE Name = value].
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate
    }

    public enum AuthenticationLevel
    {
        Default
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        private string _Path;

        public ManagementPath(string path)
        {
            _Path = path;
        }

        public override string ToString()
        {
            return _Path;
        }
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
        internal string DataFolder;

        /// <summary>
        /// Fails, as WMI does when it cannot connect, where WMI_DATA_DIR is unset or names no folder.
        /// </summary>
        public void Connect()
        {
            string folder = Environment.GetEnvironmentVariable("WMI_DATA_DIR");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new DirectoryNotFoundException("Cannot connect to " + Path + ": WMI_DATA_DIR names no folder.");
            DataFolder = folder;
        }
    }

    public class ObjectQuery
    {
        internal string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ManagementObject : IDisposable
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();

        public void Dispose()
        {
        }

        public object this[string propertyName]
        {
            get
            {
                return Properties[propertyName];
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementObject> _Objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _Objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _Objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private ManagementScope _Scope;
        private ObjectQuery _Query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _Scope = scope;
            _Query = query;
        }

        /// <summary>
        /// Reads the table of the class named after FROM and keeps the instances whose property
        /// equals the value of the WHERE clause.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match query = Regex.Match(_Query.QueryString,
                @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*(\S+))?\s*$", RegexOptions.IgnoreCase);
            if (!query.Success)
                throw new ArgumentException("Invalid query: " + _Query.QueryString);

            string[] lines = File.ReadAllLines(Path.Combine(_Scope.DataFolder, query.Groups[1].Value + ".tsv"));
            string[] names = lines[0].Split('\t');
            List<ManagementObject> found = new List<ManagementObject>();
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                    continue;
                string[] values = lines[i].Split('\t');
                ManagementObject obj = new ManagementObject();
                for (int j = 0; j < names.Length && j < values.Length; j++)
                    obj.Properties[names[j]] = values[j];
                if (query.Groups[2].Success && !query.Groups[3].Value.Equals(obj[query.Groups[2].Value]))
                    continue;
                found.Add(obj);
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }
}
