/*
 * Keeps locally stored promotions in step with the Booking.com promotions endpoint.
 * UploadPromotions first reads the remote promotion list through getBDCPromotions. For each
 * changed promotion it then either sends a DELETE request for an inactive one, or builds promotion
 * XML, posts it, stores the returned id and saves the record. GetAllPromotions loads the stored
 * promotions for a venue and channel property, reads the remote list once per distinct hotel code,
 * and saves remote promotions whose number is not stored yet. getBDCPromotions parses the response
 * and maps remote room and rate codes back to local IDs using the room and rate lists it is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Security;
using SPMS2CRS;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Xml;
using Newtonsoft.Json;
using System.Web;
using System.Xml.XPath;
using System.Web.Configuration;
using WEB2API;

namespace WEB2API
{
    public partial class BookingCom
    {
		//BDCPromotionS
		public static Boolean UploadPromotions(List<BDCPromotion> pPromotions, out string pMessage)
        {
            // An out parameter must be assigned on every path, so it is set before any early
            // return can happen.
            pMessage = string.Empty;
            
            //Get a list of rooms
            List<SdlRoomType.RoomInfo> lRooms;
            List<SdhRate.RateCodeInfo> lRates;
		    string hotelCode;
			try
			{
				// Every later lookup reads the venue, channel property and log venue from the
				// first item, so the whole batch is treated as one venue and one channel property.
				if (SdlDB.ListIsNullOrEmpty(pPromotions))
				{
					pMessage = "No promotions to upload";
					return false;
				}
                //Venue
                SdlVenues.APIVenue lVenue = SdlVenues.getAPIVenue(pPromotions[0].VenueID);


                // Rooms and rates are loaded for the whole venue here and narrowed to the hotel
                // code further down.
                lRooms = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.Future, pPromotions[0].VenueID, true);
                lRates = SdhRate.getRateCodeInfos(pPromotions[0].VenueID, sync: SdlReservation.SyncType.Future);
                

                // The hotel code identifies the property on Booking.com and goes into every
                // request below, so nothing can be sent without it.
                hotelCode = ChannelProperty.GetChannelPropHotelCode(pPromotions[0].ChannelPropertyID);
                if (string.IsNullOrEmpty(hotelCode))
                {
                    pMessage = "No Hotelcode specified";
                    return false;
                }
                // Only rooms mapped to this hotel code can appear in a promotion.
                List<SdlRoomType.RoomInfo> lHotelRooms = lRooms.Where(R => R.HotelCode == hotelCode).ToList();

                if (SdlDB.ListIsNullOrEmpty(lHotelRooms))
                {
                    pMessage = "No rooms uploaded for property";
                    return false;
                }

                // Rates are filtered the same way but not checked for emptiness; an empty list
                // just leaves out the parent_rates element.
                List<SdhRate.RateCodeInfo> lHotelRates = lRates.Where(R => R.HotelCode == hotelCode).ToList();

                //get promotions data from BDC
                List<BDCPromotion> lBDCPromotions = getBDCPromotions(lVenue, lRooms, lRates, hotelCode, out pMessage);
                // getBDCPromotions returns null with an empty message when the response has no
                // promotions block, so only null together with a message stops the upload.
                if (lBDCPromotions == null && !string.IsNullOrEmpty(pMessage))
                {
                    pMessage = "Error retrieving promotions from Booking.Com.\n" + pMessage;
                    return false;
                }


                // Unchanged promotions are skipped. Any failure returns at once, so promotions
                // earlier in the list stay sent and saved while later ones are not processed.
                for (int c = 0; c < pPromotions.Count; c++)
				{
					if (pPromotions[c].Changed)
					{
						// Inactive promotions are never posted as XML; at most they are deleted
						// remotely.
						if (!pPromotions[c].IsActive)
						{
							//POST to BDC to remove active flag
							if (!string.IsNullOrEmpty(pPromotions[c].BDCPromoNumber) && !SdlDB.ListIsNullOrEmpty(lBDCPromotions))
							{
								// The remote copy is matched by promotion number; if it is missing
								// remotely or already inactive, only the local record is saved.
								BDCPromotion lPromotion = lBDCPromotions.Find(delegate (BDCPromotion E) { return E.BDCPromoNumber == pPromotions[c].BDCPromoNumber; });
								if (lPromotion == null || !lPromotion.IsActive)
								{
									if (!BDCPromotion.Save(pPromotions[c]))
									{
										pMessage = "Error saving promotion";
										return false;
									}
									continue;
								}
								else
								{
                                    // The DELETE call builds its Basic Authorization header
                                    // explicitly, unlike the posting call further down, which uses
                                    // the shorter overload.
                                    List<ExtraHeader> lExtraHeaders = new List<ExtraHeader>
                                    {
                                        new ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SdlVenue(), (int)SdlDB.ChannelID.BookingCom, true, hotelCode)),
                                    };


									// The DELETE carries an empty body and passes the promotion id
									// and hotel_id in the query string.
									string lResult = WEB2API.doWebRequest(new RequestStruct
									{
										Venue = lVenue,
										HotelCode = hotelCode,
										Data= string.Empty,
										ChannelID = (int)SdlDB.ChannelID.BookingCom,
										VenueID = lVenue.VenueID,
										URL = mPromotionsURL + "?id=" + pPromotions[c].BDCPromoNumber + "&hotel_id=" + hotelCode,
										ExtraHeaders = lExtraHeaders,
										Method = "Delete",
										ContentType = "application/x-www-form-urlencoded",
										LogType = SdlDB.LogType.Sicser2bdc
									});

									// Success is detected by an "<id>" tag in the lower-cased
									// response, the same test the create path uses.
									if (!string.IsNullOrEmpty(lResult) && lResult.ToLower().Contains("<id>"))
									{
										//We doesnt need to do anthing here, 
										//We make the call to make it inactive, then from the promotions they will concern with the removing of the promotion in the BDC via the API
										//And this will appear in the queue (PENDING_AMNT) in the BDC portal to be approved.
										//So here the promotion is only stopping to be active in the BDC.
										continue;
									}
									else
									{
										// When no error text can be pulled from the response, the
										// support message is shown instead.
										string lErrorMessage = retrieveErrorMessage(lResult);
										if (string.IsNullOrEmpty(lErrorMessage)) { lErrorMessage = mContactSupport; }
										pMessage = "Error removinng inactive promotions on Booking.Com.\n" + lErrorMessage;
										return false;
									}
								}
							}

							// An inactive promotion with no remote number, or met when the remote
							// list is empty, is skipped without a local save.
							continue;
						}
						//otherwise, will be re-/created in BDC
						List<SdlRoomType.RoomInfo> lTheseRooms = lHotelRooms.Where(R => pPromotions[c].Rooms.Contains(R.ProductTypeID)).ToList();
                        List<SdhRate.RateCodeInfo> lTheseRates = lHotelRates.Where(R => pPromotions[c].Rates.Contains(R.RateNameID)).ToList();
						//Construct the promotion XML
						StringBuilder lXML = new StringBuilder();
						//Provide the external_code if it is been uptaded/re-created.
						lXML.Append("<promotion");
						// The id attribute is sent only when a remote number exists, which makes
						// the request update that promotion instead of creating a new one.
						if (!string.IsNullOrEmpty(pPromotions[c].BDCPromoNumber)) { lXML.Append(" id=\"" + SecurityElement.Escape(pPromotions[c].BDCPromoNumber) + "\""); }

						lXML.Append(" name=\"" + SecurityElement.Escape(pPromotions[c].Name) + "\"");
						lXML.Append(" type=\"" + SecurityElement.Escape(pPromotions[c].PromoType.ToLower()) + "\"");
						lXML.Append(" target_channel=\"" + SecurityElement.Escape(pPromotions[c].Channel.ToLower()) + "\"");
						
						lXML.Append(" min_stay_through=\"" + pPromotions[c].MinStayThrough.ToString() + "\"");
						// no_cc_promotion is the inverse of RequireCC: RequireCC true gives the
						// binary form of false.
						lXML.Append(" non_refundable=\"" + booleantoBinary(pPromotions[c].IsNonRefundable) + "\"");
						lXML.Append(" no_cc_promotion=\"" + booleantoBinary(!pPromotions[c].RequireCC) + "\"");

						lXML.Append(">");
						// Only last_minute and early_booker send a value element; every other
						// type, including unknown ones, sends a book_date window.
						switch (pPromotions[c].PromoType)
						{
							case "last_minute":
								lXML.Append("<last_minute unit=\"" + SecurityElement.Escape(pPromotions[c].LastMinuteUnit.ToLower()) + "\" value=\"" + pPromotions[c].PromoTypeValue + "\"/>");
								break;
							case "early_booker":
								lXML.Append("<early_booker value=\"" + pPromotions[c].PromoTypeValue + "\"/>");
								break;
							default:
								lXML.Append("<book_date start=\"" + pPromotions[c].BookableFrom.ToString("yyyy-MM-dd") + "\" end=\"" + pPromotions[c].BookableTo.ToString("yyyy-MM-dd") + "\" />");
								break;
						}
                        lXML.Append("<book_time start=\"" + SecurityElement.Escape(pPromotions[c].BookFromTime) + "\" end=\"" + SecurityElement.Escape(pPromotions[c].BookToTime) + "\" />");
						// stay_date is left open so the active weekdays and excluded dates nest
						// inside it; it is closed further down, and additional dates follow as a
						// sibling.
						lXML.Append("<stay_date start=\"" + pPromotions[c].StayFrom.ToString("yyyy-MM-dd") + "\" end=\"" + pPromotions[c].StayTo.ToString("yyyy-MM-dd") + "\">");
						// Empty or null lists leave out their wrapper element completely.
						if (!SdlDB.ListIsNullOrEmpty(pPromotions[c].ActiveWeekdays))
						{
							lXML.Append("<active_weekdays>");
							for (int cc = 0; cc < pPromotions[c].ActiveWeekdays.Count; cc++)
							{
								lXML.Append("<active_weekday>" + SecurityElement.Escape(pPromotions[c].ActiveWeekdays[cc]) + "</active_weekday>");
							}
							lXML.Append("</active_weekdays>");
						}
						if (!SdlDB.ListIsNullOrEmpty(pPromotions[c].ExcludedDates))
						{
							lXML.Append("<excluded_dates>");
							for (int cc = 0; cc < pPromotions[c].ExcludedDates.Count; cc++)
							{
								lXML.Append("<excluded_date>" + pPromotions[c].ExcludedDates[cc].ToString("yyyy-MM-dd") + "</excluded_date>");
							}
							lXML.Append("</excluded_dates>");
						}
						lXML.Append("</stay_date>");
						if (!SdlDB.ListIsNullOrEmpty(pPromotions[c].AddedDates))
						{
							lXML.Append("<additional_dates>");
							for (int cc = 0; cc < pPromotions[c].AddedDates.Count; cc++)
							{
								lXML.Append("<additional_date>" + pPromotions[c].AddedDates[cc].ToString("yyyy-MM-dd") + "</additional_date>");
							}
							lXML.Append("</additional_dates>");
						}
						// Several local product types can share one room code. For example, types
						// 5 and 7 both with code "A" yield a single room element.
						List<String> lAddedCodes = new List<String>();
						if (!SdlDB.ListIsNullOrEmpty(lTheseRooms))
						{
							lXML.Append("<rooms>");
							for (int cc = 0; cc < lTheseRooms.Count; cc++)
							{
								if (!lAddedCodes.Contains(lTheseRooms[cc].RoomCode))
								{
									lAddedCodes.Add(lTheseRooms[cc].RoomCode);
									lXML.Append("<room id=\"" + SecurityElement.Escape(lTheseRooms[cc].RoomCode) + "\"/>");
								}
							}
							lXML.Append("</rooms>");
						}
						if (!SdlDB.ListIsNullOrEmpty(lTheseRates))
						{
							// The list is reset so rate codes are de-duplicated apart from room
							// codes.
							lAddedCodes = new List<string>();
							lXML.Append("<parent_rates>");
							for (int cc = 0; cc < lTheseRates.Count; cc++)
							{
								// A rate is sent only when a selected room carries the same
								// RateCodeID. With no rooms selected, the parent_rates wrapper is
								// written empty.
								if (lTheseRooms.Any(D=>D.RateCodeID == lTheseRates[cc].RateCodeID))
								{
									if (!lAddedCodes.Contains(lTheseRates[cc].RateCode))
									{
										lAddedCodes.Add(lTheseRates[cc].RateCode);
										lXML.Append("<parent_rate id=\"" + SecurityElement.Escape(lTheseRates[cc].RateCode) + "\"/>");
									}
								}
							}
							lXML.Append("</parent_rates>");
						}
						// The "0.00" format uses the current culture's decimal separator.
						lXML.Append("<discount value=\"" + pPromotions[c].Discount.ToString("0.00") + "\" />");
						lXML.Append("</promotion>");

						// This post uses the overload without extra headers or method; success
						// again depends on an "<id>" tag in the response.
						string lResponse = WEB2API.doWebRequest(lVenue, hotelCode, lXML.ToString(), (int)SdlDB.ChannelID.BookingCom, mPromotionsURL);

						if (string.IsNullOrEmpty(lResponse) || !lResponse.ToLower().Contains("<id>"))
						{
							string lErrorMessage = retrieveErrorMessage(lResponse);
							if (string.IsNullOrEmpty(lErrorMessage)) { lErrorMessage = mContactSupport; }
							pMessage = "Error creating/updating promotions on Booking.Com.\n" + lErrorMessage;
							return false;
						}
						else
						{
							// The id is cut from the text after "<id>" (4 characters) up to the
							// next "<". For example, "<r><id>123</id></r>" becomes "123</id></r>"
							// and then "123".
							lResponse = lResponse.Substring(lResponse.IndexOf("<id>") + 4);
							lResponse = lResponse.Substring(0, lResponse.IndexOf("<"));
							// Keeping the number makes later uploads of this promotion updates. A
							// failed local save after remote success still aborts the batch.
							pPromotions[c].BDCPromoNumber = lResponse;
							if (!BDCPromotion.Save(pPromotions[c]))
							{
								pMessage = "Error saving promotion";
								return false;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// The exception text is appended to any message already set and logged against the
				// first promotion's venue.
				pMessage += retrieveErrorMessage(e.Message);
				SdlDB.APIWriteLog(pPromotions[0].VenueID, e, SdlDB.LogType.Sicser2bdc);
				return false;
			}

            // True is returned only when every changed promotion was processed without error.
            return true;
        }
        /// <summary>
        /// Returns stored promotions merged with remote ones not yet stored, or null if any
        /// exception occurs.
        /// </summary>
        public static List<BDCPromotion> GetAllPromotions(int pVenueID, int pChannelPropertyID)
        {
            List<BDCPromotion> lPromotions = null;
            try
            {

                // A channel property ID of zero or less selects rows whose ChannelPropertyID is
                // NULL.
                lPromotions = new BDCPromotion().Load(" WHERE VenueID = " + pVenueID + " AND ChannelPropertyID" + (pChannelPropertyID > 0 ? "=" + pChannelPropertyID : " IS NULL"));
                // Each room type linked to the channel property is visited, and rates are reloaded
                // on every pass.
                List<int> lChannelPropertyProductTypeIDs = SdlRoomType.GetChannelPropertyRoomTypes(pChannelPropertyID);
                List<string> lHotelCodes = new List<string>();
                for (int d = 0; d < lChannelPropertyProductTypeIDs.Count; d++)
                {

                    //Get rates
                    List<SdhRate.RateCodeInfo> lRateInfos = SdhRate.getRateCodeInfos(pVenueID, sync: SdlReservation.SyncType.Future);
                    //Get Rooms
                    List<SdlRoomType.RoomInfo> lRooms = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.Future, pVenueID, lChannelPropertyProductTypeIDs[d], true);
                    // Room types with no rooms give no hotel code and are skipped.
                    if (SdlDB.ListIsNullOrEmpty(lRooms)) { continue; }

                    // The list is known to be non-empty here, so the hotel code comes from its
                    // first room.
                    String lHotelCode = SdlDB.ListIsNullOrEmpty(lRooms) ? string.Empty : lRooms[0].HotelCode;

                    // lHotelCodes makes each hotel code be queried once, even when several room
                    // types share it.
                    if (!lHotelCodes.Contains(lHotelCode))
                    {

                        lHotelCodes.Add(lHotelCode);
                        //Venue
                        SdlVenues.APIVenue lVenue = SdlVenues.getAPIVenue(pVenueID);
                        //Get hte list of promotions
                        List<BDCPromotion> lPromos = getBDCPromotions(lVenue, lRooms, lRateInfos, lHotelCode, out string lErrMessage);
                        if (!SdlDB.ListIsNullOrEmpty(lPromos))
                        {
                            for (int c = 0; c < lPromos.Count; c++)
                            {
                                // Only remote promotions whose number is not in the stored list
                                // are taken in.
                                if (!lPromotions.Any(E => E.BDCPromoNumber == lPromos[c].BDCPromoNumber))
                                {
                                    lPromos[c].ChannelPropertyID = pChannelPropertyID;
                                    // A stored promotion with the same name is swapped out for the
                                    // remote one, which is added whatever the save returns; a new
                                    // name is added only if the save succeeds.
                                    if (lPromotions.Any(E => E.Name == lPromos[c].Name))
                                    {
                                        BDCPromotion lPromotion = lPromotions.Find(E => E.Name == lPromos[c].Name);
                                        lPromotions.Remove(lPromotion);
                                        BDCPromotion.Save(lPromos[c]);
                                        lPromotions.Add(lPromos[c]);
                                    }
                                    else
                                    {
                                        if (BDCPromotion.Save(lPromos[c])) { lPromotions.Add(lPromos[c]); }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception throws away the partial list and returns null.
                SdlDB.APIWriteLog(pVenueID, e, SdlDB.LogType.Sicser2bdc);
                return null;
            }
            return lPromotions;
        }
        /// <summary>
        /// Returns null with a message on a fault or empty response, null with an empty message
        /// when no promotions block exists, and otherwise a list that may be empty.
        /// </summary>
        private static List<BDCPromotion> getBDCPromotions(SdlVenues.APIVenue pVenue, List<SdlRoomType.RoomInfo> pRoomInfos, List<SdhRate.RateCodeInfo> pRateCodeInfos, string pHotelCode, out string pMessage)
        {
            List<BDCPromotion> lBDCProms = new List<BDCPromotion>();
            pMessage = string.Empty;
            try
            {
                string lResult = WEB2API.doWebRequest(pVenue, pHotelCode, string.Empty, (int)SdlDB.ChannelID.BookingCom, mGetPromotionsURL);

                // A "<fault" tag anywhere in the response counts as an error.
                if (string.IsNullOrEmpty(lResult) || lResult.Contains("<fault"))
                {
                    pMessage += retrieveErrorMessage(lResult);
                    if (string.IsNullOrEmpty(pMessage)) { pMessage = mContactSupport; }
                    return null;
                }
				
                XmlNodeList lNodeList;
                // The response is cut down to the promotions block alone, and 13 is the length of
                // "</promotions>". For example, "<r><promotions>x</promotions></r>" becomes
                // "<promotions>x</promotions>".
                if (!(lResult.IndexOf("<promotions>") < 0))
                {
                    lResult = lResult.Substring(lResult.IndexOf("<promotions>"));
                    int lCutOffPoint = lResult.IndexOf("</promotions>");
                    if (lCutOffPoint > 0)
                    {
                        lResult = lResult.Substring(0, lCutOffPoint + 13);
                        lNodeList = WEB2API.GetNodes(lResult, "promotion");
                        if (lNodeList != null && lNodeList.Count > 0)
                        {
							for (int cNodes = 0; cNodes < lNodeList.Count; cNodes++)
							{
								int lIntVal = 0;
								BDCPromotion lPromotion = new BDCPromotion();

								lPromotion.ActiveWeekdays = new List<string>();
								//Get the active weekdays
								XmlNodeList lWeekdaysNodeList = WEB2API.GetNodes(lNodeList[cNodes].OuterXml, "active_weekday");
								if (lWeekdaysNodeList != null && lWeekdaysNodeList.Count > 0)
								{
									for (int c = 0; c < lWeekdaysNodeList.Count; c++)
									{
										string lDayOfWeek = lWeekdaysNodeList[c].InnerText;
										// Empty and repeated weekday names are dropped.
										if(!string.IsNullOrEmpty(lDayOfWeek) && !lPromotion.ActiveWeekdays.Contains(lDayOfWeek))
										{
											lPromotion.ActiveWeekdays.Add(lDayOfWeek);
										}
									}
								}

								//Get the extra dates active during the promotion period
								lPromotion.AddedDates = new List<DateTime>();
								XmlNodeList lAdditionalDates = WEB2API.GetNodes(lNodeList[cNodes].OuterXml, "additional_date");
								if (lAdditionalDates != null && lAdditionalDates.Count > 0)
								{
									for (int c = 0; c < lAdditionalDates.Count; c++)
									{
										string lTempDate = lAdditionalDates[c].InnerText;
										// Only the first ten characters are parsed as yyyy-MM-dd,
										// so values with a time part are accepted. Any other
										// format throws, which voids the whole list through the
										// catch.
										if (!string.IsNullOrEmpty(lTempDate) && lTempDate.Length >= 10)
										{
											DateTime lOutDate = DateTime.ParseExact(lTempDate.Substring(0, 10), "yyyy-MM-dd", null);
											if (!lPromotion.AddedDates.Contains(lOutDate))
											{
												lPromotion.AddedDates.Add(lOutDate);
											}
										}
									}
								}

								lPromotion.BDCPromoNumber = WEB2API.GetSingleNode(lNodeList[cNodes], "@id");
								//Booking.com giving me this shit crap !!!!!!!! with an empty date, lets sort it out baby!!
								string lBookFrom = WEB2API.GetSingleNode(lNodeList[cNodes], "book_date/@start");
								// A missing or too-short date is replaced by today's UTC date;
								// longer values keep their first ten characters.
								lPromotion.BookableFrom = ((lBookFrom == "") || (lBookFrom.Length < 10)) ? DateTime.UtcNow.Date : DateTime.ParseExact(lBookFrom.Substring(0, 10), "yyyy-MM-dd", null);
								//Booking.com giving me this shit crap !!!!!!!! with an empty date, lets sort it out baby!!
								string lBookTo = WEB2API.GetSingleNode(lNodeList[cNodes], "book_date/@end");
								lPromotion.BookableTo = ((lBookTo == "") || (lBookTo.Length < 10)) ? DateTime.UtcNow.Date : DateTime.ParseExact(lBookTo.Substring(0, 10), "yyyy-MM-dd", null);
								lPromotion.BookFromTime = WEB2API.GetSingleNode(lNodeList[cNodes], "book_time/@start");
								lPromotion.BookToTime = WEB2API.GetSingleNode(lNodeList[cNodes], "book_time/@end");
								lPromotion.Channel = WEB2API.GetSingleNode(lNodeList[cNodes], "@target_channel");
                                string lDisc = WEB2API.GetSingleNode(lNodeList[cNodes], "discount/@value");
								// The "en" culture fixes "." as the decimal separator, and an
								// empty value becomes 0.
								lPromotion.Discount = Convert.ToDecimal(lDisc != "" ? lDisc : "0", System.Globalization.CultureInfo.GetCultureInfo("en"));
								lPromotion.ExcludedDates = new List<DateTime>();
								lAdditionalDates = WEB2API.GetNodes(lNodeList[cNodes].OuterXml, "excluded_date");
								if (lAdditionalDates != null && lAdditionalDates.Count > 0)
								{
									for (int c = 0; c < lAdditionalDates.Count; c++)
									{
										string lTempDate = lAdditionalDates[c].InnerText;
										if (!string.IsNullOrEmpty(lTempDate) && lTempDate.Length >= 10)
										{
											DateTime lOutDate = DateTime.ParseExact(lTempDate.Substring(0, 10), "yyyy-MM-dd", null);
											if (!lPromotion.ExcludedDates.Contains(lOutDate))
											{
												lPromotion.ExcludedDates.Add(lOutDate);
											}
										}
									}
								}
								lPromotion.IsActive = binaryToBool(WEB2API.GetSingleNode(lNodeList[cNodes], "@active"));
								lPromotion.IsNonRefundable = binaryToBool(WEB2API.GetSingleNode(lNodeList[cNodes], "@non_refundable"));
								string lMinStayThrough = WEB2API.GetSingleNode(lNodeList[cNodes], "@min_stay_through");
								int lOut;
								// MinStayThrough keeps its default when the attribute is missing
								// or not a whole number.
								if (!string.IsNullOrEmpty(lMinStayThrough) && Int32.TryParse(lMinStayThrough, out lOut))
								{
									lPromotion.MinStayThrough = lOut;
								}
								lPromotion.Name = WEB2API.GetSingleNode(lNodeList[cNodes], "@name");
								lPromotion.PromoType = WEB2API.GetSingleNode(lNodeList[cNodes], "@type");
								// Other promotion types read no value, so PromoTypeValue keeps its
								// default.
								switch (lPromotion.PromoType)
								{
									case "last_minute":
										lPromotion.LastMinuteUnit = WEB2API.GetSingleNode(lNodeList[cNodes], "last_minute/@unit");
										string lConVal = WEB2API.GetSingleNode(lNodeList[cNodes], "last_minute/@value");
										lIntVal = 0;
										if (string.IsNullOrEmpty(lConVal)) { break; }
										if (!Int32.TryParse(lConVal, out lIntVal)) { break; }
										lPromotion.PromoTypeValue = lIntVal;
										break;
									case "early_booker":
										lConVal = WEB2API.GetSingleNode(lNodeList[cNodes], "early_booker/@value");
										lIntVal = 0;
										if (!string.IsNullOrEmpty(lConVal) && Int32.TryParse(lConVal, out lIntVal))
										{
											lPromotion.PromoTypeValue = lIntVal;
										}
										break;

								}
								lPromotion.Rates = new List<int>();
								XmlNodeList lParentratesNodeList = WEB2API.GetNodes(lNodeList[cNodes].OuterXml, "parent_rate");
								if (lParentratesNodeList != null && lParentratesNodeList.Count > 0)
								{

									for (int d = 0; d < lParentratesNodeList.Count; d++)
									{
										string rate = WEB2API.GetSingleNode(lParentratesNodeList[d], "@id");
										if (!string.IsNullOrEmpty(rate))
										{
											// Remote rate codes map back to local rate name IDs
											// through the first matching rate. Only positive IDs
											// are added, each once.
											SdhRate.RateCodeInfo rateInfo = pRateCodeInfos.Find(R => R.RateCode == rate);
											if (rateInfo.RateNameID > 0 && !lPromotion.Rates.Contains(rateInfo.RateNameID))
											{
												lPromotion.Rates.Add(rateInfo.RateNameID);
											}
										}
									}
								}
								// This reverses the inverted no_cc_promotion flag written during
								// upload.
								lPromotion.RequireCC = !binaryToBool(WEB2API.GetSingleNode(lNodeList[cNodes], "@no_cc_promotion"));
								lPromotion.Rooms = new List<int>();
                                XmlNodeList lRoomsNodeList = WEB2API.GetNodes(lNodeList[cNodes].OuterXml, "room");
                                if (lRoomsNodeList != null && lRoomsNodeList.Count > 0)
                                {

                                    for (int d = 0; d < lRoomsNodeList.Count; d++)
                                    {
                                        string room = WEB2API.GetSingleNode(lRoomsNodeList[d], "@id");
                                        if (!string.IsNullOrEmpty(room))
                                        {
                                            // Several product types can share a room code, and
                                            // only the first match's ID is recorded for it.
                                            SdlRoomType.RoomInfo roomInfo = pRoomInfos.Find(R => R.RoomCode == room);
                                            if (roomInfo.ProductTypeID > 0 && !lPromotion.Rooms.Contains(roomInfo.ProductTypeID))
                                            {
                                                lPromotion.Rooms.Add(roomInfo.ProductTypeID);
                                            }
                                        }
                                    }
                                }
								//Booking.com giving me this shit crap !!!!!!!! with an empty date, lets sort it out baby!!
								string lStayFrom = WEB2API.GetSingleNode(lNodeList[cNodes], "stay_date/@start");
								lPromotion.StayFrom = ((lStayFrom == "") || (lStayFrom.Length < 10)) ? DateTime.UtcNow.Date : DateTime.ParseExact(lStayFrom.Substring(0, 10), "yyyy-MM-dd", null);
								//Booking.com giving me this shit crap !!!!!!!! with an empty date, lets sort it out baby!!
								string lStayTo = WEB2API.GetSingleNode(lNodeList[cNodes], "stay_date/@end");
								lPromotion.StayTo = ((lStayTo == "") || (lStayTo.Length < 10)) ? DateTime.UtcNow.Date : DateTime.ParseExact(lStayTo.Substring(0, 10), "yyyy-MM-dd", null);

								// Only VenueID is set here; callers such as GetAllPromotions set
								// the ChannelPropertyID themselves.
								lPromotion.VenueID = pVenue.VenueID;
								lBDCProms.Add(lPromotion);
							}
						}
					}
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }

			}
			catch(Exception e)
			{
                // An exception anywhere discards everything parsed so far and is logged against
                // the venue.
                pMessage += retrieveErrorMessage(e.Message);
                SdlDB.APIWriteLog(pVenue.VenueID, e, SdlDB.LogType.Sicser2bdc);
                return null;
			}
            return lBDCProms;
        }
    }
}
