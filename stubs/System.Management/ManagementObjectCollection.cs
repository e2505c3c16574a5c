// Stand-in for WMI (System.Management), which this machine lacks; see ManagementObjectSearcher.

using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The objects that answer a query.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        /// <summary>
        /// The stand-in holds no WMI handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
