// Stand-in for WMI (System.Management), which this machine lacks; see ManagementObjectSearcher.

namespace System.Management
{
    /// <summary>
    /// A WQL query such as "SELECT * FROM Win32_OperatingSystem".
    /// </summary>
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        internal string QueryString { get; }
    }
}
