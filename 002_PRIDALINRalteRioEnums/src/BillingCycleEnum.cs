/*
 * Two billing cycles; Monthly is 0, so it is the default.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum BillingCycleEnum
    {
        Monthly = 0,
        Annually = 1
    }
}
