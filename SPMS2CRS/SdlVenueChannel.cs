// CRS data layer: a venue on a channel, with its rates (table RateName).
using System.Collections.Generic;

namespace SPMS2CRS
{
    public class SdlVenueChannel
    {
        public List<VenueChannelRatesStruct> Rates;

        public void load(int pChannelID, int pVenueID)
        {
            Rates = SdlDB.Load<VenueChannelRatesStruct>("SELECT *, BookingComRateCode AS RateCode, @p1 AS ChannelID FROM RateName WHERE VenueID = @p0", pVenueID, pChannelID);
        }
    }
}
