// Stand-in for the Unity engine (UnityEngine.dll): SystemInfo (values of this machine).
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
        /// <summary>
        /// Fixed; Unity gives the vendor.
        /// </summary>
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static int graphicsDeviceID { get { return 0; } }
    }
}
