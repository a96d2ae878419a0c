/*
 * Five document types numbered from 1, so 0 matches no named member.
 */
namespace PRIDALIN.RalteRio.Enums
{
    public enum DocumentTypeEnum
    {
        PP = 1,
        TOS = 2,
        AUP = 3,
        SLA = 4,
        DPA = 5
    }
}
