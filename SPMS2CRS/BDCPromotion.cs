// CRS data layer: a Booking.com promotion (table BDCPromotion, one per venue and name).
using System;
using System.Collections.Generic;

namespace SPMS2CRS
{
    public class BDCPromotion
    {
        public int VenueID, ChannelPropertyID, MinStayThrough, PromoTypeValue;
        public bool Changed, IsActive, IsNonRefundable, RequireCC;
        public string BDCPromoNumber, Name, PromoType, Channel, LastMinuteUnit, BookFromTime, BookToTime;
        public DateTime BookableFrom, BookableTo, StayFrom, StayTo;
        public List<int> Rooms, Rates;
        public List<string> ActiveWeekdays;
        public List<DateTime> ExcludedDates, AddedDates;
        public decimal Discount;

        public List<BDCPromotion> Load(string pWhereClause)
        {
            return SdlDB.Load<BDCPromotion>("SELECT * FROM BDCPromotion " + pWhereClause);
        }

        /// <summary>Saves the promotion in place of the venue's promotion of the same name; no channel property is stored as NULL; answers whether the row was written.</summary>
        public static bool Save(BDCPromotion pPromotion)
        {
            SdlDB.Execute("DELETE FROM BDCPromotion WHERE VenueID = @p0 AND Name = @p1", pPromotion.VenueID, pPromotion.Name);
            bool lWritten = SdlDB.Save("BDCPromotion", pPromotion) > 0;
            if (pPromotion.ChannelPropertyID <= 0)
                SdlDB.Execute("UPDATE BDCPromotion SET ChannelPropertyID = NULL WHERE VenueID = @p0 AND Name = @p1", pPromotion.VenueID, pPromotion.Name);
            return lWritten;
        }
    }
}
