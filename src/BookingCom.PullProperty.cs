/*
 * Fetches one hotel's descriptive information from the channel with an OTA_HotelDescriptiveInfoRQ
 * POST and maps the reply into an SdlDB.PropertyInfoStruct for a venue. PullBDCHotel builds the
 * request body and sends it through WEB2API.doWebRequest with a Basic Authorization header. It
 * converts the XML reply into a JObject and walks fixed paths in it: hotel info, guest rooms with
 * their bed setups, restaurant, policies and fees, star rating, contacts, and standard phrases.
 * Lookup helpers of this partial class, such as getBDCLanguage, getRoomAmenity, getBedAmenities
 * and getCancelPolicySetup, turn the channel's codes into local values. Errors reported by the
 * channel, and exceptions raised during the request or the mapping, come back through the out
 * message rather than being thrown, and the caller still receives the structure with whatever had
 * been filled before the stop.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace WEB2API
{
    public partial class BookingCom
    {
        #region Pull Mapping

        /// <summary>
        /// Returns a PropertyInfoStruct whose collections are created before anything can fail.
        /// pMessage ends up empty when nothing went wrong. It holds the channel's error texts,
        /// joined by newlines, when the reply carries Errors, and an exception message when the
        /// request or the mapping throws. Every section of the reply is optional: a missing element
        /// leaves the matching field at its default, so a default value does not mean the channel
        /// sent it.
        /// </summary>
        public static SdlDB.PropertyInfoStruct PullBDCHotel(int pVenueID, string pHotelCode, out string pMessage)
        {
            // The out parameter is assigned before anything else, so every return path leaves it
            // defined, including the early error return and the catch. The empty string is the
            // success state that the later appends test against.
            pMessage = string.Empty;

            // The result and all its collections are built before the request, so the early error
            // return and the catch both hand back non-null lists that callers can enumerate
            // without checks.
            SdlDB.PropertyInfoStruct lReturn = new SdlDB.PropertyInfoStruct();
            lReturn.ChannelProperty = new ChannelProperty();
            lReturn.ChannelProperty.FacilitiesProvided = new List<string>();

            // Restaurant is created even when the hotel has none. HasRestaurant, set only when a
            // restaurant name arrives, is what tells the two cases apart.
            lReturn.Restaurant = new SdlRestaurant();
            lReturn.Rooms = new List<SdlRoomType>();
            lReturn.RoomRateSetups = new List<SdlRoomType.PolicySetup>();
            lReturn.FeePolicies = new List<SdlFeePolicies>();

            // Hotel code and channel are stamped before the network call, so even a failed pull
            // still records which hotel and channel it was for. VenueID, by contrast, is only set
            // at the end of the try block.
            lReturn.ChannelProperty.HotelCode = pHotelCode;
            lReturn.ChannelProperty.ChannelID = (int)SdlDB.ChannelID.BookingCom;


            try
            {
                StringBuilder lPostData = new StringBuilder();
                lPostData.Append("<OTA_HotelDescriptiveInfoRQ><HotelDescriptiveInfos>");
                // The request asks for the descriptive info of exactly one hotel, identified by
                // the code the caller passed in.
                lPostData.Append("<HotelDescriptiveInfo HotelCode=\"" + pHotelCode + "\"></HotelDescriptiveInfo>");
                lPostData.Append("</HotelDescriptiveInfos></OTA_HotelDescriptiveInfoRQ>");

                // Credentials come from getAuthentication for this channel and hotel code and are
                // sent as a Basic Authorization header. A new SdlVenue is passed here, not one
                // loaded for pVenueID.
                List<ExtraHeader> lHeaders = new List<ExtraHeader> { new ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SdlVenue(), (int)SdlDB.ChannelID.BookingCom, true, pHotelCode)) };
                // POSTs the XML body as text/xml to mHotelPullURL. The venue, hotel code, channel
                // and PMS log type travel with the request, and the reply comes back as one
                // string.
                string lResult = WEB2API.doWebRequest(new RequestStruct
                {
                    VenueID = pVenueID,
                    ExtraHeaders = lHeaders,
                    ChannelID = (int)SdlDB.ChannelID.BookingCom,
                    LogType = SdlDB.LogType.PMS,
                    HotelCode = pHotelCode,
                    Method = "POST",
                    URL = mHotelPullURL,
                    ContentType = "text/xml",
                    Data = lPostData.ToString()
                });

                // An empty or null reply skips all mapping. No message is set and VenueID is still
                // stamped below, so this case looks the same as a successful pull of a hotel with
                // no content.
                if (!string.IsNullOrEmpty(lResult))
                {
                    // From here on the reply is a JSON tree. XML attributes are read through keys
                    // starting with '@' and element text through '#text'. A repeated element can
                    // show up as an array and a lone one as an object, which is why several loops
                    // below accept either shape.
                    JObject lJsonParentObject = WEB2API.ConvertXMLToJson(lResult);

                    #region Check for errors

                    JToken lJsonErrors = null;
                    // When the reply has the OTA_HotelDescriptiveInfoRS root, the walk continues
                    // inside it. If that root is absent, Errors and every path below are looked up
                    // at the top of the converted tree instead.
                    if (lJsonParentObject["OTA_HotelDescriptiveInfoRS"] != null) lJsonParentObject = (JObject)lJsonParentObject["OTA_HotelDescriptiveInfoRS"];
                    if (lJsonParentObject["Errors"] != null) lJsonErrors = lJsonParentObject["Errors"];

                    JArray lErrorsArray = null;
                    if (lJsonErrors != null)
                    {
                        // Errors may already be an array. Otherwise its Error child is passed to
                        // getList, so the loop below always works on a JArray. An Errors element
                        // with no Error child leaves the array null, and mapping continues as if
                        // there were no errors.
                        if (lJsonErrors.Type == JTokenType.Array) lErrorsArray = (JArray)lJsonErrors;
                        else if (!lJsonErrors["Error"].IsNullOrEmpty())
                        {
                            lErrorsArray = getList(lJsonErrors["Error"]);
                        }
                    }

                    // Any error entry stops the mapping: the texts are collected and the result,
                    // holding only the hotel code and channel, is returned at once. This early
                    // return skips the VenueID assignment at the end.
                    if (lErrorsArray != null && lErrorsArray.Count > 0)
                    {
                        foreach (JObject lResultError in lErrorsArray)
                        {
                            // Only entries with a non-empty ShortText contribute. Two errors with
                            // texts A and B give A, a newline, then B. An error array whose
                            // entries all lack ShortText still returns early, but leaves pMessage
                            // empty.
                            if (!lResultError["@ShortText"].IsNullOrEmpty() && !string.IsNullOrEmpty(lResultError["@ShortText"].ToString()))
                            {
                                if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                                pMessage += lResultError["@ShortText"].ToString();
                            }
                        }

                        return lReturn;
                    }

                    #endregion

                    // Every mapping step hangs off a single HotelDescriptiveContent object,
                    // indexed by name at each level. An exception raised anywhere on these paths
                    // lands in the catch, and the fields filled so far are kept.
                    if (lJsonParentObject["HotelDescriptiveContents"] != null && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"] != null)
                    {
                        if (lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["@HotelName"] != null)
                        {
                            lReturn.ChannelProperty.PropertyName = lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["@HotelName"].ToString();
                        }
                        // HotelInfo carries the room count, category, languages, position, hotel
                        // services and the transfer route. Each part is checked separately, so a
                        // missing one does not block the others.
                        if (lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"] != null)
                        {
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"].IsNullOrEmpty())
                            {
                                // The property-level room count comes from the GuestRoomInfo
                                // Quantity attribute, cast straight to int. A non-numeric value
                                // throws and is handled by the catch.
                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"]["GuestRoomInfo"].IsNullOrEmpty()
                                    && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"]["GuestRoomInfo"]["@Quantity"].IsNullOrEmpty())
                                    lReturn.ChannelProperty.Rooms = (int)lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"]["GuestRoomInfo"]["@Quantity"];

                                // The HotelCategory Code is cast to int and translated by
                                // getPropertyType into the local VenueType.
                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"]["HotelCategory"].IsNullOrEmpty()
                                    && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"]["HotelCategory"]["@Code"].IsNullOrEmpty())
                                    lReturn.ChannelProperty.VenueType = getPropertyType((int)lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["CategoryCodes"]["HotelCategory"]["@Code"]);

                            }
                            // LanguagesSpoken is reset only when a Language list arrives. Each
                            // code that getBDCLanguage resolves is then appended, with " , "
                            // between entries, so codes resolving to X and Y give "X , Y". Codes
                            // with no match are skipped and add no separator.
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Languages"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Languages"]["Language"].IsNullOrEmpty())
                            {
                                lReturn.ChannelProperty.LanguagesSpoken = "";
                                foreach (JToken lLanguage in lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Languages"]["Language"].Children().ToList())
                                {
                                    JToken lLanguageCode = getToken(lLanguage);
                                    if (lLanguageCode != null && !lLanguageCode["@LanguageCode"].IsNullOrEmpty())
                                    {
                                        string lLanguageString = getBDCLanguage(lLanguageCode["@LanguageCode"].ToString());
                                        if (!string.IsNullOrEmpty(lLanguageString))
                                        {
                                            if (!string.IsNullOrEmpty(lReturn.ChannelProperty.LanguagesSpoken)) lReturn.ChannelProperty.LanguagesSpoken += " , ";
                                            lReturn.ChannelProperty.LanguagesSpoken += lLanguageString;
                                        }
                                    }
                                }
                            }
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Position"].IsNullOrEmpty())
                            {
                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Position"]["@Longitude"].IsNullOrEmpty())
                                {
                                    // Coordinates are parsed with the "en" culture so that a '.'
                                    // decimal point works whatever the server culture is. "-33.92"
                                    // gives -33.92 even where ',' is the local decimal separator.
                                    lReturn.ChannelProperty.Longitude = Convert.ToDouble(lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Position"]["@Longitude"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                }
                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Position"]["@Latitude"].IsNullOrEmpty())
                                {
                                    lReturn.ChannelProperty.Latitude = Convert.ToDouble(lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Position"]["@Latitude"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                }
                            }

                            // The loop walks the children of Services, steps down into Service
                            // when it is present, and wraps a lone entry in a new JArray so that
                            // one service and many take the same path.
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Services"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Services"]["Service"].IsNullOrEmpty())
                            {
                                foreach (JToken lService in lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["Services"].Children().ToList())
                                {
                                    // getToken reduces each child to the token checked for a
                                    // Service member. When there is none, that token itself is
                                    // treated as the service entry.
                                    JToken lService2 = getToken(lService);
                                    if (!lService2["Service"].IsNullOrEmpty()) lService2 = lService2["Service"];

                                    JArray lServices = new JArray();
                                    if (lService2.Type == JTokenType.Array) lServices = (JArray)lService2;
                                    else lServices.Add(lService2);

                                    foreach (JObject lListedService in lServices)
                                    {
                                        if (!lListedService["@Code"].IsNullOrEmpty())
                                        {
                                            // Each service code goes through getBDCLanguage and,
                                            // only when that yields text, through getHotelAmenity
                                            // before being stored.
                                            string lServiceString = getBDCLanguage(lListedService["@Code"].ToString());
                                            if (!string.IsNullOrEmpty(lServiceString))
                                            {
                                                // Hotel service entries are added without a
                                                // duplicate check. Only the room amenity step
                                                // further down skips names already present in
                                                // FacilitiesProvided.
                                                lReturn.ChannelProperty.FacilitiesProvided.Add(getHotelAmenity(lServiceString));
                                            }
                                        }
                                    }
                                }
                            }

                            // The transfer route is read only when the whole chain down to Route
                            // exists. Each level is indexed as one object, so a single relative
                            // position and transportation are used.
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"].IsNullOrEmpty()
                                && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"]["RelativePosition"].IsNullOrEmpty()
                                && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"]["RelativePosition"]["Transportations"].IsNullOrEmpty()
                                && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"]["RelativePosition"]["Transportations"]["Transportation"].IsNullOrEmpty()
                                && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"]["RelativePosition"]["Transportations"]["Transportation"]["TPA_Extensions"].IsNullOrEmpty()
                                && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"]["RelativePosition"]["Transportations"]["Transportation"]["TPA_Extensions"]["Route"].IsNullOrEmpty())
                            {
                                // Route is cast to JObject. Leg, JourneyTime and Price are then
                                // read from it independently, so any of them may be absent without
                                // affecting the others.
                                JObject lRoute = (JObject)lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["HotelInfo"]["RelativePositions"]["RelativePosition"]["Transportations"]["Transportation"]["TPA_Extensions"]["Route"];
                                if (!lRoute["Leg"].IsNullOrEmpty())
                                {
                                    // AirportCode is set only when the leg starts at a point whose
                                    // Type is "airport" in any letter case, such as "Airport" or
                                    // "AIRPORT". Other start types leave it unset.
                                    if (!lRoute["Leg"]["Start"].IsNullOrEmpty()
                                        && !lRoute["Leg"]["Start"]["@Type"].IsNullOrEmpty()
                                        && !lRoute["Leg"]["Start"]["@Code"].IsNullOrEmpty()
                                        && lRoute["Leg"]["Start"]["@Type"].ToString().ToLower() == "airport")
                                    {
                                        lReturn.ChannelProperty.AirportCode = lRoute["Leg"]["Start"]["@Code"].ToString();
                                    }
                                    if (!lRoute["Leg"]["TransportType"].IsNullOrEmpty() && !lRoute["Leg"]["TransportType"]["@Code"].IsNullOrEmpty())
                                    {
                                        // The leg's TransportType code is stored after translation
                                        // by getTransportType.
                                        lReturn.ChannelProperty.TransportType = getTransportType(lRoute["Leg"]["TransportType"]["@Code"].ToString());
                                    }
                                    if (!lRoute["Leg"]["Departure"].IsNullOrEmpty() && !lRoute["Leg"]["Departure"]["@UponArrangement"].IsNullOrEmpty())
                                    {
                                        // TransportArranged is true only for the exact string "1".
                                        // "0", "true" or any other text yields false.
                                        lReturn.ChannelProperty.TransportArranged = lRoute["Leg"]["Departure"]["@UponArrangement"].ToString() == "1";
                                    }
                                }

                                if (!lRoute["JourneyTime"].IsNullOrEmpty() && !lRoute["JourneyTime"]["@Minutes"].IsNullOrEmpty())
                                {
                                    // JourneyTime is kept as the raw minutes string and is not
                                    // converted to a number.
                                    lReturn.ChannelProperty.JourneyTime = lRoute["JourneyTime"]["@Minutes"].ToString();
                                }

                                if (!lRoute["Price"].IsNullOrEmpty() && !lRoute["Price"]["@Amount"].IsNullOrEmpty())
                                {
                                    // The Price Amount is parsed with the "en" culture, so "25.50"
                                    // gives 25.50. Text in another number format throws and ends
                                    // the pull in the catch.
                                    lReturn.ChannelProperty.TransportPrice = Convert.ToDecimal(lRoute["Price"]["@Amount"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                }
                            }
                        }

                        #region Rooms Pax, bed types and facilities

                        // FacilityInfo holds both the guest rooms and the restaurant, so its
                        // absence skips both sections.
                        if (lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"] != null)
                        {
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["GuestRooms"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["GuestRooms"]["GuestRoom"].IsNullOrEmpty())
                            {
                                // All members of BDCRoomTypeCodes are fetched once, outside the
                                // room loops, so that each room's RoomTypeName can be matched
                                // against the member names.
                                var lBDCRoomTypeCodes = (SdlDB.BDCRoomTypeCodes[])Enum.GetValues(typeof(SdlDB.BDCRoomTypeCodes));
                                // Each child of GuestRooms is handed to getArray together with the
                                // element name, and every token it returns is treated as one room.
                                foreach (JToken lGuestRooms in lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["GuestRooms"].Children().ToList())
                                {
                                    foreach (JToken lGuestRoom in getArray(lGuestRooms, "GuestRoom"))
                                    {
                                        //Grab Rooms
                                        if (!lGuestRoom["@Active"].IsNullOrEmpty() && lGuestRoom["@Active"].ToString() == "1")
                                        {
                                            // Only rooms whose Active attribute is exactly "1"
                                            // reach this point. Inactive rooms, and rooms missing
                                            // the attribute, are left out of Rooms entirely.
                                            SdlRoomType lRoom = new SdlRoomType();

                                            if (!lGuestRoom["@ID"].IsNullOrEmpty()) lRoom.BookingComRoomCode = lGuestRoom["@ID"].ToString();
                                            if (!lGuestRoom["DescriptiveText"].IsNullOrEmpty()) lRoom.BookingComName = lGuestRoom["DescriptiveText"].ToString();
                                            // MaxOccupancy must parse as a 16-bit integer. A
                                            // non-numeric or out-of-range value, such as "40000",
                                            // is ignored and MaxPax keeps its default instead of
                                            // throwing.
                                            if (!lGuestRoom["@MaxOccupancy"].IsNullOrEmpty() && Int16.TryParse(lGuestRoom["@MaxOccupancy"].ToString(), out short lMax))
                                            {
                                                lRoom.MaxPax = lMax;
                                            }
                                            // SizeMeasurement is parsed with NumberStyles.Number
                                            // under "en", which allows a thousands separator and a
                                            // '.' decimal point: "1,250.5" gives 1250.5. A value
                                            // that fails to parse leaves FloorSize unchanged.
                                            if (!lGuestRoom["@SizeMeasurement"].IsNullOrEmpty() && decimal.TryParse(lGuestRoom["@SizeMeasurement"].ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.GetCultureInfo("en"), out decimal lFloorSize))
                                            {
                                                lRoom.FloorSize = (double)lFloorSize;
                                            }
                                            // Smoking is true only when NonSmoking is present and
                                            // exactly "0". A missing attribute therefore makes the
                                            // room non-smoking.
                                            lRoom.Smoking = !lGuestRoom["@NonSmoking"].IsNullOrEmpty() && lGuestRoom["@NonSmoking"].ToString() == "0";


                                            // A single Amenity arrives as an object and is wrapped
                                            // in a one-item list, while an array contributes its
                                            // elements. Any other token with no children yields an
                                            // empty list and no facilities.
                                            if (!lGuestRoom["Amenity"].IsNullOrEmpty())
                                            {
                                                JToken lTKListAmenity = lGuestRoom["Amenity"];
                                                List<JToken> lListAmenity = new List<JToken>();

                                                if (lTKListAmenity.Type == JTokenType.Object)
                                                {
                                                    lListAmenity.Add(lTKListAmenity);
                                                }
                                                else
                                                {
                                                    if (lTKListAmenity.Children<JToken>().Count() > 0)
                                                    {
                                                        lListAmenity = lTKListAmenity.Children<JToken>().ToList();
                                                    }
                                                }

                                                foreach (JToken lAmenity in lListAmenity)
                                                {
                                                    // Convert.ToInt32 on a missing RoomAmenityCode,
                                                    // which is a null token, yields 0. The name lookup
                                                    // still runs for "0", but the room facility below is
                                                    // skipped because only positive IDs are stored.
                                                    Int32 bookingComFacilityID = Convert.ToInt32(lAmenity["@RoomAmenityCode"]);
                                                    String facilityName = getRoomAmenity(bookingComFacilityID.ToString());
                                                    if (!String.IsNullOrEmpty(facilityName))
                                                    {
                                                        // A resolved amenity name is added to the
                                                        // property-wide FacilitiesProvided only if it is not
                                                        // already there, so two rooms sharing an amenity
                                                        // list it once.
                                                        if (SdlDB.ListIsNullOrEmpty(lReturn.ChannelProperty.FacilitiesProvided) || !lReturn.ChannelProperty.FacilitiesProvided.Contains(facilityName))
                                                            lReturn.ChannelProperty.FacilitiesProvided.Add(facilityName);
                                                    }

                                                    // Each room keeps at most one facility per channel
                                                    // ID. Its Description is the resolved name, which
                                                    // may be empty when getRoomAmenity finds no match,
                                                    // yet the facility is still stored.
                                                    if (bookingComFacilityID > 0)
                                                    {
                                                        if (SdlDB.ListIsNullOrEmpty(lRoom.Facilities) || !lRoom.Facilities.Any(A => A.BookingComFacilityID == bookingComFacilityID))
                                                        {
                                                            SdlRoomType.RoomTypeFacility lFacility = new SdlRoomType.RoomTypeFacility();
                                                            lFacility.BookingComFacilityID = bookingComFacilityID;
                                                            lFacility.Description = facilityName;
                                                            lRoom.Facilities.Add(lFacility);
                                                        }
                                                    }
                                                }
                                            }

                                            // The room type is matched by an exact, case-sensitive
                                            // comparison of RoomTypeName against enum member
                                            // names. A name that matches nothing leaves
                                            // BookingComRoomTypeID unset.
                                            if (!lGuestRoom["@RoomTypeName"].IsNullOrEmpty())
                                            {
                                                String lRoomTypeString = lGuestRoom["@RoomTypeName"].ToString();
                                                for (int i = 0; i < lBDCRoomTypeCodes.Length; i++)
                                                {
                                                    if (lBDCRoomTypeCodes[i].ToString() == lRoomTypeString)
                                                    {
                                                        // The enum member's numeric value is stored, and the
                                                        // break keeps the first member whose name matches.
                                                        lRoom.BookingComRoomTypeID = (int)lBDCRoomTypeCodes[i];
                                                        break;
                                                    }
                                                }
                                            }

                                            // SubRooms describe the bed layout. Every sub-room
                                            // with a RoomType gets a running number, so Bedroom,
                                            // Bathroom and LivingRoom entries in that order are
                                            // numbered "1", "2" and "3". Entries without a
                                            // RoomType are skipped and do not advance the count.
                                            if (!lGuestRoom["TPA_Extensions"].IsNullOrEmpty() && !lGuestRoom["TPA_Extensions"]["SubRooms"].IsNullOrEmpty() && !lGuestRoom["TPA_Extensions"]["SubRooms"]["SubRoom"].IsNullOrEmpty())
                                            {
                                                foreach (JToken lsubrooms in lGuestRoom["TPA_Extensions"]["SubRooms"].Children().ToList())
                                                {
                                                    JArray lSubRoomsarray = getArray(lsubrooms, "SubRoom");

                                                    // The counter restarts for each child of SubRooms,
                                                    // so numbering runs per child rather than across the
                                                    // whole room.
                                                    int lSubRoomNoIncrement = 0;
                                                    foreach (JToken lSubRoom in lSubRoomsarray)
                                                    {
                                                        if (!lSubRoom["@RoomType"].IsNullOrEmpty())
                                                        {
                                                            // The counter advances before the setup is built, so
                                                            // the first typed sub-room is numbered "1" and
                                                            // bathrooms take a number like any other sub-room.
                                                            lSubRoomNoIncrement++;
                                                            SdlRoomType.RoomTypeBedSetup lBedSetup = new SdlRoomType.RoomTypeBedSetup();
                                                            lBedSetup.SubRoomType = lSubRoom["@RoomType"].ToString();

                                                            // A bathroom yields exactly one setup, whose
                                                            // Quantity comes from its Number attribute. Bed
                                                            // amenities, PrivateBathroom and MaxGuests are not
                                                            // read for bathrooms.
                                                            if (lBedSetup.SubRoomType == "Bathroom")
                                                            {
                                                                if (!lSubRoom["@Number"].IsNullOrEmpty())
                                                                {
                                                                    // Convert.ToInt32 converts the Number token's text,
                                                                    // so "2" gives a Quantity of 2. A non-numeric value
                                                                    // throws into the catch.
                                                                    lBedSetup.Quantity = Convert.ToInt32(lSubRoom["@Number"]);
                                                                }

                                                                lBedSetup.SubRoomNo = lSubRoomNoIncrement.ToString();

                                                                lRoom.BedSetups.Add(SdlDB.DeepCopy(lBedSetup));
                                                            }
                                                            else
                                                            {
                                                                // PrivateBathroom goes through binaryToBool and is
                                                                // set on the base setup, so every bed entry built
                                                                // from it below inherits the flag.
                                                                if (!lSubRoom["@PrivateBathroom"].IsNullOrEmpty()) lBedSetup.PrivateBathroom = binaryToBool(lSubRoom["@PrivateBathroom"].ToString());

                                                                // MaxGuests is used only when the sub-room lists no
                                                                // amenities. With amenities, Pax comes from the bed
                                                                // type instead.
                                                                int lMaxGuest = 0;
                                                                if (!lSubRoom["@MaxGuests"].IsNullOrEmpty()) lMaxGuest = Convert.ToInt32(lSubRoom["@MaxGuests"]);

                                                                if (!lSubRoom["Amenities"].IsNullOrEmpty() && !lSubRoom["Amenities"]["Amenity"].IsNullOrEmpty())
                                                                {
                                                                    foreach (JToken lAmenities in lSubRoom["Amenities"].Children().ToList())
                                                                    {
                                                                        // Each child of Amenities starts from SdlDB.DeepCopy
                                                                        // of the base setup, which carries SubRoomType and
                                                                        // PrivateBathroom into that child's bed entries.
                                                                        var lBedSetup2 = SdlDB.DeepCopy(lBedSetup);

                                                                        // lBedSetup2 is reused for every Amenity in this
                                                                        // inner loop, so a field that a later amenity does
                                                                        // not supply keeps the earlier amenity's value. For
                                                                        // example, a second amenity without Value keeps the
                                                                        // first one's Quantity. One bed setup is added per
                                                                        // amenity.
                                                                        foreach (JToken lAmenity in getArray(lAmenities, "Amenity"))
                                                                        {
                                                                            if (!lAmenity["@AmenityCode"].IsNullOrEmpty())
                                                                            {
                                                                                lBedSetup2.Description = getBedAmenities(lAmenity["@AmenityCode"].ToString());
                                                                            }

                                                                            if (!lAmenity["@Value"].IsNullOrEmpty()) lBedSetup2.Quantity = Convert.ToInt32(lAmenity["@Value"]);

                                                                            // Pax is derived from the bed description by
                                                                            // getBedMaxPax, so it follows the bed type and not
                                                                            // the sub-room's MaxGuests.
                                                                            lBedSetup2.Pax = getBedMaxPax(lBedSetup2.Description);
                                                                            lBedSetup2.SubRoomNo = lSubRoomNoIncrement.ToString();


                                                                            // The entry is added through SdlDB.DeepCopy of
                                                                            // lBedSetup2 as it stands after this amenity has
                                                                            // been applied.
                                                                            lRoom.BedSetups.Add(SdlDB.DeepCopy(lBedSetup2));
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Without amenities, the sub-room becomes one setup
                                                                    // whose Pax is MaxGuests, or 0 when that attribute
                                                                    // is missing.
                                                                    lBedSetup.Pax = lMaxGuest;

                                                                    lBedSetup.SubRoomNo = lSubRoomNoIncrement.ToString();
                                                                    lRoom.BedSetups.Add(SdlDB.DeepCopy(lBedSetup));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Every active room is added, even one that yielded no
                                            // ID, name, facilities or bed setups.
                                            lReturn.Rooms.Add(lRoom);
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Restaurant Mapping

                            // Restaurant is indexed as a single object, so only one restaurant is
                            // mapped. HasRestaurant and the restaurant's VenueID are set only when
                            // a RestaurantName is present, but cuisines and hours are still read
                            // without one.
                            if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"].IsNullOrEmpty())
                            {
                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["@RestaurantName"].IsNullOrEmpty())
                                {
                                    lReturn.ChannelProperty.HasRestaurant = true;
                                    lReturn.Restaurant.VenueID = pVenueID;
                                    lReturn.Restaurant.Name = lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["@RestaurantName"].ToString();
                                }

                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["CuisineCodes"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["CuisineCodes"]["CuisineCode"].IsNullOrEmpty())
                                {
                                    // CuisinesProvided is replaced by a new list. Every
                                    // CuisineCode entry adds one item, the result of getCuisine on
                                    // its Code, in the order received and with no duplicate or
                                    // empty check.
                                    lReturn.Restaurant.CuisinesProvided = new ArrayList();
                                    foreach (JObject lCuisine in getList(lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["CuisineCodes"]["CuisineCode"]))
                                    {
                                        lReturn.Restaurant.CuisinesProvided.Add(getCuisine(lCuisine["@Code"].ToString()));
                                    }
                                }

                                // Opening hours come from one OperationTime: its Start and End are
                                // copied onto each weekday flagged "1". With Start "07:00", End
                                // "22:00", Mon "1" and Sat "0", Monday gets 07:00 to 22:00 and
                                // Saturday is left as it was.
                                if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"].IsNullOrEmpty()
                                    && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"].IsNullOrEmpty()
                                    && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"].IsNullOrEmpty()
                                    && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"].IsNullOrEmpty())
                                {
                                    // If Start or End is missing, the empty string remains and is
                                    // still written to the flagged days.
                                    String lHoursFrom = string.Empty;
                                    String lHoursTo = string.Empty;

                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Start"].IsNullOrEmpty()) lHoursFrom = lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Start"].ToString();
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@End"].IsNullOrEmpty()) lHoursTo = lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@End"].ToString();

                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Mon"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Mon"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.MonHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.MonHoursTo = lHoursTo;
                                    }
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Tue"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Tue"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.TueHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.TueHoursTo = lHoursTo;
                                    }
                                    // The Wednesday and Thursday flags are read from the
                                    // attributes "@Weds" and "@Thur", matched exactly as written,
                                    // unlike the three-letter keys used for the other days.
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Weds"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Weds"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.WedHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.WedHoursTo = lHoursTo;
                                    }
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Thur"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Thur"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.ThurHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.ThurHoursTo = lHoursTo;
                                    }
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Fri"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Fri"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.FriHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.FriHoursTo = lHoursTo;
                                    }
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Sat"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Sat"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.SatHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.SatHoursTo = lHoursTo;
                                    }
                                    if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Sun"].IsNullOrEmpty() && lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["FacilityInfo"]["Restaurants"]["Restaurant"]["OperationSchedules"]["OperationSchedule"]["OperationTimes"]["OperationTime"]["@Sun"].ToString() == "1")
                                    {
                                        lReturn.Restaurant.SunHoursFrom = lHoursFrom;
                                        lReturn.Restaurant.SunHoursTo = lHoursTo;
                                    }
                                }
                            }
                            #endregion
                        }

                        #region Policy Mapping

                        // Policy is cast to a single JObject. Check-in and check-out times, pets,
                        // cancellation and fee policies are all read from that one object.
                        if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["Policies"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["Policies"]["Policy"].IsNullOrEmpty())
                        {
                            JObject lPolicies = (JObject)lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["Policies"]["Policy"];

                            if (!lPolicies["PolicyInfo"].IsNullOrEmpty())
                            {
                                // Check-in and check-out times are copied as raw strings into
                                // TimeArrive and TimeDepart, without parsing.
                                if (!lPolicies["PolicyInfo"]["@CheckInTime"].IsNullOrEmpty())
                                    lReturn.ChannelProperty.TimeArrive = lPolicies["PolicyInfo"]["@CheckInTime"].ToString();
                                if (!lPolicies["PolicyInfo"]["@CheckOutTime"].IsNullOrEmpty())
                                    lReturn.ChannelProperty.TimeDepart = lPolicies["PolicyInfo"]["@CheckOutTime"].ToString();
                            }

                            // PetsPolicy packs the allowed code and the fee into one string
                            // separated by '@'. Code C with NonRefundableFee 15 becomes "C@15",
                            // and without a fee it becomes "C@free", so the part after '@' is
                            // always present.
                            if (!lPolicies["PetsPolicies"].IsNullOrEmpty() && !lPolicies["PetsPolicies"]["@PetsAllowedCode"].IsNullOrEmpty())
                            {
                                lReturn.ChannelProperty.PetsPolicy = lPolicies["PetsPolicies"]["@PetsAllowedCode"].ToString();

                                if (!lPolicies["PetsPolicies"]["PetsPolicy"].IsNullOrEmpty() && !lPolicies["PetsPolicies"]["PetsPolicy"]["@NonRefundableFee"].IsNullOrEmpty())
                                {
                                    lReturn.ChannelProperty.PetsPolicy += "@" + lPolicies["PetsPolicies"]["PetsPolicy"]["@NonRefundableFee"].ToString();
                                }
                                else
                                {
                                    lReturn.ChannelProperty.PetsPolicy += "@free";
                                }
                            }



                            // Each cancel penalty's PolicyCode is turned into a PolicySetup by
                            // getCancelPolicySetup. Setups with an empty CancelChargeBefore are
                            // dropped, so codes that map to nothing add no entry to
                            // RoomRateSetups.
                            if (!lPolicies["CancelPolicy"].IsNullOrEmpty() && !lPolicies["CancelPolicy"]["CancelPenalty"].IsNullOrEmpty())
                            {
                                foreach (JToken lCancelPenalty in lPolicies["CancelPolicy"]["CancelPenalty"].Children().ToList())
                                {
                                    JObject lInnerCancelPenalty = (JObject)getToken(lCancelPenalty);

                                    if (!lInnerCancelPenalty["@PolicyCode"].IsNullOrEmpty())
                                    {
                                        SdlRoomType.PolicySetup lCancelPolicy = getCancelPolicySetup(lInnerCancelPenalty["@PolicyCode"].ToString());
                                        if (!String.IsNullOrEmpty(lCancelPolicy.CancelChargeBefore))
                                        {
                                            lReturn.RoomRateSetups.Add(lCancelPolicy);
                                        }
                                    }
                                }
                            }

                            #region Fee Policies
                            if (!lPolicies["FeePolicies"].IsNullOrEmpty()
                                && !lPolicies["FeePolicies"]["FeePolicy"].IsNullOrEmpty())
                            {
                                // Every FeePolicy becomes one SdlFeePolicies entry even when its
                                // attributes are missing, so fields that were not sent keep their
                                // defaults.
                                foreach (JToken lFeePolicy in getList(lPolicies["FeePolicies"]["FeePolicy"]))
                                {
                                    JToken lFeePolicyItem = getToken(lFeePolicy);

                                    SdlFeePolicies lFeePolicyItemClass = new SdlFeePolicies();
                                    if (!lFeePolicyItem["@Code"].IsNullOrEmpty())
                                    {
                                        // Code is cast from the token to int. The values 5035 and
                                        // 5036 are checked further down to pick an extension.
                                        lFeePolicyItemClass.Code = (int)lFeePolicyItem["@Code"];
                                    }
                                    if (!lFeePolicyItem["@Amount"].IsNullOrEmpty())
                                    {
                                        lFeePolicyItemClass.Amount = Convert.ToDecimal(lFeePolicyItem["@Amount"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                    }
                                    // Amount is read first and then scaled by DecimalPlaces, so
                                    // the order of these two steps matters. Amount "1500" with
                                    // DecimalPlaces "2" gives 1500 / 10^2 = 15. Without
                                    // DecimalPlaces the amount stays as sent, and with
                                    // DecimalPlaces but no Amount the result is 0.
                                    if (!lFeePolicyItem["@DecimalPlaces"].IsNullOrEmpty())
                                    {
                                        int lDecimalPlaces = Convert.ToInt32(lFeePolicyItem["@DecimalPlaces"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                        lFeePolicyItemClass.Amount = lFeePolicyItemClass.Amount / (Decimal)Math.Pow(10, lDecimalPlaces);
                                    }
                                    if (!lFeePolicyItem["@Type"].IsNullOrEmpty())
                                    {
                                        lFeePolicyItemClass.Type = lFeePolicyItem["@Type"].ToString();
                                    }
                                    // Condition is read only for policies whose Type is exactly
                                    // "Conditional". For any other type, a Conditions extension is
                                    // ignored.
                                    if (lFeePolicyItemClass.Type == "Conditional")
                                    {
                                        if (!lFeePolicyItem["TPA_Extensions"].IsNullOrEmpty()
                                            && !lFeePolicyItem["TPA_Extensions"]["Conditions"].IsNullOrEmpty()
                                            && !lFeePolicyItem["TPA_Extensions"]["Conditions"]["Condition"].IsNullOrEmpty()
                                            && !lFeePolicyItem["TPA_Extensions"]["Conditions"]["Condition"]["@Type"].IsNullOrEmpty())
                                        {
                                            lFeePolicyItemClass.Condition = lFeePolicyItem["TPA_Extensions"]["Conditions"]["Condition"]["@Type"].ToString();
                                        }
                                    }
                                    if (!lFeePolicyItem["@ChargeFrequency"].IsNullOrEmpty())
                                    {
                                        // ChargeFrequency is stored after translation by
                                        // getChargeFrequency.
                                        lFeePolicyItemClass.ChargeFrequency = getChargeFrequency(lFeePolicyItem["@ChargeFrequency"].ToString());
                                    }
                                    // Two codes get extra detail from TPA_Extensions: 5035 reads
                                    // InternetFeePolicy and 5036 reads ParkingFeePolicy. Both fill
                                    // PolicyType and Coverage, and parking also fills Reserve.
                                    // Other codes keep only the common fields.
                                    if (lFeePolicyItemClass.Code == 5035)
                                    {
                                        if (!lFeePolicyItem["TPA_Extensions"].IsNullOrEmpty()
                                            && !lFeePolicyItem["TPA_Extensions"]["InternetFeePolicy"].IsNullOrEmpty())
                                        {
                                            if (!lFeePolicyItem["TPA_Extensions"]["InternetFeePolicy"]["@InternetType"].IsNullOrEmpty())
                                            {
                                                lFeePolicyItemClass.PolicyType = lFeePolicyItem["TPA_Extensions"]["InternetFeePolicy"]["@InternetType"].ToString();
                                            }
                                            if (!lFeePolicyItem["TPA_Extensions"]["InternetFeePolicy"]["@InternetCoverage"].IsNullOrEmpty())
                                            {
                                                lFeePolicyItemClass.Coverage = lFeePolicyItem["TPA_Extensions"]["InternetFeePolicy"]["@InternetCoverage"].ToString();
                                            }
                                        }
                                    }
                                    else if (lFeePolicyItemClass.Code == 5036)
                                    {
                                        if (!lFeePolicyItem["TPA_Extensions"].IsNullOrEmpty()
                                            && !lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"].IsNullOrEmpty())
                                        {
                                            if (!lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"]["@ParkingType"].IsNullOrEmpty())
                                            {
                                                lFeePolicyItemClass.PolicyType = lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"]["@ParkingType"].ToString();
                                            }
                                            if (!lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"]["@ParkingProperty"].IsNullOrEmpty())
                                            {
                                                lFeePolicyItemClass.Coverage = lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"]["@ParkingProperty"].ToString();
                                            }
                                            if (!lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"]["@ParkingReservation"].IsNullOrEmpty())
                                            {
                                                lFeePolicyItemClass.Reserve = lFeePolicyItem["TPA_Extensions"]["ParkingFeePolicy"]["@ParkingReservation"].ToString();
                                            }
                                        }
                                    }

                                    lReturn.FeePolicies.Add(lFeePolicyItemClass);
                                }
                            }
                            #endregion

                        }
                        #endregion

                        // Star grading comes from the award Rating and is floored before the int
                        // cast, so "3.5" gives 3 and "4" gives 4. Only a single Award object is
                        // read.
                        if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["AffiliationInfo"].IsNullOrEmpty()
                            && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["AffiliationInfo"]["Awards"].IsNullOrEmpty()
                            && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["AffiliationInfo"]["Awards"]["Award"].IsNullOrEmpty()
                            && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["AffiliationInfo"]["Awards"]["Award"]["@Rating"].IsNullOrEmpty())
                        {
                            Decimal lStarGrading = Convert.ToDecimal(lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["AffiliationInfo"]["Awards"]["Award"]["@Rating"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                            lStarGrading = Math.Floor(lStarGrading);
                            lReturn.ChannelProperty.StarGrading = (int)lStarGrading;
                        }

                        // Contacts come from every child of ContactInfos. Only PhysicalLocation
                        // and invoices profiles are used: they fill the physical and postal
                        // address fields respectively, and either kind may set admin names, email
                        // and phones.
                        if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["ContactInfos"].IsNullOrEmpty() && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["ContactInfos"]["ContactInfo"].IsNullOrEmpty())
                        {


                            foreach (JToken lContactInfos in lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["ContactInfos"].Children().ToList())
                            {
                                // Each child of ContactInfos is passed to getToken, its
                                // ContactInfo member is passed to getList, and every resulting
                                // entry is checked for a profile type.
                                foreach (JToken lContactInfo in getList(getToken(lContactInfos)["ContactInfo"]))
                                {
                                    if (!lContactInfo["@ContactProfileType"].IsNullOrEmpty())
                                    {
                                        String lstype = lContactInfo["@ContactProfileType"].ToString();
                                        if (lstype == "PhysicalLocation" || lstype == "invoices")
                                        {
                                            // lIsPhysical decides which set of address fields this
                                            // contact fills.
                                            Boolean lIsPhysical = (lstype == "PhysicalLocation");

                                            if (!lContactInfo["Names"].IsNullOrEmpty() && !lContactInfo["Names"]["Name"].IsNullOrEmpty())
                                            {
                                                String lName = String.Empty;

                                                // The name is taken from the element text first, and
                                                // from GivenName only when there is no text.
                                                if (!lContactInfo["Names"]["Name"]["#text"].IsNullOrEmpty()) lName = lContactInfo["Names"]["Name"]["#text"].ToString();
                                                else if (!lContactInfo["Names"]["Name"]["GivenName"].IsNullOrEmpty()) lName = lContactInfo["Names"]["Name"]["GivenName"].ToString();

                                                // A name containing a space is split on single
                                                // spaces. The first word becomes AdminFirstname and
                                                // the rest, rejoined with spaces, becomes
                                                // AdminLastname, so "A B C" gives "A" and "B C".
                                                // Each such name overwrites what an earlier contact
                                                // set.
                                                if (!String.IsNullOrEmpty(lName) && lName.Contains(" "))
                                                {
                                                    String[] arrName = lName.Split(' ');

                                                    if (arrName != null && arrName.Length > 1)
                                                    {
                                                        lReturn.ChannelProperty.AdminFirstname = arrName[0];
                                                        lReturn.ChannelProperty.AdminLastname = string.Empty;
                                                        for (int i = 1; i < arrName.Length; i++)
                                                        {
                                                            if (i != 1) lReturn.ChannelProperty.AdminLastname += " ";
                                                            lReturn.ChannelProperty.AdminLastname += arrName[i];
                                                        }
                                                    }
                                                }

                                                // A name without a space fills AdminFirstname only
                                                // while it is still empty, and it leaves
                                                // AdminLastname alone.
                                                if (String.IsNullOrEmpty(lReturn.ChannelProperty.AdminFirstname)) lReturn.ChannelProperty.AdminFirstname = lName;
                                            }

                                            // Address parts go to Physical fields for a
                                            // PhysicalLocation contact and to Postal fields for an
                                            // invoices contact. A later contact of the same kind
                                            // overwrites the earlier one's parts.
                                            if (!lContactInfo["Addresses"].IsNullOrEmpty() && !lContactInfo["Addresses"]["Address"].IsNullOrEmpty())
                                            {
                                                if (!lContactInfo["Addresses"]["Address"]["AddressLine"].IsNullOrEmpty())
                                                {
                                                    if (lIsPhysical) lReturn.ChannelProperty.PhysicalAddress = lContactInfo["Addresses"]["Address"]["AddressLine"].ToString();
                                                    else lReturn.ChannelProperty.PostalAddress = lContactInfo["Addresses"]["Address"]["AddressLine"].ToString();
                                                }

                                                if (!lContactInfo["Addresses"]["Address"]["CityName"].IsNullOrEmpty())
                                                {
                                                    if (lIsPhysical) lReturn.ChannelProperty.PhysicalCity = lContactInfo["Addresses"]["Address"]["CityName"].ToString();
                                                    else lReturn.ChannelProperty.PostalCity = lContactInfo["Addresses"]["Address"]["CityName"].ToString();
                                                }

                                                if (!lContactInfo["Addresses"]["Address"]["PostalCode"].IsNullOrEmpty())
                                                {
                                                    if (lIsPhysical) lReturn.ChannelProperty.PhysicalCode = lContactInfo["Addresses"]["Address"]["PostalCode"].ToString();
                                                    else lReturn.ChannelProperty.PostalCode = lContactInfo["Addresses"]["Address"]["PostalCode"].ToString();
                                                }

                                                if (!lContactInfo["Addresses"]["Address"]["CountryName"].IsNullOrEmpty())
                                                {
                                                    // CountryName is passed unchanged to
                                                    // SdlCountries.GetCountryByAlpha2Code to obtain the
                                                    // stored country ID.
                                                    if (lIsPhysical) lReturn.ChannelProperty.PhysicalCountryID = SdlCountries.GetCountryByAlpha2Code(lContactInfo["Addresses"]["Address"]["CountryName"].ToString());
                                                    else lReturn.ChannelProperty.PostalCountryID = SdlCountries.GetCountryByAlpha2Code(lContactInfo["Addresses"]["Address"]["CountryName"].ToString());
                                                }
                                            }

                                            // Only the first email found is kept, because this
                                            // branch runs only while AdminEmail is still empty.
                                            if (String.IsNullOrEmpty(lReturn.ChannelProperty.AdminEmail) && !lContactInfo["Emails"].IsNullOrEmpty() && !lContactInfo["Emails"]["Email"].IsNullOrEmpty())
                                            {
                                                lReturn.ChannelProperty.AdminEmail = lContactInfo["Emails"]["Email"].ToString();
                                            }

                                            if (!lContactInfo["Phones"].IsNullOrEmpty() && !lContactInfo["Phones"]["Phone"].IsNullOrEmpty())
                                            {
                                                // The loop goes two levels below Phones before
                                                // calling getToken, to reach the individual Phone
                                                // entries. A number whose PhoneTechType is "5" goes
                                                // to AdminCell, and any other type, or none, goes to
                                                // AdminTell, so the last number of each kind wins.
                                                foreach (JToken lNumber in lContactInfo["Phones"].Children().ToList().Children())
                                                {
                                                    JToken lContactNumber = getToken(lNumber);
                                                    if (!lContactNumber["@PhoneNumber"].IsNullOrEmpty())
                                                    {
                                                        if (!lContactNumber["@PhoneTechType"].IsNullOrEmpty())
                                                        {
                                                            switch (lContactNumber["@PhoneTechType"].ToString())
                                                            {
                                                                case "5":
                                                                    lReturn.ChannelProperty.AdminCell = lContactNumber["@PhoneNumber"].ToString();
                                                                    break;
                                                                default:
                                                                    lReturn.ChannelProperty.AdminTell = lContactNumber["@PhoneNumber"].ToString();
                                                                    break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            lReturn.ChannelProperty.AdminTell = lContactNumber["@PhoneNumber"].ToString();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Standard phrases act as flags. Each phrase whose Enabled is exactly "1"
                        // and whose Name is known sets the matching property to true. Nothing here
                        // sets a flag to false, and unknown names are ignored.
                        if (!lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["TPA_Extensions"].IsNullOrEmpty()
                            && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["TPA_Extensions"]["StandardPhrases"].IsNullOrEmpty()
                            && !lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["TPA_Extensions"]["StandardPhrases"]["StandardPhrase"].IsNullOrEmpty())
                        {
                            foreach (JToken lStandardPhrases in getList(lJsonParentObject["HotelDescriptiveContents"]["HotelDescriptiveContent"]["TPA_Extensions"]["StandardPhrases"]["StandardPhrase"]))
                            {
                                JToken lStandardPhrase = getToken(lStandardPhrases);
                                if (!lStandardPhrase["@Enabled"].IsNullOrEmpty() && lStandardPhrase["@Enabled"].ToString() == "1" && !lStandardPhrase["@Name"].IsNullOrEmpty())
                                {
                                    switch (lStandardPhrase["@Name"].ToString())
                                    {
                                        case "GuestIdentification":
                                            lReturn.ChannelProperty.GuestIdentification = true;
                                            break;
                                        case "InformArrivalTime":
                                            lReturn.ChannelProperty.InformArrivalTime = true;
                                            break;
                                        case "PayBeforeStay":
                                            lReturn.ChannelProperty.PayBeforeStay = true;
                                            break;
                                        case "TattooRestriction":
                                            lReturn.ChannelProperty.TattooRestriction = true;
                                            break;
                                        case "Renovation":
                                            lReturn.ChannelProperty.Renovation = true;

                                            if (!lStandardPhrase["Options"].IsNullOrEmpty() && !lStandardPhrase["Options"]["Option"].IsNullOrEmpty())
                                            {
                                                foreach (JToken lOption in lStandardPhrase["Options"]["Option"].ToList())
                                                {
                                                    JToken lOption2 = getToken(lOption);
                                                    if (!lOption2["@Name"].IsNullOrEmpty() && !lOption2["#text"].IsNullOrEmpty())
                                                    {
                                                        switch (lOption2["@Name"].ToString())
                                                        {
                                                            case "RenovationFrom":
                                                                // Renovation dates are parsed with the exact pattern
                                                                // yyyy-MM-dd. Any other format throws and ends the
                                                                // pull in the catch, keeping only the fields already
                                                                // filled.
                                                                lReturn.ChannelProperty.RenovationFrom = DateTime.ParseExact(lOption2["#text"].ToString(), "yyyy-MM-dd", null);
                                                                break;
                                                            case "RenovationUntil":
                                                                lReturn.ChannelProperty.RenovationTo = DateTime.ParseExact(lOption2["#text"].ToString(), "yyyy-MM-dd", null);
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case "SecurityDeposit":
                                            // SecurityDeposit is flagged even when no Options are
                                            // sent. In that case the amount, the day count and the
                                            // method and timing texts stay at their defaults.
                                            lReturn.ChannelProperty.SecurityDeposit = true;

                                            if (!lStandardPhrase["Options"].IsNullOrEmpty() && !lStandardPhrase["Options"]["Option"].IsNullOrEmpty())
                                            {
                                                foreach (JToken lOption in lStandardPhrase["Options"]["Option"].ToList())
                                                {
                                                    JToken lOption2 = getToken(lOption);
                                                    if (!lOption2["@Name"].IsNullOrEmpty() && !lOption2["#text"].IsNullOrEmpty())
                                                    {
                                                        switch (lOption2["@Name"].ToString())
                                                        {
                                                            case "SecurityDepositAmount":
                                                                // The deposit amount and the collection days are
                                                                // parsed with the "en" culture, so "100.50" gives
                                                                // 100.50. The method and timing texts are copied as
                                                                // sent.
                                                                lReturn.ChannelProperty.SecurityDepositAmount = Convert.ToDecimal(lOption2["#text"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                                                break;
                                                            case "SecurityDepositCollectNumDays":
                                                                lReturn.ChannelProperty.SecurityDepositCollectNumDays = Convert.ToInt32(lOption2["#text"].ToString(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                                                                break;
                                                            case "SecurityDepositReturnMethod":
                                                                lReturn.ChannelProperty.SecurityDepositReturnMethod = lOption2["#text"].ToString();
                                                                break;
                                                            case "SecurityDepositReturnWhen":
                                                                lReturn.ChannelProperty.SecurityDepositReturnWhen = lOption2["#text"].ToString();
                                                                break;
                                                            case "SecurityDepositCollectMethod":
                                                                lReturn.ChannelProperty.SecurityDepositCollectMethod = lOption2["#text"].ToString();
                                                                break;
                                                            case "SecurityDepositCollectWhen":
                                                                lReturn.ChannelProperty.SecurityDepositCollectWhen = lOption2["#text"].ToString();
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        
                    }
                }

                // VenueID is stamped only on paths that reach this point, namely a completed walk
                // or an empty reply. The early error return and the catch leave it unset.
                lReturn.ChannelProperty.VenueID = pVenueID;
            }
            catch (Exception ex)
            {
                // An exception replaces any message gathered earlier with its own text and is
                // logged through SdlDB.WriteLog against the venue. The partly filled result is
                // then returned instead of rethrowing.
                pMessage = ex.Message;
                SdlDB.WriteLog(ex, pVenueID, SdlDB.LogType.PMS);
            }

            // Reached after a completed walk, an empty reply or a caught exception. pMessage and
            // VenueID are the only signs of which of these happened.
            return lReturn;
        }

        #endregion
    }
}
