/*
 * Lists twelve Azure VM sizes, numbered 0 to 11. Each member name keeps the size's own
 * underscores, such as Standard_D2s_v3. Each Description repeats that size name and then gives
 * vCPU count, RAM and bandwidth, separated by en dashes, so a caller parsing the text should split
 * on "–" and not on "-".
 */
using System.ComponentModel;

namespace PRIDALIN.RalteRio.Enums
{
    public enum AzureVmTypeEnum
    {
        [Description("Standard_B1s – 1 vCPU, 1 GiB RAM – Up to 100 Mbps")]
        Standard_B1s = 0,

        [Description("Standard_B2s – 2 vCPU, 4 GiB RAM – Up to 300 Mbps")]
        Standard_B2s = 1,

        [Description("Standard_D2s_v3 – 2 vCPU, 8 GiB RAM – Up to 3,500 Mbps")]
        Standard_D2s_v3 = 2,

        [Description("Standard_D2s_v4 – 2 vCPU, 8 GiB RAM – Up to 3,500 Mbps")]
        Standard_D2s_v4 = 3,

        [Description("Standard_D2s_v5 – 2 vCPU, 8 GiB RAM – Up to 3,500 Mbps")]
        Standard_D2s_v5 = 4,

        [Description("Standard_F2s_v2 – 2 vCPU, 4 GiB RAM – Up to 2,000 Mbps")]
        Standard_F2s_v2 = 5,

        [Description("Standard_E2s_v3 – 2 vCPU, 16 GiB RAM – Up to 3,500 Mbps")]
        Standard_E2s_v3 = 6,

        [Description("Standard_E2s_v4 – 2 vCPU, 16 GiB RAM – Up to 3,500 Mbps")]
        Standard_E2s_v4 = 7,

        [Description("Standard_L4s – 4 vCPU, 32 GiB RAM – Up to 6,000 Mbps")]
        Standard_L4s = 8,

        [Description("Standard_NC6 – 6 vCPU, 56 GiB RAM – Up to 8,000 Mbps")]
        Standard_NC6 = 9,

        /// <summary>
        /// NV6 has the same numbers as NC6 in its description, so the specs alone do not tell the
        /// two apart; only the name does.
        /// </summary>
        [Description("Standard_NV6 – 6 vCPU, 56 GiB RAM – Up to 8,000 Mbps")]
        Standard_NV6 = 10,

        [Description("Standard_DC2s_v3 – 2 vCPU, 8 GiB RAM – Up to 3,500 Mbps")]
        Standard_DC2s_v3 = 11
    }
}
