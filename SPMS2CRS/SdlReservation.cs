// CRS data layer: a room reservation (table Reservation).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;

namespace SPMS2CRS
{
    public class SdlReservation
    {
        // every Booking.com sync reads and writes the same Booking.com codes (see SdlDB.Channel)
        public enum SyncType { BookingCom, Inventory, BDC, LordaliaBDC, Booking_Com, Future, BookingComCAPI, ByPropertyChannelID, Agoda, MyAllocator, Inserted }

        public int Row_ReservationID, VenueID, ProductTypeID, ReservationStatusID, ReservationID, GroupFolio, CRS_GroupID;
        public string WebResNumber, RoomReservationID;
        public DateTime DateArrival, DateDeparture, CreatedOn;
        public bool IsActive, NoShow;

        public List<SdlReservation> load(string pWhereClause, List<SqlParameter> pParameters)
        {
            return SdlDB.Load<SdlReservation>("SELECT * FROM Reservation " + pWhereClause, pParameters.ToArray<object>());
        }

        /// <summary>When the reservation was last reported to Booking.com (pInvalidCC: the invalid-card report); SqlDateTime.MinValue if never.</summary>
        public static DateTime BDCReported(int pRowReservationID, bool pInvalidCC)
        {
            string lDate = SdlDB.Load<string>("SELECT " + (pInvalidCC ? "BDCReportedCC" : "BDCReported") + " FROM Reservation WHERE Row_ReservationID = @p0", pRowReservationID).FirstOrDefault();
            return string.IsNullOrEmpty(lDate) ? SqlDateTime.MinValue.Value : DateTime.Parse(lDate);
        }

        public static void SetDateBDCReported(int pRowReservationID, int pVenueID, bool pInvalidCC)
        {
            SdlDB.Execute("UPDATE Reservation SET " + (pInvalidCC ? "BDCReportedCC" : "BDCReported") + " = @p2 WHERE Row_ReservationID = @p0 AND VenueID = @p1", pRowReservationID, pVenueID, DateTime.Now);
        }

        /// <summary>Flags the reservation as a no-show reported to Booking.com; the report date is the one BDCReported(row, false) reads.</summary>
        public static void SetResNoShow(int pRowReservationID, int pVenueID)
        {
            SdlDB.Execute("UPDATE Reservation SET NoShow = 1, BDCReported = @p2 WHERE Row_ReservationID = @p0 AND VenueID = @p1", pRowReservationID, pVenueID, DateTime.Now);
        }

        public static List<SdlReservation> GetReservationsByWebResNum(int pVenueID, SdlDB.ChannelID pChannelID, string pWebResNumber, bool pFlag)
        {
            return SdlDB.Load<SdlReservation>("SELECT * FROM Reservation WHERE VenueID = @p0 AND ChannelID = @p1 AND WebResNumber = @p2", pVenueID, pChannelID, pWebResNumber);
        }

        public static int CountRoomNights(string pWebResNumber)
        {
            return SdlDB.Load<int>("SELECT IFNULL(SUM(julianday(DateDeparture) - julianday(DateArrival)), 0) FROM Reservation WHERE WebResNumber = @p0", pWebResNumber)[0];
        }
    }
}
