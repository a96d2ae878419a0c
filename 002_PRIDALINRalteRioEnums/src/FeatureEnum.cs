/*
 * Defines feature identifiers and a helper that turns each one into a dotted name. The first four
 * members are plain values 0, 2, 4 and 5, and leave 1 and 3 unused. Every later member is written
 * as CardVerified plus an offset, which gives 6 through 42, and its name follows a
 * Controller_Action pattern. Because the later values depend on CardVerified, changing that one
 * number shifts every later feature by the same amount.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public static class FeatureEnumExtensions
    {
        /// <summary>
        /// Builds the name from ToString and replaces every underscore with a dot. For example,
        /// UserManagementController_Delete becomes "UserManagementController.Delete", and System
        /// stays "System". A value with no named member, such as (FeatureEnum)1, yields "1".
        /// </summary>
        public static string ToFeatureName(this FeatureEnum feature)
        {
            return feature.ToString().Replace('_', '.');
        }
    }
    public enum FeatureEnum
    {
        /// <summary>
        /// System is 0, so it is also default(FeatureEnum).
        /// </summary>
        System = 0,

        TenantUser = 2,

        TenantAdmin = 4,

        CardVerified = 5,

        /// <summary>
        /// CardVerified + 1 evaluates to 6; each following member raises the offset by one.
        /// </summary>
        VirtualPrivateNetworkSchedulesController_GetByVpnId = CardVerified + 1,

        VirtualPrivateNetworkSchedulesController_CreateOrUpdate = CardVerified + 2,

        VirtualPrivateNetworkSchedulesController_Delete = CardVerified + 3,

        VirtualPrivateNetworkAccessLogController_GetPaginatedAsync = CardVerified + 4,

        VirtualPrivateNetworkAccessLogController_GetAllTenantsAsync = CardVerified + 5,

        VirtualPrivateNetworkAccessLogController_DeleteAllAsync = CardVerified + 6,

        VirtualPrivateNetworkAccessLogController_ExportCsvAsync = CardVerified + 7,

        VirtualPrivateNetworkAccessLogController_ExportAllTenantsCsvAsync = CardVerified + 8,

        AzureCostController_GetVpnConsumptionSummary = CardVerified + 9,

        VirtualPrivateNetworkAccessController_GetByVpnId = CardVerified + 10,

        VirtualPrivateNetworkAccessController_GetByUserId = CardVerified + 11,

        VirtualPrivateNetworkAccessController_GrantAccess = CardVerified + 12,

        VirtualPrivateNetworkAccessController_RevokeAccess = CardVerified + 13,

        VirtualPrivateNetworkAccessController_GrantAll = CardVerified + 14,

        VirtualPrivateNetworkAccessController_RevokeAll = CardVerified + 15,

        UserManagementController_GetById = CardVerified + 16,

        UserManagementController_GetByTenantId = CardVerified + 17,

        UserManagementController_GetByTenantIdPaginated = CardVerified + 18,

        UserManagementController_CreateTenantUser = CardVerified + 19,

        UserManagementController_Update = CardVerified + 20,

        UserManagementController_Delete = CardVerified + 21,

        VirtualPrivateNetworksController_GetAllCursorPaginated = CardVerified + 22,

        VirtualPrivateNetworksController_GetByTenantId = CardVerified + 23,

        VirtualPrivateNetworksController_GetForMobileAsync = CardVerified + 24,

        VirtualPrivateNetworksController_Create = CardVerified + 25,

        VirtualPrivateNetworksController_Update = CardVerified + 26,

        VirtualPrivateNetworksController_Delete = CardVerified + 27,

        VirtualPrivateNetworksController_Start = CardVerified + 28,

        VirtualPrivateNetworksController_Stop = CardVerified + 29,

        VirtualPrivateNetworksController_Restart = CardVerified + 30,

        VirtualPrivateNetworksController_ChangeIp = CardVerified + 31,

        VirtualPrivateNetworksController_UpgradeImage = CardVerified + 32,

        VirtualPrivateNetworksController_ChangeSize = CardVerified + 33,

        VirtualPrivateNetworksController_Rebuild = CardVerified + 34,

        VirtualPrivateNetworksController_RevokeCredentials = CardVerified + 35,

        VirtualPrivateNetworksController_RenewCertificate = CardVerified + 36,

        /// <summary>
        /// This last member is CardVerified + 37, which is 42. Any new feature should use offset 38
        /// or higher so it does not share a value with an existing member. The trailing comma is
        /// allowed by C#.
        /// </summary>
        VirtualPrivateNetworksController_GetDeployedRegions = CardVerified + 37,
    }
}
