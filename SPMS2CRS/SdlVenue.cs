// CRS data layer: a venue (table Venue).
using System.Linq;

namespace SPMS2CRS
{
    public class SdlVenue
    {
        public int VenueID;
        public string eResUserName, eResPassword, BookingComUserName, BookingComPassword, BookingComLegalEntityID;
        public bool BookingComCAPIAuthorised, UseTax;
        public decimal TaxPercentage;

        public static string GetVenueName(int pVenueID)
        {
            // Returns null when no Venue row has that ID, because FirstOrDefault on an empty
            // sequence of strings returns null.
            return SdlDB.Load<string>("SELECT Name FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }
    }
}
