// CRS data layer: venue look-ups (table Venue).
using System.Linq;

namespace SPMS2CRS
{
    /// <summary>
    /// Every look-up keys on VenueID and takes FirstOrDefault. An unknown venue gives null for
    /// strings, 0 for numbers, or an all-default struct.
    /// </summary>
    public class SdlVenues
    {
        /// <summary>
        /// Being a struct, it never comes back as null. When getAPIVenue finds no venue, it has
        /// VenueID 0 and null strings.
        /// </summary>
        public struct APIVenue
        {
            public int VenueID;
            public bool BookingComCAPIAuthorised;
            public string VenueType, eResUserName, eResPassword, BookingComUserName, BookingComPassword, MyAllocatorUserToken, Name;
        }

        public static APIVenue getAPIVenue(int pVenueID)
        {
            return SdlDB.Load<APIVenue>("SELECT * FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        public static SdlVenue getVenue(int pVenueID)
        {
            return SdlDB.Load<SdlVenue>("SELECT * FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        /// <summary>Stores the venue's hotel code with the sync's channel, and links the venue's room types that have none to it.</summary>
        public static bool SetHotelCode(int pVenueID, string pHotelCode, SdlReservation.SyncType pSyncType)
        {
            // SdlDB.Channel turns the sync type into a column prefix, so each sync type reads and
            // writes its own HotelCode, UserName, Password and ServiceURL columns. The prefix is
            // spliced into the SQL text because a column name cannot be a parameter.
            string lColumn = SdlDB.Channel(pSyncType) + "HotelCode";
            // Room types are updated before the venue, and only where their code is NULL or empty.
            // A room type that already has a code keeps it.
            SdlDB.Execute("UPDATE RoomType SET " + lColumn + " = @p1 WHERE VenueID = @p0 AND IFNULL(" + lColumn + ", '') = ''", pVenueID, pHotelCode);
            // Only the Venue update decides the result: true when at least one Venue row changed.
            return SdlDB.Execute("UPDATE Venue SET " + lColumn + " = @p1 WHERE VenueID = @p0", pVenueID, pHotelCode) > 0;
        }

        public static string getSiteMinderServiceURL(int pVenueID)
        {
            return SdlDB.Load<string>("SELECT SiteMinderServiceURL FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        public static string GetCurrencyCode(int pVenueID, int pChannelID)
        {
            return SdlDB.Load<string>("SELECT CurrencyCode FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        public static string getUserName(int pVenueID, SdlReservation.SyncType pSyncType)
        {
            return SdlDB.Load<string>("SELECT " + SdlDB.Channel(pSyncType) + "UserName FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        public static string getPassword(int pVenueID, SdlReservation.SyncType pSyncType)
        {
            return SdlDB.Load<string>("SELECT " + SdlDB.Channel(pSyncType) + "Password FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        public static string GetServiceURL(int pVenueID, SdlReservation.SyncType pSyncType)
        {
            return SdlDB.Load<string>("SELECT " + SdlDB.Channel(pSyncType) + "ServiceURL FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }

        /// <summary>The venue's PayGate id; its PayGate password comes back through pPassword.</summary>
        public static long GetPayGateCompanyID(int pVenueID, int pChannelID, ref string pPassword)
        {
            // The password is read by its own query, so it comes back even when no PayGate id is
            // stored. A NULL PayGateID and a missing venue both give 0.
            pPassword = SdlDB.Load<string>("SELECT PayGatePassword FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
            return SdlDB.Load<long>("SELECT IFNULL(PayGateID, 0) FROM Venue WHERE VenueID = @p0", pVenueID).FirstOrDefault();
        }
    }
}
