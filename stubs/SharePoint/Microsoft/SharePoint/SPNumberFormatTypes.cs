// Stand-in for SharePoint Server 2013: how many decimals a number shows.
namespace Microsoft.SharePoint
{
    public enum SPNumberFormatTypes
    {
        Automatic = 0,
        NoDecimal = 1,
        OneDecimal = 2,
        TwoDecimals = 3,
        ThreeDecimals = 4,
        FourDecimals = 5,
        FiveDecimals = 6
    }
}
