// CRS data layer: card transactions whose reservations were not saved (table UnsavedReservation) and the channels' code tables.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SPMS2CRS
{
    public class SRS
    {
        /// <summary>
        /// Selects which JSON body GetMyAllocatorRequest builds, and so how pArg1 and pArg2 are
        /// used.
        /// </summary>
        public enum MyAllocatorRequests { CODES, HOTELSLIST, SET_VENDORS }

        /// <summary>
        /// A card transaction held in UnsavedReservation. VenueName is not a column of that table:
        /// it comes from the join in GetUnSavedReservations and stays null when no Venue row
        /// matches.
        /// </summary>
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
            // A null reference is turned into "" so that the one bound @p0 serves both tests. With
            // "", the first test is true for every row; any other value keeps only rows with that
            // VCSRefNum.
            return SdlDB.Load<UnsavedReservations>("SELECT UnsavedReservation.*, Venue.Name AS VenueName FROM UnsavedReservation LEFT JOIN Venue ON Venue.VenueID = UnsavedReservation.VenueID WHERE @p0 = '' OR VCSRefNum = @p0", pVCSRefNum ?? string.Empty);
        }

        /// <summary>Asks VCS (setting VCSQueryURL) whether the terminal's transaction with this reference was approved; pResponseText gets its status text.</summary>
        public static bool GetVCSTransaction(UnsavedReservations pUnsavedRes, ref string pResponseText)
        {
            // Any failure ends in the catch and answers false. That covers network errors, an
            // answer that is not XML, and a missing Description or Status node, whose InnerText
            // then throws.
            try
            {
                string lAnswer;
                // Posts the terminal id as form field p1 and the reference as p2, and reads the
                // answer bytes as UTF-8.
                using (WebClient lClient = new WebClient())
                    lAnswer = Encoding.UTF8.GetString(lClient.UploadValues(SdlDB.VCSQueryURL, new NameValueCollection { { "p1", pUnsavedRes.TerminalID }, { "p2", pUnsavedRes.VCSRefNum } }));
                // The raw answer is logged before parsing, so it is kept even when it does not
                // load as XML.
                SdlDB.WriteLog(lAnswer, pUnsavedRes.VenueID, SdlDB.LogType.ePayFind);
                // A null XmlResolver keeps the parser from fetching any external DTD or entity
                // named in the answer.
                XmlDocument lXml = new XmlDocument { XmlResolver = null };
                lXml.LoadXml(lAnswer);
                pResponseText = lXml.SelectSingleNode("/vcs/Description").InnerText;
                // Only the exact, case-sensitive status text Approved counts as success;
                // pResponseText is already set whatever the status is.
                return lXml.SelectSingleNode("/vcs/Status").InnerText == "Approved";
            }
            catch (Exception ex)
            {
                // pResponseText gets the HTTP error body when the server sent one, else the
                // exception message (see SdlDB.APIWriteLog).
                pResponseText = SdlDB.APIWriteLog(pUnsavedRes.VenueID, ex, SdlDB.LogType.ePayFind);
                return false;
            }
        }

        /// <summary>Code table of Booking.com rooms (xml/roomrates: room/@id, @name, nested rate/@id, @name) or
        /// Agoda rooms and rate plans (room/@id, @name; rateplan/@id, @name). A missing name is shown empty.</summary>
        public static string GenerateCodesTable(SdlDB.ChannelID pChannelID, string pVenueName, XmlNodeList pRoomNodes, XmlNodeList pRatePlanNodes, string pHotelCode)
        {
            // Gives "" when the node has no attribute collection, as a text node has none, or
            // lacks this attribute, so no row cell is ever null.
            Func<XmlNode, string, string> attribute = (node, name) => node.Attributes == null || node.Attributes[name] == null ? string.Empty : node.Attributes[name].Value;
            List<string[]> rows = new List<string[]>();
            if (pRoomNodes != null)
            {
                foreach (XmlNode room in pRoomNodes)
                {
                    string roomID = attribute(room, "id"), roomName = attribute(room, "name");
                    bool hasRates = false;
                    // GetElementsByTagName searches all descendants, not only children. Each room
                    // node must be an element for this cast.
                    foreach (XmlNode rate in ((XmlElement)room).GetElementsByTagName("rate"))
                    {
                        // Example: room 101 named Double with rates 1 and 2 gives two rows, each
                        // repeating Double and 101 before the rate's name and id.
                        rows.Add(new[] { roomName, roomID, attribute(rate, "name"), attribute(rate, "id") });
                        hasRates = true;
                    }
                    // A room without rates still gets one row with empty rate columns, so it is
                    // not dropped from the table.
                    if (!hasRates)
                        rows.Add(new[] { roomName, roomID, string.Empty, string.Empty });
                }
            }
            if (pRatePlanNodes != null)
            {
                // Rate plans follow all rooms, with empty room columns.
                foreach (XmlNode ratePlan in pRatePlanNodes)
                    rows.Add(new[] { string.Empty, string.Empty, attribute(ratePlan, "name"), attribute(ratePlan, "id") });
            }
            // BOOKINGDOTCOM and AGODA share values with BookingCom and eps, so those get the
            // display names too; any other channel shows its enum name.
            string channel = pChannelID == SdlDB.ChannelID.BOOKINGDOTCOM ? "Booking.com" : pChannelID == SdlDB.ChannelID.AGODA ? "Agoda" : pChannelID.ToString();
            return CodesTable(pVenueName + " - " + channel + " hotel code " + pHotelCode, new[] { "Room", "Room code", "Rate", "Rate code" }, rows);
        }

        /// <summary>Code table of a MyAllocator RoomList answer (pIsRoomList) or PropertyList answer; a refusal gives its messages.</summary>
        public static string GenerateCodesTable(SdlDB.ChannelID pChannelID, string pVenueName, bool pIsRoomList, string pJson, string pHotelCode)
        {
            // Parsed before the success check so the error messages can be read; text that is not
            // a JSON object throws here instead of being reported as a refusal.
            JObject answer = JObject.Parse(pJson);
            if (!ParseMyAllocatorResponse(pJson))
            {
                StringBuilder errors = new StringBuilder("\nMyAllocator refused the request:");
                // A missing errors property, or one that is not an array, reads as empty, so a
                // refusal may show only its heading.
                foreach (JToken error in answer["errors"] as JArray ?? new JArray())
                    errors.Append(" ").Append((string)error["message"]);
                return errors.ToString();
            }
            List<string[]> rows = new List<string[]>();
            // An absent list gives no rows and so CodesTable's no-codes note. A missing Label,
            // Name or id casts to null and shows as an empty cell.
            foreach (JToken item in answer[pIsRoomList ? "RoomTypes" : "Properties"] as JArray ?? new JArray())
                rows.Add(pIsRoomList ? new[] { (string)item["Label"], (string)item["RoomId"] } : new[] { (string)item["Name"], (string)item["PropertyId"] });
            if (pIsRoomList)
                return CodesTable(pVenueName + " - MyAllocator property " + pHotelCode, new[] { "Room", "Room code" }, rows);
            return CodesTable(pVenueName + " - MyAllocator properties", new[] { "Property", "Property code" }, rows);
        }

        /// <summary>
        /// Builds an HTML fragment: a heading, then a bordered table with one header row and one
        /// row per entry. Title, headers and every cell are HTML-encoded, so channel text shows as
        /// text, not markup.
        /// </summary>
        private static string CodesTable(string pTitle, string[] pHeaders, List<string[]> pRows)
        {
            StringBuilder html = new StringBuilder("\n<h3>" + WebUtility.HtmlEncode(pTitle) + "</h3>");
            // With no rows, only the heading and a note are returned, without an empty table.
            if (pRows.Count == 0)
                return html.Append("<p>No codes returned.</p>").ToString();
            html.Append("<table border=\"1\"><tr>");
            foreach (string header in pHeaders)
                html.Append("<th>").Append(WebUtility.HtmlEncode(header)).Append("</th>");
            html.Append("</tr>");
            foreach (string[] row in pRows)
            {
                html.Append("<tr>");
                foreach (string cell in row)
                    html.Append("<td>").Append(WebUtility.HtmlEncode(cell ?? string.Empty)).Append("</td>");
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }

        /// <summary>JSON body of a MyAllocator call, carrying the CRS's vendor credentials:
        /// CODES (user token, property id), HOTELSLIST (user token, unused), SET_VENDORS (callback URL, callback password).</summary>
        public static string GetMyAllocatorRequest(MyAllocatorRequests pRequest, string pArg1, string pArg2)
        {
            // Vendor credentials come from MyAllocator's IntegratorAccount row. With no row, the
            // default struct's null fields are sent as empty strings.
            var vendor = RateRule.GetIntegratorCodes(SdlDB.ChannelID.MYAllocator);
            JObject auth = new JObject { ["VendorId"] = vendor.UserName ?? string.Empty, ["VendorPassword"] = vendor.Password ?? string.Empty };
            JObject request = new JObject { ["Auth"] = auth };
            switch (pRequest)
            {
                // CODES and HOTELSLIST add to Auth, while SET_VENDORS adds a Callback object
                // beside it. Any other value sends only the vendor credentials.
                case MyAllocatorRequests.CODES:
                    auth["UserToken"] = pArg1 ?? string.Empty;
                    auth["PropertyId"] = pArg2 ?? string.Empty;
                    break;
                case MyAllocatorRequests.HOTELSLIST:
                    auth["UserToken"] = pArg1 ?? string.Empty;
                    break;
                case MyAllocatorRequests.SET_VENDORS:
                    request["Callback"] = new JObject { ["URL"] = pArg1 ?? string.Empty, ["Password"] = pArg2 ?? string.Empty };
                    break;
            }
            // VendorSet is sent ASCII-encoded: escape anything else so it survives.
            return JsonConvert.SerializeObject(request, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
        }

        /// <summary>True when MyAllocator accepted the request: "Success" is true and no errors are listed.</summary>
        public static bool ParseMyAllocatorResponse(string pJson)
        {
            try
            {
                JObject answer = JObject.Parse(pJson);
                JArray errors = answer["errors"] as JArray;
                JToken success = answer["Success"];
                // All of these must hold: Success is present, is a JSON boolean and is true, and
                // errors is absent or empty. Example: {"Success":true,"errors":[]} passes, but
                // {"Success":"true"} fails because the value is a string.
                return success != null && success.Type == JTokenType.Boolean && (bool)success && (errors == null || errors.Count == 0);
            }
            catch (Exception)
            {
                // Text that does not parse, or is not a JSON object, counts as not accepted.
                return false;
            }
        }
    }
}
