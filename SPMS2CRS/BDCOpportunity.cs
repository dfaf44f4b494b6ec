// CRS data layer: a Booking.com opportunity (suggestion to improve a property).
namespace SPMS2CRS
{
    public class BDCOpportunity
    {
        public byte[] Image;
        public string Category, CTA, Description, DestinationAPI, Implementation, Instructions, OpportunityID, Title, URL, Action;
        public int VenueID, ChannelPropertyID;
    }
}
