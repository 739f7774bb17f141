// Stand-in for PAClientShared (the Circle engine, not served here): PrivAppConfig, this device's identity, user keys and list of circles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PAClientShared
{
    public class ClientCircleConfig
    {
        public string CircleID { get; set; }
        public string CustomerID { get; set; }
    }

    public class PrivAppConfigSettings
    {
        //NOTE: replaced, never changed in place, so that readers may enumerate it while circles come and go
        public List<ClientCircleConfig> ClientCircleInfo_z4 { get; internal set; } = new List<ClientCircleConfig>();
    }

    public static class PrivAppConfig
    {
        private static readonly object m_lock = new object();

        public static PrivAppConfigSettings Settings { get; } = new PrivAppConfigSettings();

        public static string DeviceProfileID { get; internal set; }

        public static string PublicKey { get; internal set; }

        public static string PrivateKey { get; internal set; }

        internal static string MasterProfileID { get; set; }

        public static bool RemoveCircle(string circleID)
        {
            lock (m_lock)
            {
                var circles = Settings.ClientCircleInfo_z4.Where(c => !string.Equals(c.CircleID, circleID, StringComparison.OrdinalIgnoreCase)).ToList();
                if (circles.Count == Settings.ClientCircleInfo_z4.Count)
                {
                    return false;
                }
                Settings.ClientCircleInfo_z4 = circles;
                return true;
            }
        }

        internal static void AddCircle(ClientCircleConfig circle)
        {
            lock (m_lock)
            {
                Settings.ClientCircleInfo_z4 = Settings.ClientCircleInfo_z4.Append(circle).ToList();
            }
        }
    }
}
