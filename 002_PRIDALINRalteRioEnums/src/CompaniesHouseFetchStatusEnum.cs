/*
 * Three fetch outcomes, implicitly numbered 0 to 2; Ok is the default.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum CompaniesHouseFetchStatusEnum
    {
        Ok,
        NotFound,
        Failed
    }
}
