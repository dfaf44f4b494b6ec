/*
 * Translates between Booking.com values and local ones, stores a property's Booking.com hotel code
 * taken from an XML response, and reads or acts on the property's Booking.com opportunities
 * through a JSON API. The lookup methods are stateless switches: language codes to names, payment
 * names to codes, venue types to property-type codes and back, and a venue-type flag.
 * getBookingComHotelCode saves the code it finds through SdlVenues.SetHotelCode and then
 * ChannelProperty.Save. GetOpportunities and ImplementDismissOpportunity both get the hotel code
 * from the channel property, send a Basic-authorised request to the same opportunities URL, and
 * treat a non-empty JSON "errors" array as failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

namespace WEB2API
{
    public partial class BookingCom
    {
        /// <summary>
        /// Maps a two-letter language code to an English display name. Matching is exact and
        /// case-sensitive, so "EN" is not matched and falls to the default branch. The codes "xu",
        /// "xs", "xb" and "xt" are not standard language codes; each picks a regional or dialect
        /// variant listed beside its base language.
        /// </summary>
        public static string getBDCLanguage(string pCode)
        {
            switch (pCode)
            {
                case "ar":
                    return "Arabic";
                case "az":
                    return "Azerbaijani";
                case "bg":
                    return "Bulgarian";
                case "ca":
                    return "Catalan";
                case "cs":
                    return "Czech";
                case "da":
                    return "Danish";
                case "de":
                    return "German";
                case "el":
                    return "Greek";
                case "xu":
                    return "English (American)";
                case "en":
                    return "English";
                case "xs":
                    return "Spanish (South American)";
                case "es":
                    return "Spanish";
                case "et":
                    return "Estonian";
                case "fr":
                    return "French";
                case "fi":
                    return "Finnish";
                case "he":
                    return "Hebrew";
                case "hi":
                    return "Hindi";
                case "hr":
                    return "Croatian";
                case "hu":
                    return "Hungarian";
                case "id":
                    return "Indonesian";
                case "is":
                    return "Icelandic";
                case "it":
                    return "Italian";
                case "ja":
                    return "Japanese";
                case "km":
                    return "Khmer";
                case "ko":
                    return "Korean";
                case "lo":
                    return "Lao";
                case "lt":
                    return "Lithuanian";
                case "lv":
                    return "Latvian";
                case "ms":
                    return "Malay";
                case "nl":
                    return "Dutch";
                case "no":
                    return "Norwegian";
                case "pl":
                    return "Polish";
                case "xb":
                    return "Portuguese (brazilian)";
                case "pt":
                    return "Portuguese";
                case "ro":
                    return "Romanian";
                case "ru":
                    return "Russian";
                case "sk":
                    return "Slovak";
                case "sl":
                    return "Slovenian";
                case "sr":
                    return "Serbian";
                case "sv":
                    return "Swedish";
                case "tl":
                    return "Tagalog";
                case "th":
                    return "Thai";
                case "tr":
                    return "Turkish";
                case "uk":
                    return "Ukrainian";
                case "vi":
                    return "Vietnamese";
                case "xt":
                    return "Chinese (cantonese)";
                case "zh":
                    return "Chinese (mandarin)";
                // An unknown code comes back unchanged rather than as an empty string. A null code
                // also lands here, because a switch on a null string matches no case, so the
                // caller gets null back.
                default:
                    return pCode;
            }
        }


        /// <summary>
        /// Turns a payment-method display name into the numeric code used for Booking.com. Several
        /// spellings share one code: the four Mastercard/Euro names give 3, the three virtual-card
        /// names give 39, and both Google Wallet names give 40. "Eftpos" and "Bank Transfer" both
        /// give 32. Matching is exact, so extra spaces or different capitals fall to -1.
        /// </summary>
        private static int getBookingComPayTypeCode(string pPaymentType)
        {
            switch (pPaymentType)
            {
                case "American Express":
                    return 1;
                case "Visa":
                    return 2;
                case "Mastercard":
                    return 3;
                case "Euro/Mastercard":
                    return 3;
                case "Euro / Mastercard":
                    return 3;
                case "Euro":
                    return 3;
                case "Carte Bleue":
                    return 4;
                case "Diners Club":
                    return 5;
                case "JCB":
                    return 7;
                case "PIN":
                    return 8;
                case "Red 6000":
                    return 9;
                case "Maestro":
                    return 10;
                case "Discover":
                    return 11;
                case "Bancontact":
                    return 12;
                case "Solo":
                    return 13;
                case "Switch":
                    return 14;
                case "Carte Blanche":
                    return 15;
                case "NICOS":
                    return 16;
                case "UC":
                    return 17;
                case "No creditcards accepted, only cash":
                    return 18;
                case "Bankcard":
                    return 19;
                case "CartaSi":
                    return 21;
                case "Argencard":
                    return 22;
                case "Cabal":
                    return 23;
                case "Red Compra":
                    return 25;
                case "Other Cards":
                    return 26;
                case "Greatwall":
                    return 27;
                case "Peony":
                    return 28;
                case "Dragon":
                    return 29;
                case "Pacific":
                    return 30;
                case "Jin Sui":
                    return 31;
                case "Eftpos":
                    return 32;
                case "Bank Transfer":
                    return 32;
                case "Hipercard":
                    return 34;
                case "UnionPay debit card":
                    return 35;
                case "EC-Card":
                    return 37;
                case "BC-Card":
                    return 38;
                case "MasterCard(virtual credit card)":
                    return 39;
                case "virtual credit card":
                    return 39;
                case "VCC":
                    return 39;
                case "Mastercard Google Wallet":
                    return 40;
                case "Google Wallet":
                    return 40;
                case "KH Széchényi Pihenõkártya":
                    return 41;
                case "MKB Széchényi Pihenõkártya":
                    return 42;
                case "OTP Széchényi Pihenõkártya":
                    return 43;
                case "UnionPay credit card":
                    return 44;
                // -1 is the "not recognised" result for any name not listed above, including null,
                // so callers must check for it before using the code.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Turns a venue-type name into a numeric property-type code. It accepts several aliases
        /// per code, for example "Bed and breakfast" and "B&amp;B" both give 4, and "Cabin or
        /// bungalow", "Cabin" and "Bungalow" all give 5. Codes 5000 to 5008 follow the same pattern
        /// as the small codes. getPropertyType performs the reverse lookup, returning one preferred
        /// name per code.
        /// </summary>
        private static int getPTC(string pVenueType)
        {            
            // Null and empty input give 0, the same value the default branch returns for unknown
            // names, so 0 means "no type" in both cases.
            if (string.IsNullOrEmpty(pVenueType))
            {
                return 0;
            }

            // The string switch is exact and case-sensitive. For example, "Guest House" gives 40
            // but "guest house" gives 0.
            switch (pVenueType)
            {
                case "Apartment":
                    return 3;
                case "Bed and breakfast":
                    return 4;
                case "B&B":
                    return 4;
                case "Cabin or bungalow":
                    return 5;
                case "Cabin":
                    return 5;
                case "Bungalow":
                    return 5;
                case "Campground":
                    return 6;
                case "Chalet":
                    return 7;
                case "Activities":
                    return 7;
                case "Condominium":
                    return 8;
                case "Cruise":
                    return 12;
                case "Ferry":
                    return 14;
                case "Guest farm":
                    return 15;
                case "Guest house limited service":
                    return 16;
                case "Holiday resort":
                    return 18;
                case "Hostel":
                    return 19;
                case "Backpacker":
                    return 19;
                case "Hotel":
                    return 20;
                case "Inn":
                    return 21;
                case "Lodge":
                    return 22;
                case "Game Lodge":
                    return 22;
                case "Meeting resort":
                    return 23;
                case "Mobile - home":
                    return 25;
                case "Monastery":
                    return 26;
                case "Motel":
                    return 27;
                case "Ranch":
                    return 28;
                case "Residential apartment":
                    return 29;
                case "Resort":
                    return 30;
                case "Sailing ship":
                    return 31;
                case "Self catering accommodation":
                    return 32;
                case "Self Catering":
                    return 32;
                case "Tent":
                    return 33;
                case "Vacation home":
                    return 34;
                case "Villa":
                    return 35;
                case "Wildlife reserve":
                    return 36;
                case "Castle":
                    return 37;
                case "Pension":
                    return 40;
                case "Guest House":
                    return 40;
                case "Boatel":
                    return 44;
                case "Boutique":
                    return 45;
                case "Boutique Hotel":
                    return 45;
                case "Efficiency / studio":
                    return 46;
                case "Recreational vehicle park":
                    return 50;
                case "Caravan Park":
                    return 50;
                case "Charm hotel":
                    return 51;
                case "Manor":
                    return 52;
                case "ApartHotel":
                    return 5000;
                case "Riad":
                    return 5001;
                case "Ryokan":
                    return 5002;
                case "Love Hotel":
                    return 5003;
                case "Homestay":
                    return 5004;
                case "Japanese - style Business Hotel":
                    return 5005;
                case "Holiday Home":
                    return 5006;
                case "Country house":
                    return 5007;
                case "Capsule Hotel":
                    return 5008;
                // Any name not listed, including "Undefined", gives 0. getPropertyType turns 0
                // into an empty string.
                default:
                    return 0;
            }
        }

		/// <summary>
		/// Returns true only for the six apartment or self-catering venue types in the second case
		/// group. Every other input gives false, including null, empty and unknown names.
		/// </summary>
		private static bool kichenetteEnforced(string pVenueType)
		{
			if (string.IsNullOrEmpty(pVenueType))
			{
				return false;
			}

			// The long first case list returns the same false as the default branch. A type
			// removed from it still returns false, and a type must be added to the second group to
			// return true.
			switch (pVenueType)
			{
				case "Activities":
				case "B&B":
				case "Backpacker":
				case "Boatel":
				case "Boutique":
				case "Boutique Hotel":
				case "Bungalow":
				case "Cabin":
				case "Campground":
				case "Capsule Hotel":
				case "Caravan Park":
				case "Castle":
				case "Chalet":
				case "Charm hotel":
				case "Condominium":
				case "Country house":
				case "Cruise":
				case "Ferry":
				case "Game Lodge":
				case "Guest farm":
				case "Guest House":
				case "Guest house limited service":
				case "Holiday Home":
				case "Holiday resort":
				case "Homestay":
				case "Hostel":
				case "Hotel":
				case "Inn":
				case "Japanese - style Business Hotel":
				case "Lodge":
				case "Love Hotel":
				case "Manor":
				case "Meeting resort":
				case "Mobile - home":
				case "Monastery":
				case "Motel":
				case "Pension":
				case "Ranch":
				case "Recreational vehicle park":
				case "Resort":
				case "Riad":
				case "Ryokan":
				case "Sailing ship":
				case "Tent":
				case "Undefined":
				case "Vacation home":
				case "Villa":
				case "Wildlife reserve":
					return false;

				// These six names are the only inputs that return true. Matching is exact, so
				// "Self catering" in lower case is not one of them.
				case "ApartHotel":
				case "Apartment":
				case "Efficiency / studio":
				case "Residential apartment":
				case "Self Catering":
				case "Self catering accommodation":
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Reverse of getPTC: turns a numeric property-type code back into a single display name.
		/// Where getPTC takes several aliases for one code, this returns just one of them, so a
		/// round trip can change the name. For example, "Bed and breakfast" goes to 4 and comes
		/// back as "B&amp;B", and "Hostel" goes to 19 and comes back as "Backpacker".
		/// </summary>
		private static string getPropertyType(int pPropTypeCode)
        {
            // Zero and negative codes, such as the 0 that getPTC returns for unknown names, are
            // turned away early and give an empty string.
            if (pPropTypeCode <= 0)
            {
                return string.Empty;
            }

            switch (pPropTypeCode)
            {
                case 3:
                    return "Apartment";
                case 4:
                    return "B&B";
                case 5:
                    return "Cabin";
                case 6:
                    return "Campground";
                case 7:
                    return "Chalet";
                case 8:
                    return "Condominium";
                case 12:
                    return "Cruise";
                case 14:
                    return "Ferry";
                case 15:
                    return "Guest farm";
                case 16:
                    return "Guest house";
                case 18:
                    return "Holiday resort";
                case 19:
                    return "Backpacker";
                case 20:
                    return "Hotel";
                case 21:
                    return "Inn";
                case 22:
                    return "Game Lodge";
                case 23:
                    return "Meeting resort";
                case 25:
                    return "Mobile - home";
                case 26:
                    return "Monastery";
                case 27:
                    return "Motel";
                case 28:
                    return "Ranch";
                case 29:
                    return "Residential apartment";
                case 30:
                    return "Resort";
                case 31:
                    return "Sailing ship";
                case 32:
                    return "Self catering";
                case 33:
                    return "Tent";
                case 34:
                    return "Vacation home";
                case 35:
                    return "Villa";
                case 36:
                    return "Wildlife reserve";
                case 37:
                    return "Castle";
                case 40:
                    return "Guest House";
                case 44:
                    return "Boatel";
                case 45:
                    return "Boutique Hotel";
                case 46:
                    return "Efficiency / studio";
                case 50:
                    return "Caravan Park";
                case 51:
                    return "Charm hotel";
                case 52:
                    return "Manor";
                case 5000:
                    return "ApartHotel";
                case 5001:
                    return "Riad";
                case 5002:
                    return "Ryokan";
                case 5003:
                    return "Love Hotel";
                case 5004:
                    return "Homestay";
                case 5005:
                    return "Japanese - style Business Hotel";
                case 5006:
                    return "Holiday Home";
                case 5007:
                    return "Country house";
                case 5008:
                    return "Capsule Hotel";
                // Positive codes that have no name, such as 9 or 13, also give an empty string, so
                // callers cannot tell a gap from a non-positive code.
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Pulls a Booking.com hotel code out of a response and saves it for the venue. The first
        /// UniqueID element's ID attribute is tried first; the first HotelCrossRef element's
        /// ResponseHotelCode attribute is the fallback. On success the code is stored through
        /// SdlVenues.SetHotelCode, copied onto the ref channel property and saved. Each failure
        /// returns false and sets pMessage, and exceptions are logged for the venue.
        /// </summary>
        private static bool getBookingComHotelCode(ref SPMS2CRS.ChannelProperty pChannelProperty, string pXML, out string pMessage)
        {
            string lHotelCode = string.Empty;
            pMessage = string.Empty;

            try
            {
                XmlDocument xml = new XmlDocument();
                // Clearing XmlResolver stops the document from resolving external entities or DTDs
                // while it loads.
                xml.XmlResolver = null;
                // Bare ampersands are escaped so that LoadXml can parse text that has them. If the
                // text still isn't well-formed XML, LoadXml throws and control goes to the catch
                // block below.
                xml.LoadXml(pXML.Replace("&", "&amp;"));
                // Node lookups run on the raw pXML string through the WEB2API helpers, not on the
                // XmlDocument loaded above.
                XmlNodeList xmlNodeList = WEB2API.GetNodes(pXML, "UniqueID");
                if (xmlNodeList != null && xmlNodeList.Count > 0)
                {
                    lHotelCode = WEB2API.GetSingleNode(xmlNodeList[0], "@ID");
                }
                else
                {
                    // HotelCrossRef nodes are fetched only when no UniqueID node exists. If a
                    // UniqueID node exists but its ID attribute is empty, the check below reads
                    // ResponseHotelCode from that UniqueID node instead.
                    xmlNodeList = WEB2API.GetNodes(pXML, "HotelCrossRef");
                }

                // Runs only while no code has been found yet, so a non-empty UniqueID ID always
                // takes priority over ResponseHotelCode.
                if (string.IsNullOrEmpty(lHotelCode) && xmlNodeList != null && xmlNodeList.Count > 0)
                {
                    lHotelCode = WEB2API.GetSingleNode(xmlNodeList[0], "@ResponseHotelCode");
                }

                if (!string.IsNullOrEmpty(lHotelCode))
                {
                    // The venue-level store comes first. If it fails, the channel property keeps
                    // its old HotelCode and Save is not called.
                    if (SPMS2CRS.SdlVenues.SetHotelCode(pChannelProperty.VenueID, lHotelCode, SPMS2CRS.SdlReservation.SyncType.Inventory))
                    {
                        pChannelProperty.HotelCode = lHotelCode;
                        // HotelCode has already been set on the caller's object by now. If Save
                        // fails, the in-memory property holds the new code even though the method
                        // returns false.
                        if (pChannelProperty.Save())
                        {
                            return true;
                        }
                        else
						{
							pMessage = "Error saving Booking.com hotel code." + "\n" +
								mContactSupport;
							return false;
						}
                    }
					else
					{
						pMessage = "Error saving Booking.com hotel code." + "\n" + 
							mContactSupport;
						return false;
					}
				}
                else
                {
					// There is no return here. Control falls through to the final return false
					// with this message.
					pMessage = "Error retrieving Booking.com hotel code." + "\n" +
						mContactSupport;
				}
            }
            catch (Exception ex)
            {
                // retrieveErrorMessage turns the exception text into something readable for the
                // user. The full exception goes to the inventory log against the venue.
                pMessage = "Error Uploading Venue Details to Booking.com:\n";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
                SPMS2CRS.SdlDB.APIWriteLog(pChannelProperty.VenueID, ex, SPMS2CRS.SdlDB.LogType.Inventory);
            }

            return false;
        }


        /// <summary>
        /// Fetches the Booking.com opportunities for a channel property and turns each JSON item
        /// into a BDCOpportunity tagged with pVenueID. It never throws to the caller. Any failure
        /// is logged and the list built so far is returned, so a partial or empty list can mean
        /// either "none" or "error". An image URL on an item is downloaded at once, one synchronous
        /// request per item.
        /// </summary>
        public static List<SPMS2CRS.BDCOpportunity> GetOpportunities(int pVenueID, int pChannelPropertyID)
        {
            List<SPMS2CRS.BDCOpportunity> lOpportunities = new List<SPMS2CRS.BDCOpportunity>();

            try
            {
                // The hotel code comes from the channel property record, not from the venue. The
                // same code is used for authentication and in the URL path.
                string lHotelCode = SPMS2CRS.ChannelProperty.GetChannelPropHotelCode(pChannelPropertyID);

                List<ExtraHeader> eh = new List<ExtraHeader>();
                // Credentials come from getAuthentication for the Booking.com channel with this
                // hotel code. A fresh SdlVenue is passed in, not one loaded for pVenueID.
                eh.Add(new ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingCom, true, lHotelCode)));

                RequestStruct rs = new RequestStruct();
                rs.ExtraHeaders = eh;
                rs.ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingCom;
                rs.HotelCode = lHotelCode;
                rs.LogType = SPMS2CRS.SdlDB.LogType.Inventory;
                rs.Method = "GET";
                rs.VenueID = pVenueID;

                // Same endpoint as ImplementDismissOpportunity. A GET here lists the items, while
                // a POST there sends actions.
                rs.URL = mBookingComURL + "/opportunity-api/properties/" + lHotelCode + "/opportunities";
                

                // Only a non-empty body that starts with "{" is parsed. Anything else, such as an
                // error page or empty text, gives an empty list without a log entry.
                string lResultStr = WEB2API.doWebRequest(rs);
                // {"data":{"opportunities":[]},"errors":[]}
                if (!string.IsNullOrEmpty(lResultStr) && lResultStr.StartsWith("{"))
                {
                    JObject lJsonObj = JObject.Parse(lResultStr);
                    if (lJsonObj == null)
                    {
                        return lOpportunities;
                    }

                    // A non-empty errors array makes the method return an empty list, even if data
                    // also holds items. The error details are not logged.
                    if (lJsonObj["errors"] != null)
                    {
                        JArray lJArray = (JArray)lJsonObj["errors"];
                        if (lJArray != null && lJArray.Count > 0)
                        {
                            // there is error
                            return lOpportunities;
                        }
                    }

                    if (lJsonObj["data"] != null && lJsonObj["data"]["opportunities"] != null)
                    {
                        // Each element is cast to JObject, so a non-object element throws
                        // InvalidCastException. The outer catch then logs it, and only the items
                        // added before it are returned.
                        foreach (JObject lOpportunity in (JArray)lJsonObj["data"]["opportunities"])
                        {
                            SPMS2CRS.BDCOpportunity lBDCOpportunity = new SPMS2CRS.BDCOpportunity();
                            // Image is left unset when the field is missing or empty. A failed
                            // download (WebException) is logged, and the item is still added
                            // without an image.
                            if (lOpportunity["image"] != null && !string.IsNullOrEmpty(lOpportunity["image"].ToString()))
                            {
                                using (WebClient webClientObj = new WebClient())
                                {
                                    try
                                    {
                                        lBDCOpportunity.Image = webClientObj.DownloadData(lOpportunity["image"].ToString());
                                    }
                                    catch (WebException ex)
                                    {
                                        SPMS2CRS.SdlDB.WriteLog(ex, pVenueID, SPMS2CRS.SdlDB.LogType.Inventory);
                                    }
                                }
                            }

                            string lCategory = string.Empty;
                            if (lOpportunity["category"] != null)
                            {
                                lCategory = lOpportunity["category"].ToString();
                            }

                            // Category is reset to empty before the parts are appended, so the
                            // concatenation below starts clean.
                            lBDCOpportunity.Category = string.Empty;

                            if (!string.IsNullOrEmpty(lCategory))
                            {
                                // Turns a snake_case category into spaced title case:
                                // "PRICE_QUALITY" splits into "PRICE" and "QUALITY", each part
                                // becomes "Price" and "Quality", the loop builds " Price Quality",
                                // and the Trim below gives "Price Quality".
                                string[] pCategories = lCategory.Split('_');
                                if (pCategories != null && pCategories.Length > 0)
                                {
                                    for (int i = 0; i < pCategories.Length; i++)
                                    {
                                        lBDCOpportunity.Category = lBDCOpportunity.Category + " " + pCategories[i].Substring(0, 1).ToUpper() + pCategories[i].Substring(1).ToLower();
                                    }
                                }
                            }
                            // The loop puts a space before every part, so this trim removes the
                            // leading space.
                            if (!string.IsNullOrEmpty(lBDCOpportunity.Category))
                            {
                                lBDCOpportunity.Category = lBDCOpportunity.Category.Trim();
                            }
                            if (lOpportunity["cta"] != null)
                            {
                                lBDCOpportunity.CTA = lOpportunity["cta"].ToString();
                            }

                            if (lOpportunity["description"] != null)
                            {
                                lBDCOpportunity.Description = lOpportunity["description"].ToString();
                            }

                            // The description is shown as plain text: both "<br>" and "<br/>"
                            // become carriage returns. Other spellings such as "<br />" and any
                            // other HTML are left as they are. Instructions and Title below get
                            // the same treatment.
                            if (!string.IsNullOrEmpty(lBDCOpportunity.Description))
                            {
                                if (lBDCOpportunity.Description.Contains("<br>"))
                                {
                                    lBDCOpportunity.Description = lBDCOpportunity.Description.Replace("<br>", "\r");
                                }
                                if (lBDCOpportunity.Description.Contains("<br/>"))
                                {
                                    lBDCOpportunity.Description = lBDCOpportunity.Description.Replace("<br/>", "\r");
                                }
                            }

                            // Destination API, implementation, opportunity_id and url are copied
                            // as the token's ToString. A string value comes through as raw text,
                            // but an object or array value would come through as JSON text.
                            if (lOpportunity["destination_api"] != null)
                            {
                                lBDCOpportunity.DestinationAPI = lOpportunity["destination_api"].ToString();
                            }

                            if (lOpportunity["implementation"] != null)
                            {
                                lBDCOpportunity.Implementation = lOpportunity["implementation"].ToString();
                            }

                            if (lOpportunity["instructions"] != null)
                            {
                                lBDCOpportunity.Instructions = lOpportunity["instructions"].ToString();
                            }
                            if (!string.IsNullOrEmpty(lBDCOpportunity.Instructions))
                            {
                                if (lBDCOpportunity.Instructions.Contains("<br>"))
                                {
                                    lBDCOpportunity.Instructions = lBDCOpportunity.Instructions.Replace("<br>", "\r");
                                }
                                if (lBDCOpportunity.Instructions.Contains("<br/>"))
                                {
                                    lBDCOpportunity.Instructions = lBDCOpportunity.Instructions.Replace("<br/>", "\r");
                                }
                            }

                            if (lOpportunity["opportunity_id"] != null)
                            {
                                lBDCOpportunity.OpportunityID = lOpportunity["opportunity_id"].ToString();
                            }

                            if (lOpportunity["title"] != null)
                            {
                                lBDCOpportunity.Title = lOpportunity["title"].ToString();
                            }
                            if (!string.IsNullOrEmpty(lBDCOpportunity.Title))
                            {
                                if (lBDCOpportunity.Title.Contains("<br>"))
                                {
                                    lBDCOpportunity.Title = lBDCOpportunity.Title.Replace("<br>", "\r");
                                }
                                if (lBDCOpportunity.Title.Contains("<br/>"))
                                {
                                    lBDCOpportunity.Title = lBDCOpportunity.Title.Replace("<br/>", "\r");
                                }
                            }
                            if (lOpportunity["url"] != null)
                            {
                                lBDCOpportunity.URL = lOpportunity["url"].ToString();
                            }

                            // Only VenueID is set from the caller. ChannelPropertyID is not filled
                            // here, although ImplementDismissOpportunity reads it to find the
                            // hotel code.
                            lBDCOpportunity.VenueID = pVenueID;
                            lOpportunities.Add(lBDCOpportunity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors, cast errors and request exceptions all land here. The list keeps
                // whatever items were added before the failure.
                SPMS2CRS.SdlDB.WriteLog(ex, pVenueID, SPMS2CRS.SdlDB.LogType.Inventory);
            }

            return lOpportunities;
        }

        /// <summary>
        /// Posts a single action for one opportunity to Booking.com. The action verb comes from
        /// pOpportunity.Action, so the same call covers implementing and dismissing. It returns
        /// true when the response parses as JSON and has no errors or an empty errors array.
        /// Otherwise it returns false with pMessage describing the cause. For an unexpected
        /// exception it returns false with pMessage left empty, and the exception is logged.
        /// </summary>
        public static bool ImplementDismissOpportunity(SPMS2CRS.BDCOpportunity pOpportunity, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                string lHotelCode = SPMS2CRS.ChannelProperty.GetChannelPropHotelCode(pOpportunity.ChannelPropertyID);
                // The hotel code is looked up through pOpportunity.ChannelPropertyID, so that
                // property must be set on the object passed in.
                if (string.IsNullOrEmpty(lHotelCode))
                {
                    pMessage = "Internal error: No Hotel code";
                    return false;
                }

                //{
                //  "actions": [
                //    {
                //      "opportunity_id": "...",
                //      "action": "dismiss"
                //    }
                //  ] }

                JObject lPostBody = new JObject();
                // Builds {"actions":[{"opportunity_id":..., "action":...}]}, one entry in the
                // actions array per call.
                JArray lActions = new JArray();
                JObject lAction = new JObject();
                lAction["opportunity_id"] = pOpportunity.OpportunityID;
                lAction["action"] = pOpportunity.Action;
                lActions.Add(lAction);
                lPostBody["actions"] = lActions;

                // The JSON is turned into text by the shared WEB2API helper, and that text is sent
                // as the POST body.
                string data = WEB2API.ConvertJsonToString(lPostBody);

                List<ExtraHeader> eh = new List<ExtraHeader>();
                eh.Add(new ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SPMS2CRS.SdlVenue(), (int)SPMS2CRS.SdlDB.ChannelID.BookingCom, true, lHotelCode)));

                RequestStruct rs = new RequestStruct();
                rs.ExtraHeaders = eh;
                rs.ChannelID = (int)SPMS2CRS.SdlDB.ChannelID.BookingCom;
                rs.HotelCode = lHotelCode;
                rs.LogType = SPMS2CRS.SdlDB.LogType.Inventory;
                rs.Method = "POST";
                rs.ContentType = "application/json";
                rs.VenueID = pOpportunity.VenueID;

                // Same URL as the GET in GetOpportunities. Only the method, content type and body
                // differ.
                rs.URL = mBookingComURL + "/opportunity-api/properties/" + lHotelCode + "/opportunities";

                rs.Data = data;

                string lResultStr = WEB2API.doWebRequest(rs);
                // An empty response counts as failure. Any success must come back as a JSON body.
                if (string.IsNullOrEmpty(lResultStr))
                {
                    pMessage = "Error sending request";
                    return false;
                }
                JObject lJsonObj = null;
                try
                {
                    // A response that isn't JSON is passed to the caller as the message exactly as
                    // received, so a plain-text error from the server reaches the user.
                    lJsonObj = JObject.Parse(lResultStr);
                }
                catch
                {
                    pMessage = lResultStr;
                    return false;
                }

                if (lJsonObj == null)
                {
                    pMessage = "Error sending request";
                    return false;
                }

                try
                {
                    // Each entry of a non-empty errors array is added to pMessage as its JSON
                    // text, one per line, and the call returns false. If errors is not an array,
                    // the cast throws, and the catch below reports a generic failure.
                    if (lJsonObj["errors"] != null)
                    {
                        JArray lJArray = (JArray)lJsonObj["errors"];
                        if (lJArray != null && lJArray.Count > 0)
                        {
                            // there is error
                            for (int lIndex = 0; lIndex < lJArray.Count; lIndex++)
                            {
                                if (!string.IsNullOrEmpty(pMessage))
                                {
                                    pMessage = pMessage + "\n";
                                }
                                pMessage = pMessage + lJArray[lIndex]?.ToString();
                            }
                            return false;
                        }
                    }
                }
                catch
                {
                    pMessage = "Error sending request";
                    return false;
                }
            }
            catch (Exception ex)
            {
                SPMS2CRS.SdlDB.WriteLog(ex, pOpportunity.VenueID, SPMS2CRS.SdlDB.LogType.Inventory);
                return false;
            }
            // Reached when no errors key exists or the errors array is empty. The response body is
            // not otherwise checked.
            return true;
        }
    }
}
