// CRS data layer: a venue's rate with its code on a channel.
namespace SPMS2CRS
{
    public struct VenueChannelRatesStruct { public string RateCode, RateName; public int ChannelID, RateNameID, VenueID; }
}
