// CRS data layer: attractions near a venue (table Attraction).
using System.Collections.Generic;

namespace SPMS2CRS
{
    public class SdlAttractions
    {
        public bool IsActive;
        public string Name, Type, Distance, DistanceUnit;

        public static List<SdlAttractions> GetAttractions(int pVenueID, int pChannelPropertyID)
        {
            return SdlDB.Load<SdlAttractions>("SELECT * FROM Attraction WHERE VenueID = @p0", pVenueID);
        }
    }
}
