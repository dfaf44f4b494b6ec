// CRS data layer: card payments received (table Payment).
using System;
using System.Collections.Generic;

namespace SHDClasses
{
    public class Banking
    {
        public static List<object> Search(int pVenueID, int pBookID, string pReference, string pArg4, string pArg5, string pArg6, string pArg7, DateTime pFrom, DateTime pTo)
        {
            // Yields one element per payment of the venue whose reference matches exactly and
            // whose Created date, compared by day only through SQLite's date(), lies from pFrom to
            // pTo with both ends included.
            return SPMS2CRS.SdlDB.Load<object>("SELECT Reference FROM Payment WHERE VenueID = @p0 AND Reference = @p1 AND date(Created) BETWEEN date(@p2) AND date(@p3)", pVenueID, pReference, pFrom, pTo);
        }
    }
}
