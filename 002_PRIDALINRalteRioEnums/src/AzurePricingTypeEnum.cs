/*
 * Two Azure pricing types with display text in Description attributes; Consumption, value 0, is
 * the default.
 */
using System.ComponentModel;

namespace PRIDALIN.RalteRio.Enums
{
    public enum AzurePricingTypeEnum
    {
        [Description("Pay-as-you-go")]
        Consumption = 0,

        [Description("Reserved Instance (1-year or 3-year)")]
        Reservation = 1
    }
}
