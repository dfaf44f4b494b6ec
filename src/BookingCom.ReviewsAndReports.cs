/*
 * Pulls recent guest reviews and property scores from a JSON review API and posts replies to it.
 * It also sends XML reports (no-show, invalid card, cancel due to invalid card) to a reporting
 * endpoint and dispatches stay-change reports. The JSON methods share one pattern. They turn a
 * venue's room infos into a distinct list of hotel codes and call the API once per code (or once
 * per page). A Basic Authorization header is built from WEB2API.getAuthentication for that code,
 * and any "errors[].message" values are collected into pMessage. The report methods put the same
 * authentication call's output inside the XML body instead, and throw when the response carries an
 * error marker. UploadBookingComReports is the entry point that picks the report method by type
 * and turns any exception into a logged false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;

namespace WEB2API
{
    public partial class BookingCom
    {
        /// <summary>
        /// Returns every review the API lists for each distinct hotel code of the venue, starting
        /// 14 days back in UTC and following "meta.next_page" links until none is given. On an API
        /// error or exception it returns the reviews gathered so far, and pMessage explains why; a
        /// clean run leaves pMessage empty.
        /// </summary>
        public static List<SPMS2CRS.BDCGuestReviews> GetGuestReviews(int pVenueID, out string pMessage)
        {
            pMessage = string.Empty;
            List<SPMS2CRS.BDCGuestReviews> BDCGuestReviews = new List<SPMS2CRS.BDCGuestReviews>();
            try
            {
                // Without room infos there are no hotel codes to query, so an empty list comes
                // back and no request is made.
                List<SPMS2CRS.SdlRoomType.RoomInfo> HubRooms = SPMS2CRS.SdlRoomType.GetRoomInfos(SPMS2CRS.SdlReservation.SyncType.Inserted, pVenueID, true);
                if (SPMS2CRS.SdlDB.ListIsNullOrEmpty<SPMS2CRS.SdlRoomType.RoomInfo>(HubRooms))
                {
                    return BDCGuestReviews;
                }
                // Split rooms into a unique set of hotels
                List<string> HotelCodes = new List<string>();

                // Keeps the first-seen order and drops empty codes and repeats, e.g. rooms coded
                // A, B, A and "" give [A, B], so each hotel is queried once.
                for (int i = 0; i < HubRooms.Count; i++)
                {
                    if (!string.IsNullOrEmpty(HubRooms[i].HotelCode) && !HotelCodes.Contains(HubRooms[i].HotelCode))
                    {
                        HotelCodes.Add(HubRooms[i].HotelCode);
                    }
                }
                // Shared across loop passes: empty means build the first-page query for the
                // current hotel, non-empty means fetch this page link instead.
                string nextPageURL = string.Empty;
                for (int i = 0; i < HotelCodes.Count; i++)
                {
                    // The header is rebuilt on every pass from the current hotel code, including
                    // page follow-ups, because the loop index is what selects the hotel.
                    var ExtraHeaders = new List<WEB2API.ExtraHeader> { new WEB2API.ExtraHeader("Authorization", $"Basic {WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG, true, HotelCodes[i])}") };

                    // The first page filters by from_date, today's UTC date minus 14 days in
                    // yyyy-MM-dd. A run on the 20th of a month asks from the 6th. Later pages use
                    // the server's link verbatim, which carries its own query.
                    var WebReq = new WEB2API.RequestStruct
                    {
                        ExtraHeaders = ExtraHeaders,
                        ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG,
                        HotelCode = HotelCodes[i],
                        LogType = SPMS2CRS.SdlDB.LogType.Inserted,
                        VenueID = pVenueID,
                        Method = "GET",
                        URL = (string.IsNullOrEmpty(nextPageURL) ? $"{mGetGuestReviewsURL}{HotelCodes[i]}/reviews?from_date={System.DateTime.UtcNow.AddDays(-14).ToString("yyyy-MM-dd")}" : nextPageURL)
                    };

                    var sResponse = WEB2API.doWebRequest(WebReq);
                    // Cleared before parsing, so a response without next_page, or a non-JSON
                    // response, ends paging and lets the loop move to the next hotel.
                    nextPageURL = string.Empty;

                    // Only bodies that start with "{" are parsed; empty, non-JSON or plain-text
                    // replies are skipped for this hotel without adding anything to pMessage.
                    if (!string.IsNullOrEmpty(sResponse) && sResponse.StartsWith("{"))
                    {
                        JObject response = JObject.Parse(sResponse);
                        if (response == null)
                        {
                            return BDCGuestReviews;
                        }
                        // A non-empty errors array stops the whole method, not just this hotel.
                        // Messages are joined with newlines, and reviews from hotels already
                        // processed are still returned.
                        if (response["errors"] != null)
                        {
                            JArray jAErrs = (JArray)response["errors"];
                            if (jAErrs != null && jAErrs.Count > 0)
                            {
                                foreach (JObject jOErr in jAErrs)
                                {
                                    if (jOErr["message"] != null && !string.IsNullOrEmpty(jOErr["message"].ToString()))
                                    {
                                        pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + jOErr["message"].ToString();
                                    }
                                }
                                return BDCGuestReviews;
                            }
                        }

                        if (response["meta"] != null && response["meta"]["next_page"] != null)
                        {
                            // The next-page link is read before the reviews, and the paging check
                            // at the end of the block uses it even when this page holds no
                            // reviews.
                            nextPageURL = response["meta"]["next_page"].ToString();
                        }

                        if (response["data"] != null && response["data"]["reviews"] != null)
                        {
                            JArray jAReviews = (JArray)response["data"]["reviews"];

                            // Missing top-level fields become empty strings or
                            // SqlDateTime.MinValue. Timestamps must match "yyyy-MM-dd HH:mm:ss"
                            // exactly (parsed with the current culture). Any other shape throws
                            // and ends the whole fetch in the catch below.
                            foreach (JObject jOreview in jAReviews)
                            {
                                var tBDCGuestReview = new SPMS2CRS.BDCGuestReviews();
                                tBDCGuestReview.VenueID = pVenueID;
                                tBDCGuestReview.HotelCode = HotelCodes[i];
                                tBDCGuestReview.ReviewID = (jOreview["review_id"] == null ? string.Empty : jOreview["review_id"].ToString());
                                tBDCGuestReview.CreatedDate = (jOreview["created_timestamp"] == null ? SqlDateTime.MinValue.Value : DateTime.ParseExact(jOreview["created_timestamp"].ToString(), "yyyy-MM-dd HH:mm:ss", null));
                                tBDCGuestReview.DateLastChanged = (jOreview["last_change_timestamp"] == null ? SqlDateTime.MinValue.Value : DateTime.ParseExact(jOreview["last_change_timestamp"].ToString(), "yyyy-MM-dd HH:mm:ss", null));
                                tBDCGuestReview.WebResNumber = (jOreview["reservation_id"] == null ? string.Empty : jOreview["reservation_id"].ToString());
                                // Each nested part is first set to a default instance and only
                                // replaced when the JSON object has values, so Scoring, Reviewer,
                                // Content and Reply are never null on a returned review.
                                tBDCGuestReview.Scoring = new SPMS2CRS.BDCGuestReviews.BDCScoring();
                                if (jOreview["scoring"] != null && jOreview["scoring"].HasValues)
                                {
                                    JObject jOscoring = (JObject)jOreview["scoring"];
                                    // Absent or empty scores become 0. The JSON key "services"
                                    // feeds the Service property.
                                    tBDCGuestReview.Scoring = new SPMS2CRS.BDCGuestReviews.BDCScoring
                                    {
                                        Score = (jOscoring["review_score"].IsNullOrEmpty() ? 0 : jOscoring["review_score"].ToObject<float>()),
                                        Clean = (jOscoring["clean"].IsNullOrEmpty() ? 0 : jOscoring["clean"].ToObject<float>()),
                                        Facilities = (jOscoring["facilities"].IsNullOrEmpty() ? 0 : jOscoring["facilities"].ToObject<float>()),
                                        Location = (jOscoring["location"].IsNullOrEmpty() ? 0 : jOscoring["location"].ToObject<float>()),
                                        Service = (jOscoring["services"].IsNullOrEmpty() ? 0 : jOscoring["services"].ToObject<float>()),
                                        Staff = (jOscoring["staff"].IsNullOrEmpty() ? 0 : jOscoring["staff"].ToObject<float>()),
                                        Value = (jOscoring["value"].IsNullOrEmpty() ? 0 : jOscoring["value"].ToObject<float>()),
                                        Comfort = (jOscoring["comfort"].IsNullOrEmpty() ? 0 : jOscoring["comfort"].ToObject<float>())
                                    };
                                }
                                tBDCGuestReview.Reviewer = new SPMS2CRS.BDCGuestReviews.BDCReviewer();
                                if (jOreview["reviewer"] != null && jOreview["reviewer"].HasValues)
                                {
                                    JObject jOreviewer = (JObject)jOreview["reviewer"];
                                    // IsGenius is false when the field is absent or empty;
                                    // otherwise the token goes through Convert.ToBoolean.
                                    tBDCGuestReview.Reviewer = new SPMS2CRS.BDCGuestReviews.BDCReviewer
                                    {
                                        CountryCode = (jOreviewer["country_code"].IsNullOrEmpty() ? string.Empty : jOreviewer["country_code"].ToString()),
                                        Name = (jOreviewer["name"].IsNullOrEmpty() ? string.Empty : jOreviewer["name"].ToString()),
                                        IsGenius = (!jOreviewer["is_genius"].IsNullOrEmpty() && Convert.ToBoolean(jOreviewer["is_genius"]))
                                    };
                                }
                                tBDCGuestReview.Content = new SPMS2CRS.BDCGuestReviews.BDCContent();
                                if (jOreview["content"] != null && jOreview["content"].HasValues)
                                {
                                    JObject jOcontent = (JObject)jOreview["content"];
                                    tBDCGuestReview.Content = new SPMS2CRS.BDCGuestReviews.BDCContent
                                    {
                                        LanguageCode = (jOcontent["language_code"].IsNullOrEmpty() ? string.Empty : jOcontent["language_code"].ToString()),
                                        Headline = (jOcontent["headline"].IsNullOrEmpty() ? string.Empty : jOcontent["headline"].ToString()),
                                        Positive = (jOcontent["positive"].IsNullOrEmpty() ? string.Empty : jOcontent["positive"].ToString()),
                                        Negative = (jOcontent["negative"].IsNullOrEmpty() ? string.Empty : jOcontent["negative"].ToString())
                                    };
                                }
                                tBDCGuestReview.Reply = new SPMS2CRS.BDCGuestReviews.BDCReply();
                                if (jOreview["reply"] != null && jOreview["reply"].HasValues)
                                {
                                    JObject jOreply = (JObject)jOreview["reply"];
                                    // A reply without last_change_timestamp keeps
                                    // SqlDateTime.MinValue as its change date.
                                    tBDCGuestReview.Reply = new SPMS2CRS.BDCGuestReviews.BDCReply
                                    {
                                        Text = (jOreply["text"].IsNullOrEmpty() ? string.Empty : jOreply["text"].ToString()),
                                        DateLastChanged = (jOreply["last_change_timestamp"].IsNullOrEmpty() ? SqlDateTime.MinValue.Value : DateTime.ParseExact(jOreply["last_change_timestamp"].ToString(), "yyyy-MM-dd HH:mm:ss", null))
                                    };
                                }
                                BDCGuestReviews.Add(tBDCGuestReview);
                            }
                        }
                        // Repeat the request for the same hotel with the next page
                        if (!string.IsNullOrEmpty(nextPageURL))
                        {
                            // Stepping the index back cancels the loop's increment, so the same
                            // hotel is requested again with nextPageURL. A hotel with three pages
                            // costs three requests before the next code is tried.
                            i--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the venue and its message replaces pMessage; the
                // list built so far is still returned at the end.
                SPMS2CRS.SdlDB.APIWriteLog(pVenueID, ex, SPMS2CRS.SdlDB.LogType.Inserted);
                pMessage = ex.Message;
            }
            return BDCGuestReviews;
        }

        /// <summary>
        /// Posts the reply text as {"reply": text} to the review's URL under its hotel code.
        /// Returns false without any request when the object is null or its reply text, ReviewID or
        /// HotelCode is empty. Success means a JSON object came back with no non-empty errors
        /// array.
        /// </summary>
        public static bool ReplyToReview(SPMS2CRS.BDCGuestReviews pBDCGuestReviews, out string pMessage)
        {
            pMessage = string.Empty;
            bool Success = false;
            try
            {
                // The null check on the review object comes first, so the later property reads in
                // this condition only run on a non-null object.
                if (pBDCGuestReviews == null || string.IsNullOrEmpty(pBDCGuestReviews.Reply.Text) || string.IsNullOrEmpty(pBDCGuestReviews.ReviewID) || string.IsNullOrEmpty(pBDCGuestReviews.HotelCode))
                {
                    return false;
                }

                string sData = WEB2API.ConvertJsonToString(new JObject
                {
                    ["reply"] = pBDCGuestReviews.Reply.Text
                });

                // Authentication is looked up by the review's own hotel code, not by venue,
                // matching how GetGuestReviews filled that field.
                var extraHeaders = new List<WEB2API.ExtraHeader> { new WEB2API.ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG, true, pBDCGuestReviews.HotelCode)) };

                var webReq = new WEB2API.RequestStruct
                {
                    ExtraHeaders = extraHeaders,
                    ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG,
                    HotelCode = pBDCGuestReviews.HotelCode,
                    LogType = SPMS2CRS.SdlDB.LogType.Inserted,
                    VenueID = pBDCGuestReviews.VenueID,
                    Method = "POST",
                    ContentType = "application/json",
                    Data = sData,
                    URL = mGetGuestReviewsURL + pBDCGuestReviews.HotelCode + "/reviews/" + pBDCGuestReviews.ReviewID
                };

                var sResponse = WEB2API.doWebRequest(webReq);
                // A JSON reply counts as success unless it holds error entries, whose messages go
                // into pMessage. Any other reply text is handed back as pMessage with a false
                // result.
                if (!string.IsNullOrEmpty(sResponse) && sResponse.StartsWith("{"))
                {
                    JObject response = JObject.Parse(sResponse);
                    if (response == null)
                    {
                        return false;
                    }
                    if (response["errors"] != null)
                    {
                        JArray jAErrs = (JArray)response["errors"];
                        if (jAErrs != null && jAErrs.Count > 0)
                        {
                            foreach (JObject jOErr in jAErrs)
                            {
                                if (jOErr["message"] != null && !string.IsNullOrEmpty(jOErr["message"].ToString()))
                                {
                                    pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + jOErr["message"].ToString();
                                }
                            }
                            return false;
                        }
                    }
                    Success = true;
                }
                else
                {
                    // The raw response becomes the message, so the caller sees whatever the server
                    // or doWebRequest returned, possibly empty.
                    pMessage = sResponse;
                }
            }
            catch (Exception ex)
            {
                // The venue for logging comes from the review object; pMessage is overwritten with
                // the exception text and the result stays false.
                SPMS2CRS.SdlDB.APIWriteLog(pBDCGuestReviews.VenueID, ex, SPMS2CRS.SdlDB.LogType.Inserted);
                pMessage = ex.Message;
            }

            return Success;
        }

        /// <summary>
        /// Fetches each hotel's score summary and copies five categories (review_score, clean,
        /// location, comfort, value) into one object. With several hotel codes each category is
        /// overwritten by later hotels. If hotel A gives clean 8.5 and B gives 9.0, Clean ends as
        /// B's. A category that B lacks keeps A's value.
        /// </summary>
        public static SPMS2CRS.BDCGuestReviews.BDCOvarallScore GetPropertyScores(int pVenueID, out string pMessage)
        {
            pMessage = string.Empty;
            SPMS2CRS.BDCGuestReviews.BDCOvarallScore ovarallScore = new SPMS2CRS.BDCGuestReviews.BDCOvarallScore();

            try
            {
                // Same hotel-code derivation as GetGuestReviews; no rooms returns a default score
                // object with no request.
                List<SPMS2CRS.SdlRoomType.RoomInfo> HubRooms = SPMS2CRS.SdlRoomType.GetRoomInfos(SPMS2CRS.SdlReservation.SyncType.Inserted, pVenueID, true);
                if (SPMS2CRS.SdlDB.ListIsNullOrEmpty<SPMS2CRS.SdlRoomType.RoomInfo>(HubRooms))
                {
                    return ovarallScore;
                }
                // Split rooms into a unique set of hotels
                List<string> HotelCodes = new List<string>();

                for (int i = 0; i < HubRooms.Count; i++)
                {
                    if (!string.IsNullOrEmpty(HubRooms[i].HotelCode) && !HotelCodes.Contains(HubRooms[i].HotelCode))
                    {
                        HotelCodes.Add(HubRooms[i].HotelCode);
                    }
                }

                // One request per hotel with no paging; a non-JSON reply skips that hotel
                // silently.
                for (int i = 0; i < HotelCodes.Count; i++)
                {
                    var extraHeaders = new List<WEB2API.ExtraHeader> { new WEB2API.ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG, true, HotelCodes[i])) };

                    var webReq = new WEB2API.RequestStruct
                    {
                        ExtraHeaders = extraHeaders,
                        ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG,
                        HotelCode = HotelCodes[i],
                        LogType = SPMS2CRS.SdlDB.LogType.Inserted,
                        VenueID = pVenueID,
                        Method = "GET",
                        URL = $"{mGetGuestReviewsURL}{HotelCodes[i]}/score"
                    };

                    var sResponse = WEB2API.doWebRequest(webReq);
                    if (!string.IsNullOrEmpty(sResponse) && sResponse.StartsWith("{"))
                    {
                        JObject response = JObject.Parse(sResponse);
                        if (response == null)
                        {
                            return ovarallScore;
                        }
                        // HasValues is checked first, so an empty errors array is ignored and the
                        // data is still read.
                        if (response["errors"] != null && response["errors"].HasValues)
                        {
                            JArray jAerrors = (JArray)response["errors"];
                            if (jAerrors != null && jAerrors.Count > 0)
                            {
                                foreach (JObject jOerror in jAerrors)
                                {
                                    if (!jOerror["message"].IsNullOrEmpty() && !string.IsNullOrEmpty(jOerror["message"].ToString()))
                                    {
                                        pMessage += (string.IsNullOrEmpty(pMessage) ? "" : "\n") + jOerror["message"].ToString();
                                    }
                                }
                                // An error stops at this hotel and returns what earlier hotels
                                // filled in, with the joined messages in pMessage.
                                return ovarallScore;
                            }
                        }

                        // Each category is read only when its object has values, so a missing
                        // category leaves the previous value, or the default, in place.
                        if (response["data"] != null && response["data"].HasValues)
                        {
                            if (response["data"]["scores"] != null && response["data"]["scores"].HasValues)
                            {
                                if (response["data"]["scores"]["review_score"] != null && response["data"]["scores"]["review_score"].HasValues)
                                {
                                    ovarallScore.ReviewScore = getScore((JObject)response["data"]["scores"]["review_score"]);
                                }
                                if (response["data"]["scores"]["clean"] != null && response["data"]["scores"]["clean"].HasValues)
                                {
                                    ovarallScore.Clean = getScore((JObject)response["data"]["scores"]["clean"]);
                                }
                                if (response["data"]["scores"]["location"] != null && response["data"]["scores"]["location"].HasValues)
                                {
                                    ovarallScore.Location = getScore((JObject)response["data"]["scores"]["location"]);
                                }
                                if (response["data"]["scores"]["comfort"] != null && response["data"]["scores"]["comfort"].HasValues)
                                {
                                    ovarallScore.Comfort = getScore((JObject)response["data"]["scores"]["comfort"]);
                                }
                                if (response["data"]["scores"]["value"] != null && response["data"]["scores"]["value"].HasValues)
                                {
                                    ovarallScore.Value = getScore((JObject)response["data"]["scores"]["value"]);
                                }
                            }
                        }
                    }
                }   
            }
            catch (Exception ex)
            {
                // On an exception the partly filled object is still returned, with pMessage set to
                // the exception text.
                SPMS2CRS.SdlDB.APIWriteLog(pVenueID, ex, SPMS2CRS.SdlDB.LogType.Inserted);
                pMessage = ex.Message;
            }

            return ovarallScore;
        }

        /// <summary>
        /// Turns one score object into score and review count, using 0 for either value when its
        /// field is absent or empty.
        /// </summary>
        private static SPMS2CRS.BDCGuestReviews.BDCScore getScore(JObject pObject)
        {
            return new SPMS2CRS.BDCGuestReviews.BDCScore
            {
                Score = (pObject["score"].IsNullOrEmpty() ? 0 : pObject["score"].ToObject<float>()),
                ReviewCount = (pObject["review_count"].IsNullOrEmpty() ? 0 : Convert.ToInt32(pObject["review_count"]))
            };
        }

        #region Reporting API
        /// <summary>
        /// Loads the reservation's room rows and sends the requested report. Returns false when no
        /// rows are found or when anything throws. No-show may be sent once for the whole
        /// reservation. Invalid-card and cancel reports act on the first row only, and stay-change
        /// and per-room no-show go through every row.
        /// </summary>
        public static bool UploadBookingComReports(SPMS2CRS.BDCReportingAPI.BComReports pData)
        {
            try
            {
                SPMS2CRS.SdlReservation lReservation = new SPMS2CRS.SdlReservation();
                List<SPMS2CRS.SdlReservation> RoomReservation = new List<SPMS2CRS.SdlReservation>();
                // With a ReservationID the rows must also match venue, channel and WebResNumber;
                // the number is passed as a parameter, and null becomes an empty string. Without
                // one, rows are found by WebResNumber alone.
                if (pData.ReservationID > 0)
                {
                    List<SqlParameter> sqlParams = new List<SqlParameter> { new SqlParameter("@WebResNumber", pData.WebResNumber ?? string.Empty) };
                    RoomReservation = lReservation.load($"WHERE VenueID = {pData.VenueID} AND ChannelID = {(int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG} AND ReservationID = '{pData.ReservationID}' AND WebResNumber=@WebResNumber", sqlParams);
                }
                else
                {
                    RoomReservation = SPMS2CRS.SdlReservation.GetReservationsByWebResNum(pData.VenueID, SPMS2CRS.SdlDB.ChannelID.BookingComLTG, pData.WebResNumber, true);
                }

                // Success starts true so the per-row cases only need to clear it; one failing row
                // makes the result false while the remaining rows are still sent.
                if (!SPMS2CRS.SdlDB.ListIsNullOrEmpty(RoomReservation))
                {
                    bool Success = true;
                    if (pData.ReportType == SPMS2CRS.BDCReportingAPI.BookingComReportType.NoShow)
                    {
                        // A single room row is reported as a whole-reservation no-show (pDoFullRes
                        // true) rather than per room.
                        if (RoomReservation.Count == 1)
                        {
                            return BookingComReportNoShow(RoomReservation[0], pData.WaiveNoShowFees, true);
                        }
                        else
                        {
                            // For several rows the group's master row is the one whose CRS_GroupID
                            // is positive and equals its own Row_ReservationID. If none is found,
                            // control falls through to the per-room loop below.
                            lReservation = RoomReservation.Find(R => R.CRS_GroupID > 0 && R.CRS_GroupID == R.Row_ReservationID);
                            if (lReservation != null && lReservation.Row_ReservationID > 0)
                            {
                                return BookingComReportNoShow(lReservation, pData.WaiveNoShowFees, true);
                            }
                        }
                    }

                    for (int i = 0; i < RoomReservation.Count; i++)
                    {
                        switch (pData.ReportType)
                        {
                            // Both invalid-card cases return inside the first pass, so only
                            // RoomReservation[0] is ever reported. An invalid card is refused once
                            // the arrival date has passed.
                            case SPMS2CRS.BDCReportingAPI.BookingComReportType.InvalidCC:
                                if (RoomReservation[i].DateArrival.Date < DateTime.Today.Date)
                                {
                                    return false;
                                }
                                return BookingComReportInvalidCC(RoomReservation[i], pData.VenueID, RoomReservation[i].ProductTypeID);
                            case SPMS2CRS.BDCReportingAPI.BookingComReportType.StayChange:
                                if (!BookingComReportStayChange(RoomReservation[i], pData.NewDateDepart, pData.NewTotal)) { Success = false; }
                                break;
                            case SPMS2CRS.BDCReportingAPI.BookingComReportType.NoShow:
                                // Per-room no-show skips inactive rows, rows without a
                                // RoomReservationID and rows already marked NoShow; only a
                                // skipped-free row whose report fails clears Success.
                                if (RoomReservation[i].IsActive && !string.IsNullOrEmpty(RoomReservation[i].RoomReservationID) && !RoomReservation[i].NoShow && !BookingComReportNoShow(RoomReservation[i], pData.WaiveNoShowFees))
                                {
                                    Success = false;
                                }
                                break;
                            case SPMS2CRS.BDCReportingAPI.BookingComReportType.CancelDueToInvalidCC:
                                return BookingComReportCancelDueToInvalidCC(RoomReservation[i], pData.VenueID, RoomReservation[i].ProductTypeID);
                        }
                    }
                    // A report type that matches no case leaves Success true, so it returns true
                    // without sending anything.
                    return Success;
                }
                return false;
            }
            catch (Exception ex)
            {
                // A null pData already fails at the first property read and is logged under venue
                // -1; all report exceptions, including the error-response ones thrown below, end
                // here as false.
                SPMS2CRS.SdlDB.APIWriteLog(pData == null ? -1 : pData.VenueID, ex, SPMS2CRS.SdlDB.LogType.Inserted);
                return false;
            }
        }

        /// <summary>
        /// Declare a NoShow with the reservation and waive fees
        /// </summary>
        /// <returns>Returns true if declaration got enqueued</returns>
        public static bool BookingComReportNoShow(SPMS2CRS.SdlReservation res, bool pWaiveFees, bool pDoFullRes = false)
        {
            // Stays empty when the report is not sent, which makes the final check return false.
            string sResponse = "";
            // Check if a NoShow to this reservation hasn't been reported already
            if (SPMS2CRS.SdlReservation.BDCReported(res.Row_ReservationID, false) > SqlDateTime.MinValue.Value) { return false; }

            // Only Report if arrival date is today or in the past and less 3 days in the past
            if (DateTime.Now.Date >= res.DateArrival.Date && DateTime.Now.Date < res.DateArrival.AddDays(3).Date)
            {
                // Room infos are filtered by the reservation's product type, and the first one's
                // hotel code drives both the authentication and the request.
                List<SPMS2CRS.SdlRoomType.RoomInfo> HubRooms = SPMS2CRS.SdlRoomType.GetRoomInfos(SPMS2CRS.SdlReservation.SyncType.Inserted, res.VenueID, res.ProductTypeID, true);
                if (SPMS2CRS.SdlDB.ListIsNullOrEmpty(HubRooms))
                {
                    return false;
                }

                StringBuilder sContent = new StringBuilder();
                // The whole-reservation form puts waived_fees on a report element whose text is
                // is_no_show. The per-room form nests an is_no_show element carrying the room
                // reservation id.
                if (pDoFullRes)
                {
                    sContent.Append("<reservation_id>" + res.WebResNumber + "</reservation_id>");
                    sContent.Append("<report waived_fees=\"" + (pWaiveFees ? "yes" : "no") + "\">is_no_show</report>");
                }
                else
                {
                    sContent.Append("<reservation_id>" + res.WebResNumber + "</reservation_id>");
                    sContent.Append("<report>");
                    sContent.Append("<is_no_show roomreservation_id=\"" + res.RoomReservationID + "\" waived_fees=\"" + (pWaiveFees ? "yes" : "no") + "\"/>");
                    sContent.Append("</report>");
                }

                // The body wraps the authentication output and the report content in one request
                // element and is posted to mReportingURL as form-encoded data.
                string sDataOut = "<request>" + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG, false, HubRooms[0].HotelCode) + sContent.ToString() + "</request>";
                SPMS2CRS.SdlVenues.APIVenue apiVenue = SPMS2CRS.SdlVenues.getAPIVenue(res.VenueID);

                var WebReq = new WEB2API.RequestStruct
                {
                    VenueID = res.VenueID,
                    ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG,
                    Venue = apiVenue,
                    HotelCode = HubRooms[0].HotelCode,
                    LogType = SPMS2CRS.SdlDB.LogType.Inserted,
                    Method = "POST",
                    ContentType = "application/x-www-form-urlencoded",
                    Data = sDataOut,
                    URL = mReportingURL
                };

                sResponse = WEB2API.doWebRequest(WebReq);
                // Any occurrence of "error" in the response throws, with the venue, response and
                // sent content in the message; callers other than UploadBookingComReports receive
                // this exception directly.
                if (!string.IsNullOrEmpty(sResponse) && sResponse.Contains("error"))
                {
                    throw new Exception("LO(" + res.VenueID + ") - " + sResponse + " Data = " + sContent.ToString());
                }
                // Any other non-empty response marks the reservation as no-show locally, even when
                // the text lacks "enqueued" and the method returns false.
                if (!string.IsNullOrEmpty(sResponse))
                {
                    // Flag reservation as BDC reported NO SHOW
                    SPMS2CRS.SdlReservation.SetResNoShow(res.Row_ReservationID, res.VenueID);
                }
            }
            return (!string.IsNullOrEmpty(sResponse) && sResponse.Contains("enqueued"));
        }

        /// <summary>
        /// Declare the reservation as invalid credit card
        /// </summary>
        /// <returns>Returns true if declaration got enqueued</returns>
        public static bool BookingComReportInvalidCC(SPMS2CRS.SdlReservation res, int pVenueID, int pProductTypeID)
        {
            // Reports the reservation's card as invalid for the hotel of its product type. It
            // records the report time on any non-empty reply and returns true only when the reply
            // mentions "enqueued".
            List<SPMS2CRS.SdlRoomType.RoomInfo> HubRooms = SPMS2CRS.SdlRoomType.GetRoomInfos(SPMS2CRS.SdlReservation.SyncType.Inserted, pVenueID, pProductTypeID, true);
            if (SPMS2CRS.SdlDB.ListIsNullOrEmpty<SPMS2CRS.SdlRoomType.RoomInfo>(HubRooms))
            {
                return false;
            }

            string sResponse = "";
            StringBuilder sContent = new StringBuilder();
            sContent.Append("<reservation_id>" + res.WebResNumber + "</reservation_id>");
            sContent.Append("<report>cc_is_invalid</report>");

            SPMS2CRS.SdlVenues.APIVenue apiVenue = SPMS2CRS.SdlVenues.getAPIVenue(pVenueID);
            string sDataOut = "<request>" + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG, false, HubRooms[0].HotelCode) + sContent.ToString() + "</request>";

            var WebReq = new WEB2API.RequestStruct
            {
                VenueID = pVenueID,
                ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG,
                Venue = apiVenue,
                HotelCode = HubRooms[0].HotelCode,
                LogType = SPMS2CRS.SdlDB.LogType.Inserted,
                Method = "POST",
                ContentType = "application/x-www-form-urlencoded",
                Data = sDataOut,
                URL = mReportingURL
            };

            sResponse = WEB2API.doWebRequest(WebReq);
            // This check looks for the "<error>" tag, narrower than the plain "error" match used
            // for no-show reports.
            if (sResponse.Contains("<error>"))
            {
                throw new Exception("LO(" + pVenueID + ") - " + sResponse + " Data = " + sContent.ToString());
            }
            if (!string.IsNullOrEmpty(sResponse))
            {
                // The true flag here matches the one BookingComReportCancelDueToInvalidCC passes
                // to BDCReported when it reads the invalid-card report time.
                SPMS2CRS.SdlReservation.SetDateBDCReported(res.Row_ReservationID, res.VenueID, true);
            }
            return (!string.IsNullOrEmpty(sResponse) && sResponse.Contains("enqueued"));
        }

        /// <summary>
        /// Cancel the reservation due to an invalid credit card
        /// </summary>
        /// <returns>Returns true if declaration got enqueued</returns>
        public static bool BookingComReportCancelDueToInvalidCC(SPMS2CRS.SdlReservation pRes, int pVenueID, int pProductTypeID)
        {
            // Reads the invalid-card report time. No report yet (SqlDateTime.MinValue or earlier)
            // or a report under 2 hours old blocks the cancel.
            DateTime MinCCreportTime = SPMS2CRS.SdlReservation.BDCReported(pRes.Row_ReservationID, true);
            if (MinCCreportTime <= SqlDateTime.MinValue.Value || (DateTime.Now - MinCCreportTime).TotalHours < 2)
            {
                // Invalid card reported, at least 2 hours since report
                return false;
            }
            // Lead time runs from creation to midnight after the arrival day. Created at 10:00
            // three days before arrival gives 86 hours, so 24 hours must pass after the report.
            // Created at 10:00 the day before arrival gives 38 hours and goes to the branch below.
            if ((pRes.DateArrival.AddDays(1).Date - pRes.CreatedOn).TotalHours > 48)
            {
                // Reservation older than 48hours, execute at least 24hours after report
                if ((DateTime.Now - MinCCreportTime).TotalHours < 24)
                {
                    return false;
                }
            }
            else if (SPMS2CRS.SdlReservation.CountRoomNights(pRes.WebResNumber) < 10)
            {
                // A booking made on its arrival day at 14:00 or later skips the 12-hour wait; one
                // made at 15:00 that day can be cancelled 2 hours after the report.
                if (pRes.CreatedOn.Date != pRes.DateArrival.Date || pRes.CreatedOn.Hour < 14)
                {
                    // Unless created after 2pm on the day of arrival
                    // Reservation newer than 48hours, execute at least 12hours after report
                    if ((DateTime.Now - MinCCreportTime).TotalHours < 12)
                    {
                        return false;
                    }
                }
            }

            // The timing rules are checked before any room lookup or request, so an early call
            // returns false without network traffic.
            List<SPMS2CRS.SdlRoomType.RoomInfo> HubRooms = SPMS2CRS.SdlRoomType.GetRoomInfos(SPMS2CRS.SdlReservation.SyncType.Inserted, pVenueID, pProductTypeID, true);
            if (SPMS2CRS.SdlDB.ListIsNullOrEmpty<SPMS2CRS.SdlRoomType.RoomInfo>(HubRooms))
            {
                return false;
            }

            string sResponse = "";
            StringBuilder sContent = new StringBuilder();
            sContent.Append("<reservation_id>" + pRes.WebResNumber + "</reservation_id>");
            sContent.Append("<report>cancel_reservation_invalid_cc</report>");

            string sDataOut = "<request>" + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG, false, HubRooms[0].HotelCode) + sContent.ToString() + "</request>";
            SPMS2CRS.SdlVenues.APIVenue apiVenue = SPMS2CRS.SdlVenues.getAPIVenue(pVenueID);

            var WebReq = new WEB2API.RequestStruct
            {
                VenueID = pVenueID,
                ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingComLTG,
                Venue = apiVenue,
                HotelCode = HubRooms[0].HotelCode,
                LogType = SPMS2CRS.SdlDB.LogType.Inserted,
                Method = "POST",
                ContentType = "application/x-www-form-urlencoded",
                Data = sDataOut,
                URL = mReportingURL
            };

            sResponse = WEB2API.doWebRequest(WebReq);
            if (sResponse.Contains("<error>"))
            {
                throw new Exception("LO(" + pVenueID + ") - " + sResponse + " Data = " + sContent.ToString());
            }
            // Unlike the other reports, no local flag is set here; the result depends only on the
            // reply containing "enqueued".
            return (!string.IsNullOrEmpty(sResponse) && sResponse.Contains("enqueued"));
        }
        #endregion
    }
}
