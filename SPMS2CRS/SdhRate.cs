// CRS data layer: a venue's rates (table RateName, with its Booking.com rate plan code) and the rooms they are sold on (table RateCode).
using System.Collections.Generic;

namespace SPMS2CRS
{
    public class SdhRate
    {
        public struct RateCodeInfo { public string HotelCode, RateCode; public int RateNameID, RateCodeID, ProductTypeID; }

        /// <summary>
        /// Gives one row per rate and room-type pair in RateCode for the venue, with the sync's
        /// hotel code from RoomType and rate code from RateName. A rate on a room type with no
        /// RoomType row gets a null HotelCode through the LEFT JOIN.
        /// </summary>
        public static List<RateCodeInfo> getRateCodeInfos(int pVenueID, SdlReservation.SyncType sync)
        {
            // The column prefix comes only from SdlDB.Channel's fixed names. For example, an Agoda
            // sync reads AgodaHotelCode and AgodaRateCode.
            string lChannel = SdlDB.Channel(sync);
            return SdlDB.Load<RateCodeInfo>("SELECT RoomType." + lChannel + "HotelCode AS HotelCode, RateName." + lChannel + "RateCode AS RateCode, RateCode.RateNameID, RateCode.RateCodeID, RateCode.ProductTypeID"
                + " FROM RateCode JOIN RateName ON RateName.RateNameID = RateCode.RateNameID LEFT JOIN RoomType ON RoomType.VenueID = RateCode.VenueID AND RoomType.ProductTypeID = RateCode.ProductTypeID WHERE RateCode.VenueID = @p0", pVenueID);
        }

        public static bool saveBookingComRateCodes(int pVenueID, int pChannelPropertyID, int pRateNameID, string pRateCode)
        {
            // Touches only this venue's RateName row, answering false when the venue has no rate
            // with that id.
            return SdlDB.Execute("UPDATE RateName SET BookingComRateCode = @p2 WHERE VenueID = @p0 AND RateNameID = @p1", pVenueID, pRateNameID, pRateCode) > 0;
        }
    }
}
