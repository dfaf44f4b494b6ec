// CRS data layer: a booking being paid for, not yet saved as reservations (table TempBooking).
using System.Collections.Generic;
using System.Linq;

namespace SPMS2CRS
{
    public class SdlTempBooking
    {
        public string Title, FirstName, LastName, Email, Country;

        /// <summary>
        /// Copies the TempBooking row's guest details into this instance; when there is no row for
        /// pBookID, the values come from a new SdlTempBooking, so all five fields become null.
        /// </summary>
        public void load(int pBookID)
        {
            SdlTempBooking lBooking = SdlDB.Load<SdlTempBooking>("SELECT * FROM TempBooking WHERE BookID = @p0", pBookID).FirstOrDefault() ?? new SdlTempBooking();
            Title = lBooking.Title; FirstName = lBooking.FirstName; LastName = lBooking.LastName; Email = lBooking.Email; Country = lBooking.Country;
        }

        public static List<int> GetBookIDs(string pVcsRefNum)
        {
            // One VCS reference number may match several BookIDs.
            return SdlDB.Load<int>("SELECT BookID FROM TempBooking WHERE VCSRefNum = @p0", pVcsRefNum);
        }
    }
}
