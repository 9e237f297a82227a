// Stands in for the game web API's parts the title, account, login, profile and option screens reach beyond
// WebApiNet.cs: the maintenance notice every answer carries in __bas, account deletion, ...
using System;
using System.Collections.Generic;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Set (start, end) while the service is under maintenance: every answer's __bas says so, with the dates.</summary>
        public static Tuple<DateTime, DateTime> MaintenanceTime;

        static Dictionary<string, object> Maintenance(Dictionary<string, object> bas)
        {
            var m = MaintenanceTime;
            bas["isMaintenance"] = m == null ? 0 : 1;
            if (m != null)
            {
                bas["maintenanceStartDate"] = m.Item1.ToString("yyyy-MM-dd HH:mm:ss");
                bas["maintenanceEndDate"] = m.Item2.ToString("yyyy-MM-dd HH:mm:ss");
                bas["maintenanceStartTime"] = new DateTimeOffset(m.Item1).ToUnixTimeSeconds();
                bas["maintenanceEndTime"] = new DateTimeOffset(m.Item2).ToUnixTimeSeconds();
            }
            return bas;
        }
    
        /// <summary>Deletes the caller's account when the password is its own (mail password, or the device's for a device account).</summary>
        [WebApi("account/delete")]
        static object AccountDelete(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                if (req["account_password"] != (a.password ?? a.devicePassword)) return new { result = "NG" };
                Accounts.Remove(a);
                return new { result = "OK" };
            }
        }
    }
}
