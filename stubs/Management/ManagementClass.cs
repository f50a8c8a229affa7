// Plain stand-in for WMI's Win32_OperatingSystem class (System.Management is not in Mono): its one
// instance answers "Version" with the version of the Windows it stands for (10.0).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, whereas the real indexer
            // throws ManagementException.
            get { return _properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            // Only this class name gets an instance, carrying only a fixed Version. Any other
            // class yields an empty collection, unlike real WMI, which queries the system.
            if (_path == "Win32_OperatingSystem")
            {
                Dictionary<string, object> properties = new Dictionary<string, object>();
                properties["Version"] = "10.0";
                instances.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose()
        {
        }
    }
}
