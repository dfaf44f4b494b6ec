/*
 * Holds the shared declarations for this partial class: endpoint URLs built from one configurable
 * base address, small structs for legal entities, rates, rooms and products, a status enum,
 * converters between bool and "1"/"0", and one method that reports a changed stay. The reporting
 * method throttles itself on a stored report date, then checks a chain of date and total
 * conditions. If they pass, it builds an XML request authenticated with the first room's hotel
 * code and posts it to the reporting URL. Any non-empty reply records a new report date, but the
 * method returns true only when the reply mentions "enqueued".
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using SPMS2CRS;

namespace WEB2API
{
    public partial class BookingCom
    {
        public struct BookingComLegalEntity
        {
            public string LegalEntityid;
            public string CompanyName;
            public string Country;
            public string City;
            public string Email;
            public int NumberOfProperties;
        }

        private static string mContactSupport = "\n\nPlease contact Lordalia Support";

        /// <summary>
        /// Reports a new departure date and total for a stay in progress and returns true only when
        /// the reply contains "enqueued". Failed checks leave result empty and return false, while
        /// a reply holding an error element throws.
        /// </summary>
        public static bool BookingComReportStayChange(SdlReservation res, DateTime pNewDateDepart, decimal pNewTotal)
        {
            string result = "";
            DateTime dateReported = SdlReservation.BDCReported(res.Row_ReservationID, false);
            
            // The SQL minimum date means the reservation was never reported, so the 24-hour
            // throttle is skipped. For example, a report stamped yesterday at 10:00, checked today
            // at 09:00, is within 24 hours and returns false.
            if (dateReported > SqlDateTime.MinValue.Value)
            {
                if (dateReported > DateTime.Now.AddHours(-24))
                    return false;
            }

            // Both identifiers are written into the XML request, so without them there is nothing
            // to report.
            if (string.IsNullOrEmpty(res.WebResNumber) || string.IsNullOrEmpty(res.RoomReservationID))
                return false;

            // The stay must be under way: arrival on or before today and departure today or later.
            // The new departure must not be in the past, must differ from the current one, must
            // fall after arrival, and the total must be positive. For example, arrival on the 3rd,
            // departure on the 7th, today the 5th and a new departure on the 6th all pass.
            if (res.DateArrival <= DateTime.Today.Date)
            {
                if (res.DateDeparture >= DateTime.Today.Date)
                {
                    if (pNewDateDepart.Date >= DateTime.Today.Date)
                    {
                        if (pNewDateDepart.Date != res.DateDeparture.Date)
                        {
                            if (res.DateArrival.Date < pNewDateDepart.Date && pNewTotal > 0)
                            {
                                // Only the first room's hotel code is used, both to authenticate
                                // and to route the request.
                                List<SdlRoomType.RoomInfo> rooms = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.LordaliaBDC, res.VenueID, res.ProductTypeID, true);

                                /* Exit if no rooms are found. */
                                if (SdlDB.ListIsNullOrEmpty(rooms))
                                    return false;

                                // Dates are written as yyyy-MM-dd and the price with two decimals,
                                // so 150 becomes "150.00".
                                System.Text.StringBuilder data = new System.Text.StringBuilder();
                                data.Append("<reservation_id>" + res.WebResNumber + "</reservation_id>");
                                data.Append("<stay_change>");
                                data.Append("<roomreservation_id>" + res.RoomReservationID + "</roomreservation_id>");
                                data.Append("<checkin>" + res.DateArrival.ToString("yyyy-MM-dd") + "</checkin>");
                                data.Append("<checkout>" + pNewDateDepart.ToString("yyyy-MM-dd") + "</checkout>");
                                data.Append("<price>" + pNewTotal.ToString("0.00") + "</price>");
                                data.Append("</stay_change>");
                                // The authentication fragment comes before the stay change, and
                                // both are wrapped in a single request element.
                                string invData = "<request>" + WEB2API.getAuthentication(new SdlVenue(), (int)SdlDB.ChannelID.BookingCom, false, rooms[0].HotelCode) + data.ToString() + "</request>";
                                SdlVenues.APIVenue pVenueInfo = SdlVenues.getAPIVenue(res.VenueID);
                                result = WEB2API.doWebRequest(new WEB2API.RequestStruct { VenueID = res.VenueID, ChannelID = (int)SdlDB.ChannelID.BookingCom, Venue = pVenueInfo, HotelCode = rooms[0].HotelCode, LogType = SdlDB.LogType.BookingCom, Method = "POST", Data = invData, ContentType = "application/x-www-form-urlencoded", URL = mReportingURL });

                                // The message carries the venue ID, the reply and the payload. No
                                // report date is stored, so a later call will try again.
                                if (!string.IsNullOrEmpty(result) && result.Contains("<error>"))
                                    throw new Exception("LO(" + res.VenueID.ToString() + ") - " + result + " Data = " + data.ToString());

                                // Stamping the date here makes the check at the top reject any
                                // repeat call within the next 24 hours.
                                if (!string.IsNullOrEmpty(result))
                                    SdlReservation.SetDateBDCReported(res.Row_ReservationID, res.VenueID, false);
                            }
                        }
                    }
                }
            }
            return !string.IsNullOrEmpty(result) && result.Contains("enqueued");
        }

        public enum CheckStatusType { Open, Check, Closed }

        /// <summary>
        /// Reads the AppSettings key and falls back to the public supply endpoint. Static
        /// initializers run in textual order, so every URL field below sees this value.
        /// </summary>
        internal static readonly string mBookingComURL = System.Configuration.ConfigurationManager.AppSettings["BookingComURL"] ?? "https://supply-xml.booking.com";
        private static string mRateURL = mBookingComURL + "/hotels/ota/OTA_HotelRatePlanNotif";
        private static string mGetRateURL = mBookingComURL + "/hotels/xml/rates";
        private struct BookingComRates
        {
            public string RateCode;
            public string RateName;
        }

        private static string mRoomURL = mBookingComURL + "/hotels/ota/OTA_HotelInvNotif";
        private static string mGetRoomURL = mBookingComURL + "/hotels/xml/rooms";
        private struct BookingComRooms
        {
            public string RoomCode;
            public string RoomName;
        }

        private static string mProductURL = mBookingComURL + "/hotels/ota/OTA_HotelProductNotif";
        private static string mGetProductURL = mBookingComURL + "/hotels/xml/roomrates";
        /// <summary>
        /// Ties a room code to a rate code together with its cancellation policy, meal plan and
        /// booking rules. IsNew marks a pairing that has not been sent before.
        /// </summary>
        private struct BookingComProduct
        {
            public string RoomCode;
            public string RateCode;
            public bool IsNew;
            public SdlRoomType.PolicySetup CancelPolicy;
            public string MealPlan;
            public List<RateRule.Rule> BookingRules;
        }

        /// <summary>
        /// Maps a numeric rate name ID to the rate code string.
        /// </summary>
        private struct RateCodeStruct
        {
            public int RateNameID;
            public string RateCode;
        }

        private static string mGetLegalEntitiesURL = mBookingComURL + "/hotels/xml/legalentities";

        private static string mHotelURL = mBookingComURL + "/hotels/ota/OTA_HotelDescriptiveContentNotif";

        private static string mHotelPullURL = mBookingComURL + "/hotels/ota/OTA_HotelDescriptiveInfo";

        private static string mStatusURL = mBookingComURL + "/hotels/ota/OTA_HotelSummaryNotif";

        private static string mPromotionsURL = mBookingComURL + "/hotels/xml/promotions";

        private static string mGetPromotionsURL = mBookingComURL + "/hotels/xml/getpromotions";

        private static string mGetGuestReviewsURL = mBookingComURL + "/review-api/properties/";

        private static string mReportingURL = mBookingComURL + "/hotels/xml/reporting";

        /// <summary>
        /// Encodes true as "1" and false as "0".
        /// </summary>
        private static string booleantoBinary(bool pValue)
        {
            return (pValue ? "1" : "0");
        }

        /// <summary>
        /// Only the exact string "1" is true, so "true", " 1" and null all give false.
        /// </summary>
        private static bool binaryToBool(string pValue)
        {
            return pValue == "1";
        }
    }
}
