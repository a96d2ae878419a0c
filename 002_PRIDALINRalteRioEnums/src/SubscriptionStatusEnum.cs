/*
 * Nine subscription states numbered 0 to 8; Created, being 0, is the default.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum SubscriptionStatusEnum
    {
        Created = 0,
        Active = 1,
        Cancelled = 2,
        PastDue = 3,
        Unpaid = 4,
        Trialing = 5,
        Incomplete = 6,
        IncompleteExpired = 7,
        Paused = 8
    }
}
