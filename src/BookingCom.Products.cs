using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using SPMS2CRS;
using Newtonsoft.Json;
using System.Text;

namespace WEB2API
{
    public partial class BookingCom
    {
        /// <summary>
        /// Pairs local rooms with rate plans as Booking.com products and uploads them. It then
        /// removes remote rate plans that no longer exist locally. A venue without CAPI
        /// authorisation returns true and does nothing. A channel property's hotel code wins;
        /// otherwise the first room with a non-empty hotel code is used.
        /// </summary>
        public static bool UploadProducts(SdlDB.BDCUploadStruct pDetails, out string pMessage, int pChannelPropertyID)
        {
            pMessage = string.Empty;
            SdlVenues.APIVenue lVenue = SdlVenues.getAPIVenue(pDetails.VenueID);
            if (!lVenue.BookingComCAPIAuthorised)
                return true;
            string lHotelCode = string.Empty;
            if(pChannelPropertyID > 0)
            {
                var lChannelProperty = ChannelProperty.Load(pChannelPropertyID);
                if(string.IsNullOrEmpty(lChannelProperty.HotelCode)) 
                {
                    pMessage = "Booking.Com Hotelcode not specified";
                    return false;
                }
                lHotelCode = lChannelProperty.HotelCode;
            }
            List<SdhRate.RateCodeInfo> lRate = SdhRate.getRateCodeInfos(pDetails.VenueID, SdlReservation.SyncType.BDC);
            List<RateRule.Rule> lRules = RateRule.getRateRules(pDetails.VenueID, (int)Miscellaneous.RateRuleSetups.RuleCategory.API, true);
            // Only active advance-booking rules (CanBookXDaysBefore, CanBookUpToXDaysBefore) are
            // sent. The value is null when the venue has no API rules.
            List<RateRule.Rule> lBookingRules = lRules != null && lRules.Count > 0 ? lRules.Where(R => (R.RuleType == (int)Miscellaneous.RateRuleSetups.RuleType.CanBookXDaysBefore || R.RuleType == (int)Miscellaneous.RateRuleSetups.RuleType.CanBookUpToXDaysBefore) && R.IsActive).ToList() : null;
            if (lRate == null || lRate.Count <= 0)
            {
                pMessage = "Error uploading Product info to Booking.Com." + "\n" + "No rates found in DataBase";
                return false;
            }
            List<SdlRoomType.RoomInfo> lRooms = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.BDC, pDetails.VenueID, -1, true);
            if (string.IsNullOrEmpty(lHotelCode) && lRooms != null && lRooms.Count > 0)
            {
                for (int i = 0; i < lRooms.Count; i++)
                {
                    if (!string.IsNullOrEmpty(lRooms[i].HotelCode))
                    {
                        lHotelCode = lRooms[i].HotelCode;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(lHotelCode))
            {
                pMessage = "Booking.Com Hotelcode not specified";
                return false;
            }
            if (lRooms == null || lRooms.Count <= 0)
            {
                pMessage = "Error uploading Product info to Booking.Com." + "\n" + "No rooms found in database";
                return false;
            }
            List<BookingComRates> lExistingRates = new List<BookingComRates>();
            // The remote rates, rooms and products are fetched before anything is built. Any
            // failed fetch aborts and passes its message on.
            if (!GetBookingComRates(lVenue, lHotelCode, ref lExistingRates, out pMessage))
                return false;
            List<BookingComRooms> lExistingRooms = null;
            if (!GetBookingComRooms(ref lExistingRooms, lVenue, lHotelCode, out pMessage))
                return false;
            List<BookingComProduct> lExistingProducts = null;
            if (!GetBookingComProducts(ref lExistingProducts, lVenue, lHotelCode, out pMessage))
                return false;
            if (lExistingRates == null || lExistingRates.Count <= 0)
            {
                pMessage = "Error uploading Product info to Booking.Com." + "\n" + "No rates exist on Booking.com";
                return false;
            }
            if (lExistingRooms == null || lExistingRooms.Count <= 0)
            {
                pMessage = "Error uploading Product info to Booking.Com." + "\n" + "No rooms exist on Booking.com";
                return false;
            }
            List<BookingComProduct> lProducts = new List<BookingComProduct>();
            foreach (SdlRoomType.RoomInfo roomInfo in lRooms)
            {
                // Rooms with no code or the "?" placeholder are skipped, as are rooms not yet
                // created on Booking.com.
                if (string.IsNullOrEmpty(roomInfo.RoomCode) || roomInfo.RoomCode == "?")
                    continue;
                List<BookingComRooms> lFndRoom = lExistingRooms.Where(room => room.RoomCode == roomInfo.RoomCode).ToList();
                if (lFndRoom == null || lFndRoom.Count <= 0)
                    continue;
                var lRateInfo = lRate.Where(info => !string.IsNullOrEmpty(info.RateCode) && info.RateCode != "?" && roomInfo.ProductTypeID == info.ProductTypeID).ToList();
                if (lRateInfo == null || lRateInfo.Count <= 0)
                    continue;
                for (int i = 0; i < lRateInfo.Count; i++)
                {
                    BookingComProduct lProduct = new BookingComProduct();
                    lProduct.RoomCode = lFndRoom[0].RoomCode;
                    // A room/rate pair becomes a product only if the upload setup has a policy for
                    // that product type and rate name. The first matching policy supplies the meal
                    // plan and cancel policy.
                    List<SdlRoomType.PolicySetup> lPolicys = pDetails.RoomTypeRateSetup.Where(R => R.ProductTypeID == roomInfo.ProductTypeID && R.RateNameID == lRateInfo[i].RateNameID).ToList();
                    if (lPolicys == null || lPolicys.Count <= 0)
                        continue;
                    var lFndRates = lExistingRates.Where(rate => rate.RateCode == lRateInfo[i].RateCode).ToList();
                    if (lFndRates == null || lFndRates.Count <= 0)
                        continue;
                    lProduct.RateCode = lFndRates[0].RateCode;
                    // This flag chooses between a "New" and an "Overlay" notification in
                    // createUpdateProducts.
                    lProduct.IsNew = CheckNewProduct(lProduct.RoomCode, lProduct.RateCode, lExistingProducts);
                    lProduct.MealPlan = lPolicys[0].MealPlan;
                    if (!string.IsNullOrEmpty(lPolicys[0].CancelChargeBefore))
                    {
                        string lDetErrMessage = string.Empty;
                        // Cancel policies are checked before anything is sent, so one unsupported
                        // policy stops the whole upload with nothing changed remotely.
                        if (string.IsNullOrEmpty(getCancelPolicy(lPolicys[0], out lDetErrMessage)))
                        {
                            pMessage = "Cancel Policy not supported for room type: " + roomInfo.ProductTypeName;
                            if (!string.IsNullOrEmpty(lDetErrMessage))
                                pMessage += "\n" + lDetErrMessage;
                            return false;
                        }
                        lProduct.CancelPolicy = lPolicys[0];
                    }
                    if (lBookingRules != null && lBookingRules.Count > 0)
                    {
                        lProduct.BookingRules = lBookingRules.Where(R => R.ProductTypeID == roomInfo.ProductTypeID && R.ProductTypeID == roomInfo.ProductTypeID).ToList();
                    }
                    lProducts.Add(lProduct);
                }
            }
            if (lProducts == null || lProducts.Count <= 0)
            {
                pMessage = "Error uploading Product info to Booking.Com." + "\n" + "Uploaded rooms not added to uploaded rates";
                return false;
            }
            // After a successful upload the remote rates and products are fetched again, so
            // deletions act on the current remote state.
            if (createUpdateProducts(lProducts, lVenue, lHotelCode, out pMessage))
            {
                bool lError = false;
                lExistingRates = new List<BookingComRates>();
                if (!GetBookingComRates(lVenue, lHotelCode, ref lExistingRates, out pMessage))
                    return false;
                lExistingProducts = new List<BookingComProduct>();
                if (!GetBookingComProducts(ref lExistingProducts, lVenue, lHotelCode, out pMessage))
                    return false;
                //Remove non existing rate plans from booking.com
                foreach (BookingComRates existingRate in lExistingRates)
                {
                    bool lFndRate = false;
                    foreach (SdhRate.RateCodeInfo rateCode in lRate)
                    {
                        if (existingRate.RateCode == rateCode.RateCode)
                        {
                            lFndRate = true;
                            break;
                        }
                    }
                    // A remote rate plan with no local rate code is removed. Its products are
                    // deleted first, and any failed product delete stops before the rate plan
                    // itself is removed.
                    if (!lFndRate)
                    {
                        foreach (BookingComProduct product in lExistingProducts)
                        {
                            if (product.RateCode != existingRate.RateCode)
                                continue;
                            if (!deleteProduct(product, lVenue, lHotelCode, out pMessage))
                                lError = true;
                        }
                        if (lError)
                            return false;
                        if (!RemoveRates(lVenue, lHotelCode, existingRate, out pMessage))
                            return false;
                    }
                }

                return !lError;
            }
            else
                return false;

        }

        /// <summary>
        /// Builds one entry per remote room/rate pair. Returns true only for a non-empty response
        /// with no fault or error. An empty response returns false with an empty message.
        /// </summary>
        private static bool GetBookingComProducts(ref List<BookingComProduct> pExistingProducts, SdlVenues.APIVenue pVenue, string pHotelCode, out string pMessage)
        {
            string lResult = string.Empty;
            pMessage = string.Empty;
            pExistingProducts = new List<BookingComProduct>();
            try
            {
                lResult = WEB2API.doWebRequest(pVenue, pHotelCode, string.Empty, (int)SdlDB.ChannelID.BookingCom, mGetProductURL, false);
                if (!string.IsNullOrEmpty(lResult))
                {
                    // && binds tighter than ||, so this reads as (fault and not default) or error.
                    // The word "default" alone does not count as a fault, but any "error" does.
                    if (lResult.ToLower().Contains("fault") && !lResult.ToLower().Contains("default") || lResult.ToLower().Contains("error"))
                    {
                        string lError = retrieveErrorMessage(lResult);
                        if (string.IsNullOrEmpty(lError))
                            lError = mContactSupport;

                        pMessage = "Error uploading Product info from Booking.Com." + "\n";
                        pMessage += lError;
                        return false;
                    }
                    XmlNodeList lRooms = WEB2API.GetNodes(lResult, "room");
                    if (lRooms != null && lRooms.Count > 0)
                    {
                        foreach (XmlNode lRoom in lRooms)
                        {
                            BookingComRooms lBookingComRoom = new BookingComRooms();
                            lBookingComRoom.RoomCode = WEB2API.GetSingleNode(lRoom, "@id");
                            if (string.IsNullOrEmpty(lBookingComRoom.RoomCode))
                                continue;
                            // BookingComProduct is a struct, so each Add stores a copy. Reusing
                            // lProduct across rates gives every entry its own RateCode. A room
                            // with no rates adds nothing.
                            BookingComProduct lProduct = new BookingComProduct();
                            lProduct.RoomCode = lBookingComRoom.RoomCode;
                            lProduct.RateCode = string.Empty;
                            XmlNodeList lRates = WEB2API.GetNodes(lRoom.OuterXml, "rate");
                            if (lRates != null && lRates.Count > 0)
                            {
                                foreach (XmlNode lRate in lRates)
                                {
                                    lProduct.RateCode = WEB2API.GetSingleNode(lRate, "@id");
                                    lProduct.IsNew = false;
                                    pExistingProducts.Add(lProduct);
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.ERROR);
                pMessage = "Error uploading Product info to Booking.Com." + "\n";
                pMessage += retrieveErrorMessage(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the same room code already has this exact non-empty rate code
        /// remotely. An empty list or an empty rate code counts as new.
        /// </summary>
        private static bool CheckNewProduct(string pRoomCode, string pRateCode, List<BookingComProduct> pExistingProducts)
        {
            if (pExistingProducts == null || pExistingProducts.Count <= 0 || string.IsNullOrEmpty(pRateCode))
                return true;
            foreach (BookingComProduct product in pExistingProducts)
            {
                if (product.RoomCode == pRoomCode && !string.IsNullOrEmpty(product.RateCode) && product.RateCode == pRateCode)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends every product in one OTA_HotelProductNotifRQ. Target is "Test" when the current
        /// request URL contains crsdev, crsdebug or localhost:51513, and "Production" otherwise. It
        /// needs a current HTTP request; without one the exception is logged and false is returned.
        /// </summary>
        private static bool createUpdateProducts(List<BookingComProduct> pProducts, SdlVenues.APIVenue pVenue, string pHotelCode, out string pMessage)
        {
            pMessage = string.Empty;
            string lResult = string.Empty;
            try
            {
                string lVenueURL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
                StringBuilder sbRequest = new StringBuilder();
                sbRequest.Append("<OTA_HotelProductNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" PrimaryLangID=\"en-US\" EchoToken=\"" + Guid.NewGuid() + "\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\" Version=\"1.0\" Target=" + (lVenueURL.ToLower().Contains("crsdev") || lVenueURL.ToLower().Contains("crsdebug") || lVenueURL.ToLower().Contains("localhost:51513") ? "\"Test\"" : "\"Production\"") + " > ");
                sbRequest.Append("<HotelProducts HotelCode=\"" + pHotelCode + "\">");

                for (int i = 0; i < pProducts.Count; i++)
                {
                    if (pProducts[i].IsNew)
                        sbRequest.Append("<HotelProduct ProductNotifType=\"New\">");
                    else
                        sbRequest.Append("<HotelProduct ProductNotifType=\"Overlay\">");
                    sbRequest.Append("<RoomTypes><RoomType RoomTypeCode=\"" + pProducts[i].RoomCode + "\"/></RoomTypes>");
                    sbRequest.Append("<RatePlans>");
                    sbRequest.Append("<RatePlan RatePlanCode=\"" + pProducts[i].RateCode + "\"/>");
                    sbRequest.Append("</RatePlans>");
                    if (!string.IsNullOrEmpty(pProducts[i].MealPlan))
                    {
                        // A meal plan name with no mapping leaves out the whole ValueAddInclusions
                        // element.
                        string lCode = getMealPlanCode(pProducts[i].MealPlan);
                        if (!string.IsNullOrEmpty(lCode))
                        {
                            sbRequest.Append("<ValueAddInclusions>");
                            sbRequest.Append("<MealPlan MealPlanCode=\"" + lCode + "\"/>");
                            sbRequest.Append("</ValueAddInclusions>");
                        }
                    }
                    string lDetErrMessage = string.Empty;
                    string lCancelCode = getCancelPolicy(pProducts[i].CancelPolicy, out lDetErrMessage);
                    // PolicyInfo is written only when there is a cancel code or at least one
                    // booking rule; an empty element is never sent.
                    if (!string.IsNullOrEmpty(lCancelCode) || (pProducts[i].BookingRules != null && pProducts[i].BookingRules.Count > 0))
                    {
                        sbRequest.Append("<PolicyInfo>");
                        if (pProducts[i].BookingRules != null && pProducts[i].BookingRules.Count > 0)
                        {
                            sbRequest.Append("<BookingRules>");
                            for (int j = 0; j < pProducts[i].BookingRules.Count; j++)
                            {
                                sbRequest.Append("<BookingRule");
                                // CanBookXDaysBefore maps to the minimum offset. Every other rule
                                // type, which from UploadProducts can only be
                                // CanBookUpToXDaysBefore, maps to the maximum.
                                if (pProducts[i].BookingRules[j].RuleType == (int)Miscellaneous.RateRuleSetups.RuleType.CanBookXDaysBefore)
                                    sbRequest.Append(" MinAdvancedBookingOffset");
                                else
                                    sbRequest.Append(" MaxAdvancedBookingOffset");
                                // The value is "P", then the rule value, then the offset type. For
                                // example, value 3 with offset type D gives P3D.
                                sbRequest.Append("=\"P" + pProducts[i].BookingRules[j].RuleValue + pProducts[i].BookingRules[j].OffsetType + "\"/>");
                            }
                            sbRequest.Append("</BookingRules>");
                        }
                        if (!string.IsNullOrEmpty(lCancelCode))
                        {
                            sbRequest.Append("<CancelPolicy>");
                            sbRequest.Append("<CancelPenalty PolicyCode=\"" + lCancelCode + "\"/>");
                            sbRequest.Append("</CancelPolicy>");
                        }
                        sbRequest.Append("</PolicyInfo>");
                    }
                    sbRequest.Append("</HotelProduct>");
                }
                sbRequest.Append("</HotelProducts></OTA_HotelProductNotifRQ>");

                lResult = WEB2API.doWebRequest(pVenue, pHotelCode, sbRequest.ToString(), (int)SdlDB.ChannelID.BookingCom, mProductURL, true);
                // Success is judged by a case-insensitive "success" anywhere in the response.
                if (string.IsNullOrEmpty(lResult) || !lResult.ToLower().Contains("success"))
                {
                    string lError = retrieveErrorMessage(lResult);
                    if (string.IsNullOrEmpty(lError))
                        lError = mContactSupport;

                    pMessage = "Error uploading Product info to Booking.com." + "\n";
                    pMessage += lError;
                    return false;
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.ERROR);
                pMessage = "Error uploading Product info to Booking.com." + "\n";
                pMessage += retrieveErrorMessage(ex.Message);
            }
            // After a caught exception, the result still reflects any response already received.
            // With no response it stays empty and the method returns false.
            if (!string.IsNullOrEmpty(lResult))
                return lResult.ToLower().Contains("success");
            return false;
        }

        /// <summary>
        /// Sends a "Remove" notification for a single room/rate pair, using the same envelope and
        /// Target rule as createUpdateProducts.
        /// </summary>
        private static bool deleteProduct(BookingComProduct pProduct, SdlVenues.APIVenue pVenue, string pHotelCode, out string pMessage)
        {
            pMessage = string.Empty;
            string lResult = string.Empty;
            try
            {
                string lVenueURL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
                StringBuilder sbRequest = new StringBuilder();
                sbRequest.Append("<OTA_HotelProductNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" PrimaryLangID=\"en-US\" EchoToken=\"" + Guid.NewGuid() + "\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\" Version=\"1.0\" Target=" + (lVenueURL.ToLower().Contains("crsdev") || lVenueURL.ToLower().Contains("crsdebug") || lVenueURL.ToLower().Contains("localhost:51513") ? "\"Test\"" : "\"Production\"") + " > ");
                sbRequest.Append("<HotelProducts HotelCode=\"" + pHotelCode + "\">");
                sbRequest.Append("<HotelProduct ProductNotifType=\"Remove\">");
                sbRequest.Append("<RoomTypes><RoomType RoomTypeCode=\"" + pProduct.RoomCode + "\"/></RoomTypes>");
                sbRequest.Append("<RatePlans>");
                sbRequest.Append("<RatePlan RatePlanCode=\"" + pProduct.RateCode + "\"/>");
                sbRequest.Append("</RatePlans>");
                sbRequest.Append("</HotelProduct>");
                sbRequest.Append("</HotelProducts></OTA_HotelProductNotifRQ>");

                lResult = WEB2API.doWebRequest(pVenue, pHotelCode, sbRequest.ToString(), (int)SdlDB.ChannelID.BookingCom, mProductURL, true);
                if (string.IsNullOrEmpty(lResult) || !lResult.ToLower().Contains("success"))
                {
                    string lError = retrieveErrorMessage(lResult);
                    if (string.IsNullOrEmpty(lError))
                        lError = mContactSupport;

                    pMessage = "Error uploading Product info to Booking.com." + "\n";
                    pMessage += lError;
                    return false;
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.ERROR);
                pMessage = "Error uploading Product info to Booking.com." + "\n";
                pMessage += retrieveErrorMessage(ex.Message);
            }
            if (!string.IsNullOrEmpty(lResult))
                return lResult.ToLower().Contains("success");
            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other name returns an empty string, and no
        /// meal plan is sent.
        /// </summary>
        private static string getMealPlanCode(string pMealPlan)
        {
            switch(pMealPlan)
            {
                case "(None)":
                    return "0";
                case "All inclusive":
                    return "1";
                case "American":
                    return "2";
                case "Bed & breakfast":
                    return "3";
                case "Buffet breakfast":
                    return "4";
                case "Caribbean breakfast":
                    return "5";
                case "Continental breakfast":
                    return "6";
                case "English breakfast":
                    return "7";
                case "European plan":
                    return "8";
                case "Family plan":
                    return "9";
                case "Full board":
                    return "10";
                case "Full breakfast":
                    return "11";
                case "Half board/modified American plan":
                    return "12";
                case "Room only":
                    return "14";
                case "Self catering":
                    return "15";
                case "Bermuda":
                    return "16";
                case "Dinner bed and breakfast plan":
                    return "17";
                case "Family American":
                    return "18";
                case "Breakfast":
                    return "19"; 
                case "Lunch":
                    return "21"; 
                case "Dinner":
                    return "22";
                case "Modified":
                    return "20";
                case "Breakfast & lunch":
                    return "23";
            }
            return string.Empty;
        }

        private static string retrieveErrorMessage(string pError)
        {
            string lMessage = string.Empty;
            try 
            {
                // The declaration is 38 characters long, so adding 39 also drops the one character
                // after it.
                if (!string.IsNullOrEmpty(pError) && pError.Contains("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"))
                    pError = pError.Substring(pError.IndexOf("<?xml version=\"1.0\" encoding=\"UTF-8\"?>") + 39);
                // The trailing RUID comment is cut off before the text is parsed.
                if (!string.IsNullOrEmpty(pError) && pError.Contains("<!-- RUID:"))
                    pError = pError.Substring(0, pError.IndexOf("<!-- RUID:"));
                XmlNodeList lNodes = null;
                // A null pError throws here. The catch logs it and the method returns null, which
                // the callers replace with the support text.
                if (pError.Contains("<Error"))
                {
                    lNodes = WEB2API.GetNodes(pError, "Error");
                    if (lNodes != null && lNodes.Count > 0)
                    {
                        foreach (XmlNode node in lNodes)
                        {
                            // Each error's ShortText goes on its own line. Fault nodes below add
                            // their "string" attribute the same way.
                            string lNode = WEB2API.GetSingleNode(node, "@ShortText");
                            if (!string.IsNullOrEmpty(lNode))
                                lMessage += "\n" + lNode;
                        }
                    }
                }
                if(pError.Contains("<fault"))
                {
                    lNodes = WEB2API.GetNodes(pError, "fault");
                    if (lNodes != null && lNodes.Count > 0)
                    {
                        foreach (XmlNode node in lNodes)
                        {
                            string lNode = WEB2API.GetSingleNode(node, "@string");
                            if (!string.IsNullOrEmpty(lNode))
                                lMessage += "\n" + lNode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(-1, ex, SdlDB.LogType.ERROR);
                lMessage = pError;
            }
            // If nothing could be extracted, the raw response is returned, so the caller still
            // shows something.
            if (string.IsNullOrEmpty(lMessage))
                lMessage = pError;
            return lMessage;
        }
    }
}
