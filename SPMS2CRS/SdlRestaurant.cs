// CRS data layer: a venue's restaurant (table Restaurant).
using System.Collections;
using System.Linq;

namespace SPMS2CRS
{
    public class SdlRestaurant
    {
        public int VenueID;
        public string Name, MonHoursFrom, MonHoursTo, TueHoursFrom, TueHoursTo, WedHoursFrom, WedHoursTo, ThurHoursFrom, ThurHoursTo, FriHoursFrom, FriHoursTo, SatHoursFrom, SatHoursTo, SunHoursFrom, SunHoursTo;
        public bool OffersBreakfast, OffersDinner;
        /// <summary>
        /// Stored in its column as JSON text and read back as an ArrayList through SdlDB.FromDB.
        /// </summary>
        public ArrayList CuisinesProvided;

        /// <summary>
        /// Fills this instance from the venue's Restaurant row. Answers false and leaves the
        /// instance untouched when there is no row; with several rows, the first returned is used.
        /// </summary>
        public bool load(int pVenueID, int pChannelPropertyID)
        {
            SdlRestaurant lRestaurant = SdlDB.Load<SdlRestaurant>("SELECT * FROM Restaurant WHERE VenueID = @p0", pVenueID).FirstOrDefault();
            if (lRestaurant == null)
                return false;
            // Copies every public field, so a field absent from the table is reset to its default
            // rather than kept.
            foreach (var lField in typeof(SdlRestaurant).GetFields())
                lField.SetValue(this, lField.GetValue(lRestaurant));
            return true;
        }
    }
}
