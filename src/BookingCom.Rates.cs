/*
 * Synchronises a venue's rate plans with Booking.com and keeps the stored rate codes and room
 * codes in step with what the channel reports. BDCRates and BDCRates1 gather the rates to upload,
 * check the venue's Booking.com authorisation and find a hotel code, then hand off to
 * createUpdateRates. That method downloads the plans already on Booking.com and reconciles stored
 * codes against them by name. It then sends one OTA_HotelRatePlanNotifRQ that overlays known plans
 * and creates unknown ones. After a successful reply, codes for new plans are parsed from the
 * cross-references and matched codes not yet stored are saved. Failures return false with a
 * user-facing message, and exceptions are logged against the venue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Web;
using SHDClasses;
using SPMS2CRS;

namespace WEB2API
{
    public partial class BookingCom
    {
        #region Get Room Types codes
        /// <summary>
        /// Reads every InventoryCrossRef in a Booking.com response and stores its ResponseInvCode
        /// against the room type whose ID equals its RequestInvCode. It depends on the shared
        /// mWebRoomTypes list being filled before the call. A response with no cross-references, or
        /// any node lacking either code, fails the whole call. Codes already saved for earlier
        /// nodes stay saved. Returns true only when every node was handled without a save error,
        /// and sets pMessage on each failure path.
        /// </summary>
        private static bool GetRoomCodes(int pVenueID, string pXML, ref string pMessage)
        {
            try
            {
                XmlNodeList invCrossRefNodes = WEB2API.GetNodes(pXML, "InventoryCrossRef");
                if (invCrossRefNodes != null && invCrossRefNodes.Count > 0)
                {
                    foreach (XmlNode node in invCrossRefNodes)
                    {
                        String requestCode = WEB2API.GetSingleNode(node, "@RequestInvCode");
                        String responseCode = WEB2API.GetSingleNode(node, "@ResponseInvCode");

                        if (!String.IsNullOrEmpty(responseCode) && !String.IsNullOrEmpty(requestCode))
                        {
                            foreach (SdlRoomType r in mWebRoomTypes)
                            {
                                // IDs are compared as strings, so a request code of "042" would
                                // not match room type 42.
                                if (r.RoomTypeID.ToString() == requestCode)
                                {
                                    //Save the roomcodes to the database, if the codes have not been saved.
                                    if (String.IsNullOrEmpty(r.BookingComRoomCode) || r.BookingComRoomCode != responseCode)
                                        if (!SdlRoomType.setBookingComRoomCodes(pVenueID, r.RoomTypeID, responseCode))
                                        {
                                            // The first failed save stops the loop, so any
                                            // remaining cross-references are not processed.
                                            pMessage = "Error Saving roomcodes for " + r.ProductTypeName + mContactSupport;
                                            SdlDB.APIWriteLog(pVenueID, new Exception("Error Saving roomcodes for " + r.ProductTypeName + " from webresponse - " + pXML), SdlDB.LogType.SDLG_API_CAPI);
                                            return false;
                                        }
                                }
                            }
                        }
                        else
                        {
                            // Reached when a node carries only one of the two codes; one
                            // incomplete node fails the entire response.
                            pMessage = "Error Saving roomcodes" + mContactSupport;
                            SdlDB.APIWriteLog(pVenueID, new Exception("Error retrieving roomcodes from webresponse - " + pXML), SdlDB.LogType.SDLG_API_CAPI);
                            return false;
                        }
                    }
                }
                else
                {
                    // A response without cross-references is treated as an error, not as having
                    // nothing to save.
                    pMessage = "Error Saving roomcodes" + mContactSupport;
                    SdlDB.APIWriteLog(pVenueID, new Exception("Error retrieving roomcodes from webresponse - " + pXML), SdlDB.LogType.SDLG_API_CAPI);
                    return false;
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(pVenueID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error retrieving room codes from Booking.Com.\n";
                pMessage += retrieveErrorMessage(e.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region Creating Rates
        /// <summary>
        /// Uploads the rate plans configured on the venue's Booking.com channel. It fails with a
        /// message when no rates exist. It returns true without doing anything when the venue is
        /// not authorised for the Booking.com connection. After a successful upload it re-reads the
        /// stored rate codes and reports failure if none are there, so true means at least one code
        /// is in the database.
        /// </summary>
        public static bool BDCRates(int pVenueID, out string pMessage)
        {
            pMessage = String.Empty;
            try
            {
                SdlVenueChannel v = new SdlVenueChannel();
                v.load((int)SdlDB.ChannelID.BookingCom, pVenueID);
                if (v.Rates == null || v.Rates.Count <= 0)
                {
                    pMessage = "please upload rates first";
                    return false;
                }

                SdlVenues.APIVenue pVenue = SdlVenues.getAPIVenue(pVenueID);
                if (!pVenue.BookingComCAPIAuthorised)
                    return true;
                List<SdlRoomType.RoomInfo> rooms = null;
                rooms = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.BookingComCAPI, pVenueID, -1, true);
                String hotelCode = String.Empty;
                if (rooms != null && rooms.Count > 0)
                {
                    // The hotel code comes from the first room info that has one; codes on later
                    // rooms are ignored even if they differ.
                    for (int i = 0; i < rooms.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(rooms[i].HotelCode))
                        {
                            hotelCode = rooms[i].HotelCode;
                            break;
                        }
                    }
                }
                if (String.IsNullOrEmpty(hotelCode))
                {
                    pMessage = "Booking.Com Hotelcode not specified" + mContactSupport;
                    return false;
                }
                // -1 is passed as the channel property ID, so every rate-code save on this path is
                // made with -1.
                if (createUpdateRates(v.Rates, pVenue, -1, hotelCode, out pMessage))
                {
                    List<SdhRate.RateCodeInfo> r = SdhRate.getRateCodeInfos(pVenue.VenueID, SdlReservation.SyncType.BookingComCAPI);
                    if (r == null || r.Count <= 0)
                    {
                        pMessage = "Error uploading rate infos to Booking.Com.\nNo rates in DataBase";
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(pVenueID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error creating/updating rates on Booking.Com.\n";
                pMessage += retrieveErrorMessage(e.Message);
            }
            // Reached after an exception, or when createUpdateRates failed and left its own
            // message in pMessage.
            return false;
        }
        /// <summary>
        /// Does the same upload as BDCRates, but driven by a channel property. The property's own
        /// HotelCode and Rates are used instead of room infos and venue-channel rates, and its ID
        /// is passed through to every rate-code save.
        /// </summary>
        public static bool BDCRates1(int pChannelPropertyID, out string pMessage)
        {
            pMessage = String.Empty;
            // Declared outside the try so the catch can log against the venue once it is known, or
            // against -1 if loading the property threw.
            int vID = -1;

            try
            {
                ChannelProperty pProperty = ChannelProperty.Load(pChannelPropertyID);
                if (pProperty.Rates == null || pProperty.Rates.Count <= 0)
                {
                    pMessage = "No rates have been setup. Please setup rates before uploading.";
                    return false;
                }

                vID = pProperty.VenueID;
                SdlVenues.APIVenue pVenue = SdlVenues.getAPIVenue(pProperty.VenueID);
                if (!pVenue.BookingComCAPIAuthorised)
                    return true;

                if (String.IsNullOrEmpty(pProperty.HotelCode))
                {
                    pMessage = "Booking.Com Hotelcode not specified" + mContactSupport;
                    return false;
                }

                SdlRoomType.GetRoomInfos(SdlReservation.SyncType.BookingComCAPI, pProperty.VenueID, -1, true);
                List<VenueChannelRatesStruct> vChannelRates = new List<VenueChannelRatesStruct>();
                // Copies the property's rates into the shape createUpdateRates takes; only these
                // five fields are carried over.
                for(int i=0;i<pProperty.Rates.Count;i++)
                {
                   vChannelRates.Add(new VenueChannelRatesStruct()
                    {
                     RateCode =pProperty.Rates[i].RateCode,
                     ChannelID =pProperty.Rates[i].ChannelID,
                     RateName =pProperty.Rates[i].RateName,
                     RateNameID =pProperty.Rates[i].RateNameID,
                     VenueID=pProperty.Rates[i].VenueID
                    });
                }

                if (createUpdateRates(vChannelRates, pVenue, pChannelPropertyID, pProperty.HotelCode, out pMessage))
                {
                    List<SdhRate.RateCodeInfo> r = SdhRate.getRateCodeInfos(pVenue.VenueID, SdlReservation.SyncType.BookingComCAPI);
                    if (r == null || r.Count <= 0)
                    {
                        pMessage = "Error uploading rate infos to Booking.Com.\nNo rates in DataBase";
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(vID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error creating/updating rates on Booking.Com.\n";
                pMessage += retrieveErrorMessage(e.Message);
            }
            return false;
        }
        /// <summary>
        /// Runs the full rate sync for one hotel code in a fixed order. It fetches the Booking.com
        /// plans, reconciles stored codes against them, builds and sends the notification, then
        /// stores any codes learned from the reply. Each step must succeed before the next runs. A
        /// reply containing "success" yields true, and any other reply yields false with an
        /// extracted or generic message.
        /// </summary>
        private static bool createUpdateRates(List<VenueChannelRatesStruct> pRates, SdlVenues.APIVenue pVenue, int pChannelPropertyID, String pHotelCode, out String pMessage)
        {
            pMessage = String.Empty;
            String results = String.Empty;
            try
            {
                // The current request URL decides whether the message targets Test or Production,
                // so this method needs an active HTTP context.
                String pURL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

                BookingComRates existingRate = new BookingComRates();
                List<int> processedRateID = new List<int>();
                List<BookingComRates> existingRates = new List<BookingComRates>();
                // Any failure fetching the existing plans ends the sync before anything is written
                // or sent.
                if (!GetBookingComRates(pVenue, pHotelCode, ref existingRates, out pMessage))
                    return false;

                // This list is changed in place by UpdateDBRates, so the code lookups in the loop
                // below see the reconciled values.
                List<SdhRate.RateCodeInfo> dbRatecodes = SdhRate.getRateCodeInfos(pVenue.VenueID, SdlReservation.SyncType.BookingComCAPI);

                //Update Database records based on response from Booking.Com
                if (!UpdateDBRates(pRates, ref dbRatecodes, existingRates, pChannelPropertyID, out pMessage))
                    return false;

                StringBuilder xmlStr = new StringBuilder();
                // Target is "Test" when the request URL contains crsdev, crsdebug or
                // localhost:51513 in any case, and "Production" otherwise.
                xmlStr.Append("<OTA_HotelRatePlanNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" MessageContentCode=\"8\" Version=\"1.005\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\" Target=" + (pURL.ToLower().Contains("crsdev") || pURL.ToLower().Contains("crsdebug") || pURL.ToLower().Contains("localhost:51513") ? "\"Test\"" : "\"Production\"") + ">");
                xmlStr.Append("<RatePlans HotelCode=\"" + pHotelCode + "\">");
                bool createRates = false;
                List<RateCodeStruct> ratesToUpload = new List<RateCodeStruct>();
                // Rates sharing a RateNameID produce one RatePlan only; processedRateID holds the
                // IDs already written.
                for (int i = 0; i < pRates.Count; i++)
                {
                    if (!processedRateID.Contains(pRates[i].RateNameID))
                    {
                        existingRate = new BookingComRates() { RateCode = String.Empty };
                        // A plan is matched first by its stored code and, only when that finds
                        // nothing, by its name ignoring case.
                        String dbRateCode = GetRateCodeFromDB(dbRatecodes, pRates[i].RateNameID);
                        if (!String.IsNullOrEmpty(dbRateCode))
                        {
                            existingRate = RateExistOnBookingCom(existingRates, dbRateCode, true);
                        }

                        if(String.IsNullOrEmpty(existingRate.RateCode))
                        {
                            existingRate = RateExistOnBookingCom(existingRates, pRates[i].RateName, false);
                        }
                        // Added even when the code is empty, so saveUnsavedRateCodes can skip new
                        // plans and save codes found by name.
                        ratesToUpload.Add(new RateCodeStruct() { RateCode = existingRate.RateCode, RateNameID = pRates[i].RateNameID });
                        if (String.IsNullOrEmpty(existingRate.RateCode))
                        {
                            createRates = true;
                            // RatePlanID joins the two numbers as text, e.g. venue 12 and rate
                            // name 7 give "127". GetRateCodes strips the venue prefix back off.
                            xmlStr.Append("<RatePlan RatePlanNotifType=\"New\" RatePlanID=\"" + pVenue.VenueID + pRates[i].RateNameID + "\">");
                        }
                        else
                        {
                            xmlStr.Append("<RatePlan RatePlanNotifType=\"Overlay\" RatePlanCode=\"" + existingRate.RateCode + "\">");
                        }
                        // The rate name is XML-escaped, so characters such as & or quotes in the
                        // name cannot break the attribute.
                        xmlStr.Append("<Description Name=\"" + System.Security.SecurityElement.Escape(pRates[i].RateName) + "\"/></RatePlan>");
                        processedRateID.Add(pRates[i].RateNameID);
                    }
                }
                xmlStr.Append("</RatePlans></OTA_HotelRatePlanNotifRQ>");
                results = WEB2API.doWebRequest(pVenue, pHotelCode, xmlStr.ToString(), (int)SdlDB.ChannelID.BookingCom, mRateURL, true);

                // Success is detected by the substring "success" anywhere in the reply, ignoring
                // case.
                if (!String.IsNullOrEmpty(results) && results.ToLower().Contains("success"))
                {
                    // Only plans sent as New get their codes in the reply, so cross-references are
                    // parsed only when at least one New entry was sent.
                    if (createRates && !GetRateCodes(pVenue.VenueID, pChannelPropertyID, results))
                    {
                        pMessage = "Error retrieving rate codes" + mContactSupport;
                        return false;
                    }

                    // Plans matched by name or code are saved here, after GetRateCodes, only when
                    // their code is not already stored.
                    if (!saveUnsavedRateCodes(pVenue.VenueID, pChannelPropertyID, dbRatecodes, ratesToUpload))
                    {
                        pMessage = "Error saving rate codes" + mContactSupport;
                        return false;
                    }
                }
                else
                {
                    // On an unsuccessful reply, pMessage holds the extracted error, or the support
                    // text when none is found. The final return still yields false.
                    String errMessage = retrieveErrorMessage(results);
                    if (String.IsNullOrEmpty(errMessage))
                        errMessage = mContactSupport;
                    pMessage = "Error uploading rates to Booking.com.\n";
                    pMessage += errMessage;
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error uploading rates to Booking.com.\n";
                pMessage += retrieveErrorMessage(e.Message);
                return false;
            }
            // Reached on success or after a non-success reply; the result is decided by the reply
            // text again.
            if (!String.IsNullOrEmpty(results))
                return results.ToLower().Contains("success");
            else
                return false;
        }

        /// <summary>
        /// Saves the Booking.com code of each uploaded rate whose code is not already among the
        /// stored codes. Entries with an empty code are skipped, because those are new plans
        /// handled by GetRateCodes. An empty upload list returns false, and the first failed save
        /// returns false at once.
        /// </summary>
        private static bool saveUnsavedRateCodes(int pVenueID, int pChannelPropertyID, List<SdhRate.RateCodeInfo> pRateCodeInfos, List<RateCodeStruct> pRatesUpload)
        {
            if (SdlDB.ListIsNullOrEmpty<RateCodeStruct>(pRatesUpload))
                return false;
            for (int i = 0; i < pRatesUpload.Count; i++)
            {
                if (!String.IsNullOrEmpty(pRatesUpload[i].RateCode))
                {
                    // The check compares code values only, so a code stored under a different rate
                    // name still counts as saved.
                    if (SdlDB.ListIsNullOrEmpty<SdhRate.RateCodeInfo>(pRateCodeInfos) || !pRateCodeInfos.Any(R => R.RateCode == pRatesUpload[i].RateCode))
                    {
                        if (!SdhRate.saveBookingComRateCodes(pVenueID, pChannelPropertyID, pRatesUpload[i].RateNameID, pRatesUpload[i].RateCode))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Aligns stored rate codes with the plans Booking.com reports, matching each rate by name
        /// ignoring case. When the names match and the stored code differs, the Booking.com code is
        /// saved. When no plan has the name, the stored code is cleared by saving an empty string.
        /// pRateCodeInfos is updated alongside the database. Only an exception sets pMessage, which
        /// makes the result false.
        /// </summary>
        private static bool UpdateDBRates(List<VenueChannelRatesStruct> pRates, ref List<SdhRate.RateCodeInfo> pRateCodeInfos, List<BookingComRates> pBookingComRates, int pChannelPropertyID, out String pMessage)
        {
            pMessage = String.Empty;
            try
            {
                //Update rates which exists on BDC and has been assigned Rate Codes
                for (int i = 0; i < pRates.Count; i++)
                {
                    bool rateExistsOnBDC = false;
                    foreach (BookingComRates b in pBookingComRates)
                    {
                        // The first Booking.com plan with the same name wins; later plans with
                        // that name are not considered.
                        if (b.RateName.ToLower() == pRates[i].RateName.ToLower())
                        {
                            rateExistsOnBDC = true;
                            foreach (SdhRate.RateCodeInfo r in pRateCodeInfos)
                            {
                                if (r.RateNameID == pRates[i].RateNameID
                                    && b.RateCode != r.RateCode)
                                {
                                    // When the save fails, the inner loop stops and the in-memory
                                    // entry keeps its old code.
                                    if (!SdhRate.saveBookingComRateCodes(pRates[i].VenueID, pChannelPropertyID, pRates[i].RateNameID, b.RateCode))
                                        break;
                                    // The list is changed while it is being enumerated, so the
                                    // break straight after this is needed; continuing would throw
                                    // on the next iteration.
                                    pRateCodeInfos.Remove(r);
                                    pRateCodeInfos.Add(new SdhRate.RateCodeInfo()
                                    {
                                        RateCode = b.RateCode,
                                        RateNameID = pRates[i].RateNameID
                                    });
                                    break;
                                }
                            }
                            // Once a name has matched, no further Booking.com plans are checked
                            // for this rate.
                            break;
                        }
                    }
                    //Delete RateCode for any Rate which have a rate code assigned but not exists anymore on BDC
                    if (!rateExistsOnBDC)
                    {
                        // Only the first stored entry for the rate name is cleared, and the loop
                        // breaks after Remove for the same enumeration reason as above.
                        foreach (SdhRate.RateCodeInfo r in pRateCodeInfos)
                        {
                            if (r.RateNameID == pRates[i].RateNameID)
                            {
                                if (!SdhRate.saveBookingComRateCodes(pRates[i].VenueID, pChannelPropertyID, pRates[i].RateNameID, String.Empty))
                                    break;
                                pRateCodeInfos.Remove(r);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The venue for the log entry is taken from the first rate, or -1 when the list is
                // null or empty.
                int vID = -1;
                if (pRates != null && pRates.Count > 0)
                    vID = pRates[0].VenueID;
                SdlDB.APIWriteLog(vID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error updating Booking.com rate codes.\n";
                pMessage += retrieveErrorMessage(e.Message);
            }
            return String.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Sends a single Remove notification for one Booking.com plan, identified by its code,
        /// with the name as description. A reply that is empty or contains "error" in any case
        /// fails with a message. Otherwise the result is whether the reply contains "success".
        /// After an exception, pMessage is set and the same reply check decides the result.
        /// </summary>
        private static bool RemoveRates(SdlVenues.APIVenue pVenue, String pHotelCode, BookingComRates pRate, out String pMessage)
        {
            pMessage = String.Empty;
            String results = String.Empty;
            try
            {
                String pURL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

                StringBuilder xmlStr = new StringBuilder();
                xmlStr.Append("<OTA_HotelRatePlanNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" MessageContentCode=\"8\" Version=\"1.005\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\" Target=" + (pURL.ToLower().Contains("crsdev") || pURL.ToLower().Contains("crsdebug") || pURL.ToLower().Contains("localhost:51513") ? "\"Test\"" : "\"Production\"") + ">");
                xmlStr.Append("<RatePlans HotelCode=\"" + pHotelCode + "\">");
                xmlStr.Append("<RatePlan RatePlanNotifType=\"Remove\" RatePlanCode=\"" + pRate.RateCode + "\">");
                xmlStr.Append("<Description Name=\"" + System.Security.SecurityElement.Escape(pRate.RateName) + "\"/></RatePlan>");
                xmlStr.Append("</RatePlans></OTA_HotelRatePlanNotifRQ>");
                results = WEB2API.doWebRequest(pVenue, pHotelCode, xmlStr.ToString(), (int)SdlDB.ChannelID.BookingCom, mRateURL, true);

                if (String.IsNullOrEmpty(results) || results.ToLower().Contains("error"))
                {
                    String errMessage = retrieveErrorMessage(results);
                    if (String.IsNullOrEmpty(errMessage))
                        errMessage = mContactSupport;
                    pMessage = "Error updating rates on Booking.Com.\n";
                    pMessage += errMessage;
                    return false;
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error updating rates on Booking.Com.\n";
                pMessage += retrieveErrorMessage(e.Message);
            }
            if (!String.IsNullOrEmpty(results))
                return results.ToLower().Contains("success");
            else
                return false;
        }

        /// <summary>
        /// Looks up a Booking.com plan by code or by name, depending on pIsRateCode, comparing
        /// without case. It returns the first match, or a new empty BookingComRates when there is
        /// none. Callers treat a null or empty RateCode as not found.
        /// </summary>
        private static BookingComRates RateExistOnBookingCom(List<BookingComRates> pExistingRates, String pString, bool pIsRateCode)
        {
            BookingComRates retVal = new BookingComRates();
            if (pExistingRates == null || pExistingRates.Count <= 0)
                return retVal;
            if (pIsRateCode)
            {
                foreach (BookingComRates r in pExistingRates)
                {
                    if (r.RateCode.ToLower() == pString.ToLower())
                        return r;
                }
            }
            else
                foreach (BookingComRates r in pExistingRates)
                {
                    if (r.RateName.ToLower() == pString.ToLower())
                        return r;
                }
            return retVal;
        }

        /// <summary>
        /// Downloads the plans currently defined on Booking.com for the hotel code. Each "rate"
        /// node becomes one entry, with its id attribute as the code and its text as the name. Zero
        /// plans still counts as success. A reply that is empty or contains "error" in any case
        /// fails with a message.
        /// </summary>
        private static bool GetBookingComRates(SdlVenues.APIVenue pVenue, String pHotelCode, ref List<BookingComRates> pExistingRates, out String pMessage)
        {
            // The caller's list is replaced even on failure, so it never keeps entries from an
            // earlier call.
            pExistingRates = new List<BookingComRates>();
            pMessage = String.Empty;

            try
            {
                String results = WEB2API.doWebRequest(pVenue, pHotelCode, String.Empty, (int)SdlDB.ChannelID.BookingCom, mGetRateURL, false);
                XmlNodeList rateNodes;

                if (String.IsNullOrEmpty(results) || results.ToLower().Contains("error"))
                {
                    String errMessage = retrieveErrorMessage(results);
                    if (String.IsNullOrEmpty(errMessage))
                        errMessage = mContactSupport;
                    pMessage = "Error Retrieving rates from Booking.Com.\n";
                    pMessage += errMessage;
                    return false;
                }
                else
                {
                    // A reply that parses to no rate nodes simply leaves the list empty.
                    rateNodes = WEB2API.GetNodes(results, "rate");
                    if (rateNodes != null && rateNodes.Count > 0)
                    {
                        foreach (XmlNode node in rateNodes)
                        {
                            BookingComRates b = new BookingComRates();
                            b.RateCode = WEB2API.GetSingleNode(node, "@id");
                            b.RateName = node.InnerText;
                            pExistingRates.Add(b);
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, e, SdlDB.LogType.SDLG_API_CAPI);
                pMessage = "Error Retrieving rates from Booking.com.\n";
                pMessage += retrieveErrorMessage(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the stored code of the first entry for the rate name ID, or an empty string when
        /// the list is null, empty or has no such entry.
        /// </summary>
        private static String GetRateCodeFromDB(List<SdhRate.RateCodeInfo> pRateCodeInfos, int pRateNameID)
        {
            if (pRateCodeInfos != null && pRateCodeInfos.Count > 0)
            {
                foreach (SdhRate.RateCodeInfo r in pRateCodeInfos)
                {
                    if (r.RateNameID == pRateNameID)
                        return r.RateCode;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Stores the codes Booking.com assigned to newly created plans by reading each
        /// RatePlanCrossRef. The venue-ID prefix is stripped from RequestRatePlanCode to recover
        /// the rate name ID. Nodes missing either code are skipped. The result is true only when no
        /// save failed and no exception occurred.
        /// </summary>
        public static bool GetRateCodes(int pVenueID, int pChannelPropertyID, string pXML)
        {
            List<bool> rateCodeResult = new List<bool>();
            try
            {
                XmlNodeList ratePlanNodes = WEB2API.GetNodes(pXML, "RatePlanCrossRef");
                if (ratePlanNodes != null && ratePlanNodes.Count > 0)
                {
                    foreach (XmlNode node in ratePlanNodes)
                    {
                        String responseCode = WEB2API.GetSingleNode(node, "@ResponseRatePlanCode");
                        String requestCode = WEB2API.GetSingleNode(node, "@RequestRatePlanCode");

                        if (!String.IsNullOrEmpty(responseCode) && !String.IsNullOrEmpty(requestCode))
                        {
                            // The prefix is stripped only when the code starts with the venue ID,
                            // e.g. "127" for venue 12 becomes "7". A code without the prefix is
                            // used as it is.
                            requestCode = requestCode.Substring(requestCode.StartsWith(pVenueID.ToString()) ? pVenueID.ToString().Length : 0);

                            // A code that is not numeric after stripping throws here; the catch
                            // records that as a failure and stops processing the remaining nodes.
                            int rateNameID = Convert.ToInt32(requestCode);

                            // Rate name IDs of zero or below are skipped without counting as
                            // failures.
                            if (!String.IsNullOrEmpty(responseCode) && rateNameID > 0)
                                if (!SdhRate.saveBookingComRateCodes(pVenueID, pChannelPropertyID, rateNameID, responseCode))
                                    rateCodeResult.Add(true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SdlDB.APIWriteLog(pVenueID, e, SdlDB.LogType.SDLG_API_CAPI);
                rateCodeResult.Add(true);
            }
            // rateCodeResult only ever collects failures, so an empty list means every save
            // succeeded.
            return (rateCodeResult.Count == 0);
        }
        #endregion
    }
}
