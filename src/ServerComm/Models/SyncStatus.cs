/*
 * Six status codes with fixed numbers, from SubscriptionValid 0 to Unknown 5.
 */
namespace OpenSesameApp.ServerComm.Models
{
    public enum SyncStatus
    {
        SubscriptionValid = 0,
        ServerRefused = 1,
        SubscriptionExpired = 2,
        VersionUpdateRequired = 3,
        UpgradePending = 4,
        Unknown = 5
    }
}
