// Stand-in of WMI (System.Management) for the queries that the rule evaluators send, answered
// from this machine: Win32_PhysicalMemory from /proc/meminfo (one module of MemTotal), and one
// disk drive whose partitions are the mounted fixed drives, root first, each with one logical
// disk whose FreeSpace is the space available there.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// An unknown property gives null in this stub, whereas System.Management throws a
        /// ManagementException.
        /// </summary>
        public object this[string name]
        {
            get { return properties.ContainsKey(name) ? properties[name] : null; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        public ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private const string Drive = @"\\.\PHYSICALDRIVE0";
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            Match associated = Regex.Match(query, @"^ASSOCIATORS OF \{(\w+)\.DeviceID='(.*)'\} WHERE AssocClass = (\w+)$", RegexOptions.IgnoreCase);
            string[] drives = Drives();
            if (Regex.IsMatch(query, @"^select \* from Win32_PhysicalMemory$", RegexOptions.IgnoreCase))
            {
                string total = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
                ulong kb = ulong.Parse(Regex.Match(total, @"\d+").Value);
                // Capacity here, like FreeSpace below, is a string; System.Management gives these
                // uint64 properties as UInt64 values.
                result.Add(Object("Capacity", (kb * 1024).ToString()));
            }
            else if (Regex.IsMatch(query, @"^select \* from Win32_DiskDrive$", RegexOptions.IgnoreCase))
            {
                result.Add(Object("DeviceID", Drive));
            }
            else if (associated.Success && associated.Groups[3].Value == "Win32_DiskDriveToDiskPartition")
            {
                for (int i = 0; associated.Groups[2].Value == Drive && i < drives.Length; i++)
                {
                    result.Add(Object("DeviceID", "Disk #0, Partition #" + i, "PrimaryPartition", true));
                }
            }
            else if (associated.Success && associated.Groups[3].Value == "Win32_LogicalDiskToPartition")
            {
                Match partition = Regex.Match(associated.Groups[2].Value, @"^Disk #0, Partition #(\d+)$");
                int index = partition.Success ? int.Parse(partition.Groups[1].Value) : -1;
                if (index >= 0 && index < drives.Length)
                {
                    result.Add(Object("DeviceID", drives[index], "FreeSpace", new DriveInfo(drives[index]).AvailableFreeSpace.ToString()));
                }
            }
            else
            {
                // Any query outside these four shapes throws here, while WMI answers any valid WQL
                // query.
                throw new ManagementException("Invalid query: " + query);
            }
            return new ManagementObjectCollection(result);
        }

        private static string[] Drives()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.Name)
                .OrderBy(name => name == "/" ? 0 : 1).ToArray();
        }

        private static ManagementObject Object(params object[] pairs)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                properties[(string)pairs[i]] = pairs[i + 1];
            }
            return new ManagementObject(properties);
        }
    }
}
