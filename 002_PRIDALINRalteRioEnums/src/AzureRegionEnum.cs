/*
 * Lists Azure regions as contiguous values from 0 to 45, which gives 46 members. Each member
 * carries a Description attribute that holds the spaced display name; the member name is the same
 * text with the spaces removed. ToString returns the member name, for example "EastUS2", while
 * reading the Description through reflection or TypeDescriptor gives "East US 2". If these values
 * are stored or sent as numbers, inserting a member or renumbering one would silently change which
 * region a stored number means.
 */
using System.ComponentModel;

namespace PRIDALIN.RalteRio.Enums
{
    public enum AzureRegionEnum
    {
        /// <summary>
        /// EastUS is 0, so default(AzureRegionEnum) and any uninitialised field of this type
        /// resolve to East US rather than to "no region".
        /// </summary>
        [Description("East US")]
        EastUS = 0,

        [Description("East US 2")]
        EastUS2 = 1,

        [Description("Central US")]
        CentralUS = 2,

        [Description("North Central US")]
        NorthCentralUS = 3,

        [Description("South Central US")]
        SouthCentralUS = 4,

        [Description("West US")]
        WestUS = 5,

        [Description("West US 2")]
        WestUS2 = 6,

        [Description("West US 3")]
        WestUS3 = 7,

        [Description("UK South")]
        UKSouth = 8,

        [Description("UK West")]
        UKWest = 9,

        [Description("North Europe")]
        NorthEurope = 10,

        [Description("West Europe")]
        WestEurope = 11,

        [Description("France Central")]
        FranceCentral = 12,

        [Description("France South")]
        FranceSouth = 13,

        [Description("Germany West Central")]
        GermanyWestCentral = 14,

        [Description("Germany North")]
        GermanyNorth = 15,

        [Description("Switzerland North")]
        SwitzerlandNorth = 16,

        [Description("Switzerland West")]
        SwitzerlandWest = 17,

        [Description("Norway East")]
        NorwayEast = 18,

        [Description("Norway West")]
        NorwayWest = 19,

        [Description("Poland Central")]
        PolandCentral = 20,

        [Description("Canada Central")]
        CanadaCentral = 21,

        [Description("Canada East")]
        CanadaEast = 22,

        [Description("Brazil South")]
        BrazilSouth = 23,

        [Description("Brazil Southeast")]
        BrazilSoutheast = 24,

        [Description("Chile Central")]
        ChileCentral = 25,

        [Description("South Africa North")]
        SouthAfricaNorth = 26,

        [Description("South Africa West")]
        SouthAfricaWest = 27,

        [Description("Australia East")]
        AustraliaEast = 28,

        [Description("Australia Southeast")]
        AustraliaSoutheast = 29,

        [Description("Australia Central")]
        AustraliaCentral = 30,

        [Description("New Zealand North")]
        NewZealandNorth = 31,

        [Description("Japan East")]
        JapanEast = 32,

        [Description("Japan West")]
        JapanWest = 33,

        [Description("Korea Central")]
        KoreaCentral = 34,

        [Description("Korea South")]
        KoreaSouth = 35,

        [Description("Central India")]
        CentralIndia = 36,

        [Description("South India")]
        SouthIndia = 37,

        [Description("West India")]
        WestIndia = 38,

        [Description("Southeast Asia")]
        SoutheastAsia = 39,

        [Description("East Asia")]
        EastAsia = 40,

        [Description("UAE North")]
        UAENorth = 41,

        [Description("UAE Central")]
        UAECentral = 42,

        [Description("Qatar Central")]
        QatarCentral = 43,

        [Description("Israel Central")]
        IsraelCentral = 44,

        /// <summary>
        /// MexicoCentral, at 45, is currently the highest value; a new region appended after it
        /// would take 46 and keep every existing number unchanged.
        /// </summary>
        [Description("Mexico Central")]
        MexicoCentral = 45
    }
}
