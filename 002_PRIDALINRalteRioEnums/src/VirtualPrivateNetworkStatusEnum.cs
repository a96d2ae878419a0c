/*
 * VPN lifecycle states numbered 0 to 23, with Pending at 0 as the default. The provisioning stages
 * occupy 1 to 10.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum VirtualPrivateNetworkStatusEnum
    {
        Pending = 0,
        Provisioning = 1,
        ProvisioningImageReplication = 2,
        ProvisioningResourceGroup = 3,
        ProvisioningNetwork = 4,
        ProvisioningSecurity = 5,
        ProvisioningIpAddress = 6,
        ProvisioningVirtualMachine = 7,
        ProvisioningDns = 8,
        ProvisioningNodeInit = 9,
        ProvisioningCertificate = 10,
        Active = 11,
        Disconnected = 12,
        Suspended = 13,
        Failed = 14,
        AwaitingDeprovisioning = 15,
        Deprovisioning = 16,
        Deprovisioned = 17,
        Archived = 18,
        ReImaging = 19,
        ReSizing = 20,
        Rebuilding = 21,
        Error = 22,
        /// <summary>
        /// ProvisioningNetworkInterface is 23, after Error, so a numeric range check over 1 to 10
        /// for provisioning would not include it.
        /// </summary>
        ProvisioningNetworkInterface = 23
    }
}
