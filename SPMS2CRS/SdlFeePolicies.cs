// CRS data layer: a venue's fees and taxes (table FeePolicy).
using System.Collections.Generic;

namespace SPMS2CRS
{
    public class SdlFeePolicies
    {
        public int Code;
        public decimal Amount;
        public string Type, Condition, ChargeFrequency, PolicyType, Coverage, Reserve;

        public static List<SdlFeePolicies> loadAll(int pVenueID, int pChannelPropertyID)
        {
            return SdlDB.Load<SdlFeePolicies>("SELECT * FROM FeePolicy WHERE VenueID = @p0", pVenueID);
        }
    }
}
