// Stand-in for the Unity engine (UnityEngine.dll): SystemInfo (values of this machine).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string uid;

        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static int graphicsDeviceID { get { return 0; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uid == null)
                {
                    byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    uid = Convert.ToHexString(h).ToLowerInvariant();
                }
                return uid;
            }
        }
    }
}
