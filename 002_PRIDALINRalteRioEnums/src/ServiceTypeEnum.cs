/*
 * Two service types; Subscriber is 0, making it the default.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum ServiceTypeEnum
    {
        Subscriber = 0,
        Dedicated = 1
    }
}
