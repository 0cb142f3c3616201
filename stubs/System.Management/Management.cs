// Stand-in for System.Management (WMI queries), which Mono does not implement. It answers
// "SELECT ... FROM Win32_Processor" from this machine's /proc/cpuinfo: one object per physical
// processor, with NumberOfCores.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// An unknown property name throws KeyNotFoundException from the dictionary here, whereas
        /// System.Management throws ManagementException.
        /// </summary>
        public object this[string propertyName] => Properties[propertyName];
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            _className = Regex.Match(queryString, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            // Only Win32_Processor is answered; any other class throws here, where
            // System.Management queries WMI for it.
            if (!_className.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException($"Class {_className} is not available here.");
            return new ManagementObjectCollection(Processors());
        }

        /// <summary>
        /// Groups the logical processors of /proc/cpuinfo by "physical id" and reads "cpu cores";
        /// where those fields are missing (as on Arm) every logical processor counts as a core.
        /// </summary>
        private static List<ManagementObject> Processors()
        {
            var blocks = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => b.Split('\n').Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2)
                    .GroupBy(p => p[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim()))
                .Where(b => b.ContainsKey("processor")).ToList();
            if (blocks.All(b => b.ContainsKey("cpu cores")))
                return blocks.GroupBy(b => b.TryGetValue("physical id", out string id) ? id : "0")
                    .Select(g => Processor(int.Parse(g.First()["cpu cores"]))).ToList();
            return new List<ManagementObject> { Processor(blocks.Count) };
        }

        private static ManagementObject Processor(int cores)
        {
            var processor = new ManagementObject();
            // Each object carries only NumberOfCores, unlike a WMI Win32_Processor.
            processor.Properties["NumberOfCores"] = (uint)cores;
            return processor;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
