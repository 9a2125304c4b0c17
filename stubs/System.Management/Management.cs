// Stand-in for System.Management (WMI), which Mono does not implement. Used only for runs and
// tests under Mono: "select * from CLASS" answers with that class's instances from the machine
// description named by LEDBAR_MACHINE, one "wmi CLASS Name=Value|Name=Value" line each.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> Properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            Properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!Properties.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found: " + propertyName);
                return value;
            }
            set { Properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties) { }
    }

    public class ManagementObjectCollection : ICollection, IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> Objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            Objects = objects;
        }

        public int Count { get { return Objects.Count; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)Objects).CopyTo(array, index);
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(Objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> Objects;
            private int Index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                Objects = objects;
            }

            public ManagementBaseObject Current { get { return Objects[Index]; } }
            object IEnumerator.Current { get { return Current; } }

            public bool MoveNext()
            {
                return ++Index < Objects.Count;
            }

            public void Reset()
            {
                Index = -1;
            }

            public void Dispose() { }
        }
    }

    public class ManagementObjectSearcher : Component
    {
        private readonly string ClassName;

        public ManagementObjectSearcher(string queryString)
        {
            string[] words = queryString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int from = Array.FindIndex(words, w => w.Equals("from", StringComparison.OrdinalIgnoreCase));
            if (from < 0 || from + 1 >= words.Length)
                throw new ManagementException("Invalid query: " + queryString);
            // Only the word after "from" is kept, so a where clause or property list is ignored in
            // this stub, while WMI filters and projects the results by them.
            ClassName = words[from + 1];
        }

        /// <summary>
        /// The scope is ignored in this stub, whereas System.Management runs the query in that WMI
        /// namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) : this(queryString) { }

        /// <summary>
        /// Instances come from the LEDBAR_MACHINE file, or machine.txt, instead of WMI, and every
        /// property value is a string, where WMI gives typed values such as integers.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            string path = Environment.GetEnvironmentVariable("LEDBAR_MACHINE") ?? "machine.txt";
            string prefix = "wmi " + ClassName + " ";
            foreach (string line in File.ReadAllLines(path))
            {
                if (!line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string pair in line.Substring(prefix.Length).Split('|'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        properties[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1);
                }
                objects.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(objects);
        }
    }
}
