// CRS data layer: card transactions whose reservations were not saved (table UnsavedReservation) and the channels' code tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace SPMS2CRS
{
    public class SRS
    {
        public enum MyAllocatorRequests { CODES, HOTELSLIST, SET_VENDORS }

        public class UnsavedReservations
        {
            public int VenueID, BookID;
            public string VCSRefNum, TerminalID, VenueName, GuestName;
            public DateTime Arrival, Departure, Created;
            public bool IsActivity;
        }

        /// <summary>The unsaved transactions, all ("") or those with the VCS reference.</summary>
        public static List<UnsavedReservations> GetUnSavedReservations(string pVCSRefNum)
        {
            return SdlDB.Load<UnsavedReservations>("SELECT UnsavedReservation.*, Venue.Name AS VenueName FROM UnsavedReservation LEFT JOIN Venue ON Venue.VenueID = UnsavedReservation.VenueID WHERE @p0 = '' OR VCSRefNum = @p0", pVCSRefNum ?? string.Empty);
        }

        //VCS-SNIPPET

        //SRS-SNIPPET
    }
}
