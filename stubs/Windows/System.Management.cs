// Stand-in for System.Management (WMI) for builds off Windows: Win32_ComputerSystem from this host,
// which, like a server edition of Windows, has no root\SecurityCenter2 namespace for AntiVirusProduct.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementBaseObject : IDisposable
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName] => this.Properties[propertyName].Value;

        public void Dispose()
        {
        }

        /// <summary>
        /// The instances of a WMI class on this host.
        /// </summary>
        internal static IEnumerable<ManagementBaseObject> GetInstances(string className)
        {
            if (string.Equals(className, "Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                // The host is in a domain when it has a NIS domain name.
                string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                var computerSystem = new ManagementBaseObject();
                computerSystem.Properties["Name"] = new PropertyData { Value = Environment.MachineName };
                computerSystem.Properties["PartOfDomain"] = new PropertyData { Value = !string.IsNullOrEmpty(domainName) && domainName != "(none)" };
                yield return computerSystem;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string path;

        /// <summary>
        /// The path names a class and a key, for example Win32_ComputerSystem.Name='HOST'.
        /// </summary>
        public ManagementObject(string path)
        {
            this.path = path;
        }

        public void Get()
        {
            Match match = Regex.Match(this.path, @"^(\w+)\.(\w+)='(.*)'$");
            ManagementBaseObject instance = GetInstances(match.Groups[1].Value)
                .FirstOrDefault(o => o.Properties.TryGetValue(match.Groups[2].Value, out PropertyData key) && string.Equals(key.Value as string, match.Groups[3].Value, StringComparison.OrdinalIgnoreCase));
            if (instance == null)
            {
                throw new InvalidOperationException("Not found: " + this.path);
            }

            foreach (var property in instance.Properties)
            {
                this.Properties[property.Key] = property.Value;
            }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;

        private readonly string query;

        public ManagementObjectSearcher(string scope, string query)
        {
            this.scope = scope;
            this.query = query;
        }

        public IEnumerable<ManagementBaseObject> Get()
        {
            // The host's only namespace is root\cimv2.
            if (!this.scope.EndsWith(@"\root\cimv2", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid namespace");
            }

            return ManagementBaseObject.GetInstances(Regex.Match(this.query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value);
        }

        public void Dispose()
        {
        }
    }
}
