/*
 * Three VPN protocols numbered 0 to 2; IKEv2 is the default.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum VpnProtocolEnum
    {
        IKEv2 = 0,
        VLess = 1,
        WireGuard = 2
    }
}
