/*
 * Six roles numbered 1 to 6, SystemAdmin first, Subscriber last; no 0.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum RoleHierarchyEnum
    {
        SystemAdmin = 1,
        Manager = 2,
        Admin = 3,
        User = 4,
        Dedicated = 5,
        Subscriber = 6,
    }
}
