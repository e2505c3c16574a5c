// Stand-in for WMI (System.Management), which this machine lacks; see ManagementObjectSearcher.

using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// One WMI object: its properties by name.
    /// </summary>
    public class ManagementObject : IDisposable
    {
        private readonly IDictionary<string, object> properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                properties.TryGetValue(propertyName, out var value);
                return value;
            }
        }

        /// <summary>
        /// The stand-in holds no WMI handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
