// CRS data layer: a venue's own ePay account (table Venue).
using System.Linq;

namespace SHDClasses
{
    public class BankClient
    {
        public static string GetePayID(int pVenueID)
        {
            return SPMS2CRS.SdlDB.Load<string>("SELECT ePayID FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }
    }
}
