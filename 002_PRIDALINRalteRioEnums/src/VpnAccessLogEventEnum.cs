/*
 * Three access-log event kinds; Connected, being 0, is the default.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum VpnAccessLogEventEnum
    {
        Connected = 0,

        AccessGranted = 1,

        AccessRevoked = 2
    }
}
