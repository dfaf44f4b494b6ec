// CRS data layer: a reservation report to Booking.com.
using System;

namespace SPMS2CRS
{
    public class BDCReportingAPI
    {
        public enum BookingComReportType { NoShow, InvalidCC, StayChange, CancelDueToInvalidCC }

        /// <summary>
        /// One report about a reservation. It names the reservation by CRS id and by the
        /// Booking.com web reservation number, gives the report kind, and carries the values that
        /// some kinds use.
        /// </summary>
        public class BComReports
        {
            public int ReservationID, VenueID;
            public string WebResNumber;
            public BookingComReportType ReportType;
            public bool WaiveNoShowFees;
            public DateTime NewDateDepart;
            public decimal NewTotal;
        }
    }
}
