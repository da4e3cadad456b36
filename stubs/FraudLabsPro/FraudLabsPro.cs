// Stand-in for FraudLabs Pro (the outside fraud-screening service that Database.fraudLabsAPIkey is
// for): screens an order's IP address and e-mail address, answering from the offline lists that the
// master's Database holds: "REJECT" for an IP in OfflineIPBlacklist or an e-mail whose domain is in
// OfflineEmailValidation, "APPROVE" otherwise. The key is not checked.
using System;

namespace FraudLabsPro
{
    public static class Order
    {
        public static void Screen(string apiKey, string ipAddress, string email, Action<string> onStatus)
        {
            Database db = GameServer.DB;
            string domain = string.IsNullOrEmpty(email) ? null : email.Substring(email.LastIndexOf('@') + 1);
            bool listed = (!string.IsNullOrEmpty(ipAddress) && db.OfflineIPBlacklist.Contains(ipAddress.Trim()))
                || (domain != null && db.OfflineEmailValidation.Exists(d => string.Equals(d, domain, StringComparison.OrdinalIgnoreCase)));
            onStatus(listed ? "REJECT" : "APPROVE");
        }
    }
}
