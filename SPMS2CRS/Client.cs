// CRS data layer: a venue as a client of the CRS's banking (table Venue).
using System.Linq;

namespace SHDClasses
{
    public class Client
    {
        public static bool ePayActive(int pVenueID)
        {
            return SPMS2CRS.SdlDB.Load<bool>("SELECT IFNULL(ePayActive, 0) FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }
    }
}
