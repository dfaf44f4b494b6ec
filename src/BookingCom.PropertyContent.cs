/*
 * Builds one OTA_HotelDescriptiveContentNotifRQ XML document that describes a property's contacts,
 * hotel info, facilities, area, policies, images and standard phrases, then posts it to
 * Booking.com and reports whether the reply contained "Success". The whole document is
 * concatenated into a single StringBuilder, with free text escaped through SecurityElement.Escape
 * and local values turned into channel codes by class helpers such as getPTC, getHotelAmenityCode,
 * getCancelPolicy and getChargeFrequencyCode. An empty HotelCode sends a "New" notification, and
 * the hotel code returned for it is written back into the caller's ChannelProperty by reference;
 * otherwise an "Overlay" updates the existing hotel. Room type images are read from the class
 * field mWebRoomTypes rather than from a parameter. Failures are reported through pMessage and the
 * return value instead of being thrown.
 */
using SPMS2CRS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace WEB2API
{
    /// <summary>
    /// Channel Specific Implementation of the Web API.
    /// </summary>
    public partial class BookingCom : WEB2API
    {
        /// <summary>
        /// Returns true only when a response came back containing "Success", and for a new property
        /// only if getBookingComHotelCode also succeeds. pChannelProperty is passed by ref so that
        /// the new hotel code can be stored on it. pMessage stays empty on a successful overlay and
        /// carries readable error text otherwise. pBDCCancelPolicies are each turned into a
        /// CancelPenalty code, and pPaymentTypes into AcceptedPayment codes.
        /// </summary>
        private static bool CreateUpdateProperty(SdlVenue pVenue, ref ChannelProperty pChannelProperty, string pGeneralFirstname, string pGeneralLastname, List<string> pPaymentTypes, List<SdlRoomType.PolicySetup> pBDCCancelPolicies, out string pMessage)
        {
            // Declared outside the try so that the final return can still inspect it after an
            // exception; if the failure happens before the web request, it stays empty and the
            // method returns false.
            string xResponse = string.Empty;
            pMessage = string.Empty;
            try
            {
                // Requires an active ASP.NET request context. The URL is used twice: once to
                // choose the Test or Production target and once to choose the image host. Without
                // a request context an exception is thrown here, caught below, and the method
                // returns false.
                string xFullURLPath = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

                //Load Gallery Images for Venue
                List<SdlImage.GalleryImage> xGalleryImages = SdlImage.LoadGalleryImages(pChannelProperty.VenueID, pChannelProperty.ChannelPropertyID);

                //Load the Room Infos
                SdlRoomType.GetRoomInfos(SdlReservation.SyncType.ByPropertyChannelID, pChannelProperty.VenueID, -1, true);

                // Venue 17358 is forced to "ZAR"; every other venue has its channel currency
                // looked up. This code is reused for the breakfast price and the airport transport
                // price.
                string xCurrencyCode = pChannelProperty.VenueID == 17358 ? "ZAR" : SdlVenues.GetCurrencyCode(pChannelProperty.VenueID, (int)SdlChannel.Channels.BookingCom_NEW);

                //Check whether a Hotel Code Exists for this Venues - New or Existing Placement.
                bool xNew = string.IsNullOrEmpty(pChannelProperty.HotelCode);

                // Appends happen strictly in output order, so any new element must be inserted at
                // the position where it has to appear in the sent XML.
                StringBuilder xSB = new StringBuilder();
                xSB.Append("<OTA_HotelDescriptiveContentNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ");
                // Each call gets a fresh GUID as EchoToken. The TimeStamp is UTC to the second,
                // with a literal Z suffix.
                xSB.Append("PrimaryLangID=\"en-us\" EchoToken=\"" + Guid.NewGuid().ToString() + "\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\" ");
                // The URL is lowercased before matching, so the test is case-insensitive. Any URL
                // containing crsdev, crsdebug or localhost:51513 sends Target "Test"; all others
                // send "Production".
                xSB.Append("xsi:schemaLocation=\"http://www.opentravel.org/2014B/OTA_HotelDescriptiveContentNotifRQ.xsd\" id=\"OTA2014B\" Version=\"8.0\" Target=" + ((xFullURLPath.ToLower().Contains("crsdev") || xFullURLPath.ToLower().Contains("crsdebug") || xFullURLPath.ToLower().Contains("localhost:51513")) ? "\"Test\"" : "\"Production\"") + ">");
                xSB.Append("<HotelDescriptiveContents>");
                // SecurityElement.Escape turns <, >, &, " and ' into entities, so a property name
                // containing a quote cannot close the attribute early.
                xSB.Append("<HotelDescriptiveContent HotelName=\"" + SecurityElement.Escape(pChannelProperty.PropertyName) + "\" LanguageCode=\"en\" ");
                // An empty or null HotelCode means the property has never been placed, so no
                // HotelCode attribute is sent and the type is "New".
                if (xNew)
                {
                    xSB.Append("HotelDescriptiveContentNotifType=\"New\">");
                }
                else
                {
                    // An existing placement is identified by its HotelCode, and the notification
                    // overlays the data already stored for that hotel.
                    xSB.Append("HotelCode=\"" + SecurityElement.Escape(pChannelProperty.HotelCode) + "\" HotelDescriptiveContentNotifType=\"Overlay\">");
                }

                // GetCountryAlpha2Code is called with a "" default. The CountryName elements below
                // therefore carry the two-letter code, not a country name.
                string xPhysicalCountryCode = SdlCountries.GetCountryAlpha2Code(pChannelProperty.PhysicalCountryID, "");
                string xPostalCountryCode = SdlCountries.GetCountryAlpha2Code(pChannelProperty.PostalCountryID, "");

                // These values are escaped once here and reused in several ContactInfo blocks. The
                // physical address parts are also reused in the KeyCollection options near the
                // end.
                string xGeneralFirstname = SecurityElement.Escape(pGeneralFirstname);
                string xGeneralLastname = SecurityElement.Escape(pGeneralLastname);
                string xAdminEmail = SecurityElement.Escape(pChannelProperty.AdminEmail);
                string xAdminTell = SecurityElement.Escape(pChannelProperty.AdminTell);
                string xPhysicalAddress = SecurityElement.Escape(pChannelProperty.PhysicalAddress);
                string xPhysicalCity = SecurityElement.Escape(pChannelProperty.PhysicalCity);
                string xPhysicalCode = SecurityElement.Escape(pChannelProperty.PhysicalCode);

                // The first block is the physical address and has no contact person. The invoices
                // block follows and is the only one using the admin's own name and the postal
                // address.
                xSB.Append("<ContactInfos>");
                xSB.Append("<ContactInfo ContactProfileType=\"PhysicalLocation\"><Addresses><Address>");
                xSB.Append("<AddressLine>" + xPhysicalAddress + "</AddressLine>");
                xSB.Append("<CityName>" + xPhysicalCity + "</CityName>");
                xSB.Append("<PostalCode>" + xPhysicalCode + "</PostalCode>");
                xSB.Append("<CountryName>" + SecurityElement.Escape(xPhysicalCountryCode) + "</CountryName>");
                xSB.Append("</Address></Addresses></ContactInfo>");
                // Uses AdminFirstname and AdminLastname from the channel property. Every later
                // block uses the pGeneralFirstname and pGeneralLastname parameters instead.
                xSB.Append("<ContactInfo ContactProfileType=\"invoices\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + SecurityElement.Escape(pChannelProperty.AdminFirstname) + "</GivenName>");
                xSB.Append("<Surname>" + SecurityElement.Escape(pChannelProperty.AdminLastname) + "</Surname>");
                xSB.Append("</Name></Names><Addresses><Address>");
                xSB.Append("<AddressLine>" + SecurityElement.Escape(pChannelProperty.PostalAddress) + "</AddressLine>");
                xSB.Append("<CityName>" + SecurityElement.Escape(pChannelProperty.PostalCity) + "</CityName>");
                xSB.Append("<PostalCode>" + SecurityElement.Escape(pChannelProperty.PostalCode) + "</PostalCode>");
                xSB.Append("<CountryName>" + SecurityElement.Escape(xPostalCountryCode) + "</CountryName>");
                xSB.Append("</Address></Addresses>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                // This block and the seven after it (Contract, site_content, parity, requests,
                // availability, central_reservations, reservations) are identical apart from
                // ContactProfileType. All of them carry the general name with the admin email and
                // phone.
                xSB.Append("<ContactInfo ContactProfileType=\"general\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"Contract\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"site_content\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"parity\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"requests\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"availability\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"central_reservations\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("<ContactInfo ContactProfileType=\"reservations\">");
                xSB.Append("<Names><Name Language=\"en\">");
                xSB.Append("<GivenName>" + xGeneralFirstname + "</GivenName>");
                xSB.Append("<Surname>" + xGeneralLastname + "</Surname>");
                xSB.Append("</Name></Names>");
                xSB.Append("<Emails><Email>" + xAdminEmail + "</Email></Emails>");
                xSB.Append("<Phones><Phone PhoneNumber=\"" + xAdminTell + "\" PhoneTechType=\"1\"/></Phones></ContactInfo>");
                xSB.Append("</ContactInfos>");

                // HotelInfo carries the category codes, languages, position, services, ownership,
                // airport route and the TPA extensions.
                xSB.Append("<HotelInfo>");

                #region Hotel Info
                xSB.Append("<CategoryCodes>");

                if (pChannelProperty.VenueID == 17358) //For this venue, send a hardcoded 85 room count
                {
                    xSB.Append("<GuestRoomInfo Quantity=\"85\"/>");
                }
                else
                {
                    // All other venues send the Rooms count from the channel property as it
                    // stands.
                    xSB.Append("<GuestRoomInfo Quantity=\"" + pChannelProperty.Rooms.ToString() + "\"/>");
                }

                // getPTC maps the local venue type to a property type code. A zero or negative
                // result means no mapping exists, and then HotelCategory is left out.
                int xBDCPropertyTypeCode = getPTC(pChannelProperty.VenueType);
                if (xBDCPropertyTypeCode > 0)
                {
                    xSB.Append("<HotelCategory ExistsCode=\"1\" Code=\"" + xBDCPropertyTypeCode.ToString() + "\"/>");
                }

                xSB.Append("</CategoryCodes>");

                // The Languages element is written only when at least one spoken language maps to
                // a code. The codes are appended exactly as getBDCLanguageCodes returns them.
                List<string> xLanguages = getBDCLanguageCodes(pChannelProperty.LanguagesSpoken);
                if (xLanguages != null && xLanguages.Count > 0)
                {
                    xSB.Append("<Languages>");
                    foreach (string xLanguageCode in xLanguages)
                    {
                        xSB.Append("<Language LanguageCode=\"" + xLanguageCode + "\"/>");
                    }
                    xSB.Append("</Languages>");
                }

                // Coordinates are written with four decimals. For example, a latitude of
                // -33.924868 becomes "-33.9249".
                xSB.Append("<Position Latitude=\"" + pChannelProperty.Latitude.ToString("0.0000") + "\" Longitude=\"" + pChannelProperty.Longitude.ToString("0.0000") + "\"/>");

                #region Get Hotel Services
                // The child policy service comes first, then one service for each distinct mapped
                // facility.
                xSB.Append("<Services>");

                // Return Extra Person Policy as a Service, e.g. contains Extra Person Child Amount under Service Code 218 (Child Age Policy), the value should be set to max_age_12 to show that children aged 12 years below stay for free.
                // Extra Person Extra Charges, e.g. Children 2 : max_age_12@10.00 = Service Code 218 with 2 Persons - Each Minimum age 12, we could also try using quantity and then just change minimum age at Booking.
                if (!string.IsNullOrEmpty(pChannelProperty.ChildPolicy2) && pChannelProperty.ChildPolicy2.Contains("Children") && pChannelProperty.ChildPolicy2.Contains("max_age_"))
                {
                    string xChildPolicy = pChannelProperty.ChildPolicy2;
                    string xNumChildrenString = xChildPolicy.Substring(0, xChildPolicy.IndexOf("Children"));

                    // The quantity stays 0 when the text starts directly with "Children" or the
                    // count cannot be parsed. In both cases the service is still written.
                    int xMaxChildren = 0;
                    if (!string.IsNullOrEmpty(xNumChildrenString))
                    {
                        // This removes the leading count from the working string, so that the
                        // max_age_ search below works on the remainder.
                        xChildPolicy = xChildPolicy.Replace(xNumChildrenString, string.Empty);
                        xNumChildrenString = xNumChildrenString.Trim();
                        try
                        {
                            // A non-numeric prefix makes Convert.ToInt32 throw. The exception is
                            // logged, and processing continues with a quantity of 0.
                            xMaxChildren = Convert.ToInt32(xNumChildrenString);
                        }
                        catch (Exception ex)
                        {
                            SdlDB.APIWriteLog(pChannelProperty.VenueID, ex, SdlDB.LogType.EXCEPTION);
                        }
                    }

                    try
                    {
                        xChildPolicy = xChildPolicy.Substring(xChildPolicy.IndexOf("max_age_"));
                        string[] xChildAgesPolicySplit = xChildPolicy.Split('@');
                        if (!string.IsNullOrEmpty(xChildAgesPolicySplit[0]) && !string.IsNullOrEmpty(xChildAgesPolicySplit[1]))
                        {
                            string xChildAgePolicy = xChildAgesPolicySplit[0];
                            string xMinorAgeString = xChildAgePolicy.Replace("max_age_", string.Empty);

                            decimal xChildPrice = 0;
                            int xMaxAgeOfMinorInt = 0;
                            // Both the price and the age must parse, otherwise no Service 218
                            // element is appended. In the example, the price is 10.00 and the age
                            // is 12.
                            if (decimal.TryParse(xChildAgesPolicySplit[1], out xChildPrice) && int.TryParse(xMinorAgeString, out xMaxAgeOfMinorInt))
                            {
                                if (xMaxAgeOfMinorInt > 0)
                                {
                                    xMaxAgeOfMinorInt = xMaxAgeOfMinorInt + 1;  //On Booking.com this needs to increase by one - The Max Stay Policy is handled on their side. - Confirmed by Production for Legacy.
                                }
                                // ExistsCode is "1" when a positive age limit is given and "2"
                                // when the policy is exactly "max_age_0". In the "2" case the
                                // Features block is skipped.
                                xSB.Append("<Service Code=\"218\" ExistsCode=\"" + (xChildAgePolicy != "max_age_0" ? "1" : "2") + "\" Quantity=\"" + xMaxChildren.ToString() + "\">");
                                if (xChildAgePolicy != "max_age_0")
                                {
                                    xSB.Append("<Features>");
                                    // The charge is sent in minor units with invariant formatting.
                                    // In the example, 10.00 becomes Amount "1000" with
                                    // DecimalPlaces "2", and the text becomes max_age_13. A price
                                    // of 0 gives Amount "0" with DecimalPlaces "0".
                                    xSB.Append("<Feature><DescriptiveText>max_age_" + xMaxAgeOfMinorInt.ToString() + "</DescriptiveText><Charge Amount=\"" + (xChildPrice * 100).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + "\" DecimalPlaces=\"" + (xChildPrice != 0 ? "2" : "0") + "\"/></Feature>");
                                    xSB.Append("</Features>");
                                }
                                xSB.Append("</Service>");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SdlDB.APIWriteLog(pChannelProperty.VenueID, ex, SdlDB.LogType.EXCEPTION);
                    }
                }

                // xIncludedCodes keeps each amenity code to one Service element, even when several
                // local facilities map to the same code.
                if (pChannelProperty.FacilitiesProvided != null && pChannelProperty.FacilitiesProvided.Count > 0)
                {
                    List<string> xIncludedCodes = new List<string>();

                    foreach (string xFacility in pChannelProperty.FacilitiesProvided)
                    {
                        string xHotelAmenityCode = getHotelAmenityCode(xFacility, pChannelProperty);
                        if (!string.IsNullOrEmpty(xHotelAmenityCode) && !xIncludedCodes.Contains(xHotelAmenityCode)) //Code Not Empty or Already Included
                        {
                            xIncludedCodes.Add(xHotelAmenityCode);

                            xSB.Append("<Service Code=\"" + xHotelAmenityCode + "\"");
                            // Code 173 is the only one treated as the breakfast service. It gets
                            // an Included flag computed from the whole facility list, a price with
                            // two decimals in invariant format, the venue currency, and a nested
                            // Types list.
                            if (xHotelAmenityCode == "173")
                            {
                                xSB.Append(" Included=\"" + isBreakfastIncluded(pChannelProperty.FacilitiesProvided) + "\" Price=\"" + pChannelProperty.BreakfastPrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\" CurrencyCode='" + xCurrencyCode + "'>");
                                xSB.Append("<Types>");
                                // The full facility list is scanned again for breakfast type
                                // codes. Because code 173 is deduplicated above, this Types list
                                // is written only once.
                                foreach (string xTypeFacility in pChannelProperty.FacilitiesProvided) //There May be Multiple Breakfast Types
                                {
                                    string xBreakfastTypeCode = getBreakfastTypeCode(xTypeFacility);
                                    if (!string.IsNullOrEmpty(xBreakfastTypeCode))
                                    {
                                        xSB.Append("<Type Code=\"" + xBreakfastTypeCode + "\" />");
                                    }
                                }
                                xSB.Append("</Types>");
                                xSB.Append("</Service>");
                            }
                            else
                            {
                                // Any other amenity code closes its Service element immediately.
                                xSB.Append("/>");
                            }
                        }
                    }
                }

                xSB.Append("</Services>");

                #endregion

                // Ownership data is sent only with a "New" notification and never with an overlay.
                if (xNew)
                {
                    #region Ownership Management Info
                    // When the venue has a Booking.com legal entity ID, that ID is sent as the
                    // company code. Otherwise a fixed RelationshipTypeCode of 5000 is sent.
                    xSB.Append(!string.IsNullOrEmpty(pVenue.BookingComLegalEntityID) ? "<OwnershipManagementInfos><OwnershipManagementInfo><CompanyName Code=\"" + SecurityElement.Escape(pVenue.BookingComLegalEntityID) + "\"/></OwnershipManagementInfo></OwnershipManagementInfos>" : "<OwnershipManagementInfos><OwnershipManagementInfo RelationshipTypeCode=\"5000\" /></OwnershipManagementInfos>");
                    #endregion
                }

                #region Get Airport
                // The airport route is written only when the transport type maps to a code and an
                // airport code is set; if either is missing, the whole RelativePositions element
                // is omitted.
                string xBdcTransportationTypeCode = getTransportTypeCode(pChannelProperty.TransportType);
                if (!string.IsNullOrEmpty(xBdcTransportationTypeCode) && !string.IsNullOrEmpty(pChannelProperty.AirportCode))
                {
                    xSB.Append("<RelativePositions><RelativePosition><Transportations><Transportation><TPA_Extensions><Route>");
                    xSB.Append("<Leg>");
                    xSB.Append("<Start Type='airport' Code='" + SecurityElement.Escape(pChannelProperty.AirportCode) + "' />");
                    xSB.Append("<TransportType Code='" + xBdcTransportationTypeCode + "' />");
                    // booleantoBinary turns the TransportArranged flag into the attribute value
                    // that shows whether departure happens on arrangement.
                    xSB.Append("<Departure UponArrangement='" + booleantoBinary(pChannelProperty.TransportArranged) + "' />");
                    xSB.Append("</Leg>");
                    if (!string.IsNullOrEmpty(pChannelProperty.JourneyTime)) //Only send Journey Time if it is present.
                    {
                        xSB.Append("<JourneyTime Minutes='" + SecurityElement.Escape(pChannelProperty.JourneyTime) + "' />");
                    }
                    // The transport price is always written with two decimals in invariant format,
                    // together with the venue currency.
                    xSB.Append("<Price Amount='" + pChannelProperty.TransportPrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "' CurrencyCode='" + xCurrencyCode + "' />");
                    xSB.Append("</Route></TPA_Extensions></Transportation></Transportations></RelativePosition></RelativePositions>");
                }
                #endregion
                #endregion

                #region Payment Types to TPA Extensions
                // This TPA_Extensions element belongs to HotelInfo and holds the accepted payments
                // and the short hotelier message. FacilityInfo and AreaInfo each have their own
                // TPA_Extensions.
                xSB.Append("<TPA_Extensions>");
                if (pPaymentTypes != null && pPaymentTypes.Count > 0)
                {
                    // The AcceptedPayments wrapper is opened on the first payment type that maps
                    // to a code. If none map, no empty wrapper is written.
                    bool xIncludedCCs = false;
                    foreach (string xPaymentType in pPaymentTypes)
                    {
                        int xBookingComPaymentTypeCode = -1;
                        // Only an exact "Cash" entry is rewritten. For example, ["Cash", "Visa"]
                        // becomes the cash-only code plus Visa's code, while ["Cash", "Credit
                        // Card"] maps Cash normally.
                        if (xPaymentType == "Cash" && !pPaymentTypes.Any(P => P.ToLower() == "credit card")) //There is No CC Code, therefore use cash only.
                        {
                            xBookingComPaymentTypeCode = getBookingComPayTypeCode("No creditcards accepted, only cash");
                        }
                        else
                        {
                            xBookingComPaymentTypeCode = getBookingComPayTypeCode(xPaymentType);
                        }

                        // A code of zero or less means the payment type has no Booking.com
                        // equivalent, so it is skipped. Duplicate entries are not filtered.
                        if (xBookingComPaymentTypeCode > 0)
                        {
                            if (!xIncludedCCs)
                            {
                                xSB.Append("<AcceptedPayments>");
                                xIncludedCCs = true;
                            }
                            xSB.Append("<AcceptedPayment PaymentTypeCode=\"" + xBookingComPaymentTypeCode.ToString() + "\"/>");
                        }
                    }

                    if (xIncludedCCs)
                    {
                        xSB.Append("</AcceptedPayments>");
                    }
                }
                #endregion
                #region Hotelier Message
                // The short web description is always sent as the hotelier message, escaped, even
                // when it is empty.
                xSB.Append("<HotelierMessage Language=\"en\">" + SecurityElement.Escape(pChannelProperty.WebDescriptionShort) + "</HotelierMessage>");
                xSB.Append("</TPA_Extensions>");
                xSB.Append("</HotelInfo>");
                #endregion

                xSB.Append("<FacilityInfo>");

                #region In Room Amenities
                // Room amenities are collected in a separate builder. GuestRooms is added only
                // when at least one facility maps, so no empty Amenities list is sent.
                StringBuilder xRoomFacilitiesSB = new StringBuilder();
                xRoomFacilitiesSB.Append("<GuestRooms><GuestRoom><Amenities>");

                int xRoomFacilitiesCount = 0;
                if (pChannelProperty.FacilitiesProvided != null && pChannelProperty.FacilitiesProvided.Count > 0)
                {
                    foreach (string xFacility in pChannelProperty.FacilitiesProvided)
                    {
                        if (xFacility.ToLower().Contains("in room") || xFacility.ToLower().Contains("in-room")) //Check we only loop through to get In Room Facilities.
                        {
                            // Only facilities whose name contains "in room" or "in-room" (ignoring
                            // case) get this far. Those with no room amenity code are skipped.
                            string xRoomFacilityCode = getRoomAmenityCode(xFacility);
                            if (!string.IsNullOrEmpty(xRoomFacilityCode))
                            {
                                xRoomFacilitiesSB.Append("<Amenity RoomAmenityCode=\"" + xRoomFacilityCode + "\" Quantity=\"1\" />");
                                xRoomFacilitiesCount++;
                            }
                        }
                    }
                }

                xRoomFacilitiesSB.Append("</Amenities></GuestRoom></GuestRooms>");

                if (xRoomFacilitiesCount > 0)
                {
                    xSB.Append(xRoomFacilitiesSB.ToString());
                }
                #endregion

                #region Restaurants
                // The restaurant is written only when the property is flagged as having one and
                // SdlRestaurant.load returns true for this venue and channel property.
                if (pChannelProperty.HasRestaurant)
                {
                    SdlRestaurant xRestaurant = new SdlRestaurant();
                    if (xRestaurant.load(pChannelProperty.VenueID, pChannelProperty.ChannelPropertyID))
                    {
                        // The attributes use single quotes, which Escape also encodes, so a
                        // restaurant name with an apostrophe stays well-formed.
                        xSB.Append("<Restaurants><Restaurant RestaurantName='" + SecurityElement.Escape(xRestaurant.Name) + "' OfferBreakfast='" + booleantoBinary(xRestaurant.OffersBreakfast) + "' OfferDinner='" + booleantoBinary(xRestaurant.OffersDinner) + "'>");
                        if (xRestaurant.CuisinesProvided != null && xRestaurant.CuisinesProvided.Count > 0)
                        {
                            // This uses the same pattern as room amenities: codes go into a side
                            // builder, and CuisineCodes is added only if at least one cuisine
                            // mapped.
                            StringBuilder xCuisineSB = new StringBuilder();
                            xCuisineSB.Append("<CuisineCodes>");
                            int xCuisineCount = 0;
                            foreach (string xCuisine in xRestaurant.CuisinesProvided)
                            {
                                string xCuisineCode = getCuisineCode(xCuisine);
                                if (!string.IsNullOrEmpty(xCuisineCode))
                                {
                                    xCuisineSB.Append("<CuisineCode Code='" + xCuisineCode + "'/>");
                                    xCuisineCount++;
                                }
                            }
                            xCuisineSB.Append("</CuisineCodes>");
                            if (xCuisineCount > 0)
                            {
                                xSB.Append(xCuisineSB.ToString());
                            }
                        }

                        #region Restaurant Operation Schedule

                        // Each string from getOperationTimes is inserted verbatim as the attribute
                        // text of an OperationTime element. Every entry must therefore already be
                        // valid attribute markup.
                        List<string> xOperationTimes = getOperationTimes(xRestaurant);
                        if (xOperationTimes != null && xOperationTimes.Count > 0)
                        {
                            xSB.Append("<OperationSchedules><OperationSchedule><OperationTimes>");
                            foreach (string xTime in xOperationTimes)
                            {
                                xSB.Append("<OperationTime " + xTime + " />");
                            }
                            xSB.Append("</OperationTimes></OperationSchedule></OperationSchedules>");
                        }
                        #endregion

                        #region Restaurant Features & Dietary Options
                        // The restaurant features and dietary options come from the venue-wide
                        // facility list, not from the restaurant record. Each group gets its
                        // wrapper only when its first mapped entry is found.
                        if (pChannelProperty.FacilitiesProvided != null && pChannelProperty.FacilitiesProvided.Count > 0)
                        {
                            bool xIncludedFeatures = false;
                            foreach (string xFacility in pChannelProperty.FacilitiesProvided)
                            {
                                string xRestaurantFeature = getRestaurantFeature(xFacility);
                                if (!string.IsNullOrEmpty(xRestaurantFeature))
                                {
                                    if (!xIncludedFeatures)
                                    {
                                        xSB.Append("<Features>");
                                        xIncludedFeatures = true;
                                    }
                                    xSB.Append("<Feature DescriptiveText='" + xRestaurantFeature + "'/>");
                                }
                            }
                            if (xIncludedFeatures)
                            {
                                xSB.Append("</Features>");
                            }

                            bool xIncludedDietaryOptions = false;
                            foreach (string xFacility in pChannelProperty.FacilitiesProvided)
                            {
                                string xRestaurantDietaryOption = getRestaurantDietaryOptions(xFacility);
                                if (!string.IsNullOrEmpty(xRestaurantDietaryOption))
                                {
                                    if (!xIncludedDietaryOptions)
                                    {
                                        // This TPA_Extensions element is nested inside Restaurant.
                                        // It is separate from the one for events that is written
                                        // later in FacilityInfo.
                                        xSB.Append("<TPA_Extensions><DietaryOptions>");
                                        xIncludedDietaryOptions = true;
                                    }
                                    xSB.Append("<DietaryOption Name='" + xRestaurantDietaryOption + "'/>");
                                }
                            }
                            if (xIncludedDietaryOptions)
                            {
                                xSB.Append("</DietaryOptions></TPA_Extensions>");
                            }
                        }
                        #endregion

                        xSB.Append("</Restaurant></Restaurants>");
                    }
                }
                #endregion
                #region Events & Activities
                // Free-text events and activities are sent, escaped, as a hotelier message inside
                // FacilityInfo, and only when that text is non-empty.
                if (!string.IsNullOrEmpty(pChannelProperty.EventsActivities))
                {
                    xSB.Append("<TPA_Extensions><HotelierMessage Language=\"en\">" + SecurityElement.Escape(pChannelProperty.EventsActivities) + "</HotelierMessage></TPA_Extensions>");
                }
                #endregion
                xSB.Append("</FacilityInfo>");

                #region Area Info
                // Only active attractions are kept, and a null list stays null. AreaInfo is
                // written when there are active attractions, free-text attractions, or both.
                List<SdlAttractions> xAttractions = SdlAttractions.GetAttractions(pChannelProperty.VenueID, pChannelProperty.ChannelPropertyID);
                xAttractions = (xAttractions == null ? null : xAttractions.Where(A => A.IsActive).ToList());
                if (!SdlDB.ListIsNullOrEmpty(xAttractions) || !string.IsNullOrEmpty(pChannelProperty.Attractions))
                {
                    xSB.Append("<AreaInfo>");

                    if (!string.IsNullOrEmpty(pChannelProperty.Attractions))
                    {
                        xSB.Append("<TPA_Extensions><HotelierMessage Language=\"en\">" + SecurityElement.Escape(pChannelProperty.Attractions) + "</HotelierMessage></TPA_Extensions>");
                    }

                    if (!SdlDB.ListIsNullOrEmpty(xAttractions))
                    {
                        xSB.Append("<Attractions>");
                        foreach (SdlAttractions xAttraction in xAttractions)
                        {
                            // Name is escaped and the category comes from
                            // getAttractionCategoryCode. Distance and DistanceUnit are appended
                            // using their default string form.
                            xSB.Append("<Attraction AttractionName=\"" + SecurityElement.Escape(xAttraction.Name) + "\" AttractionCategoryCode=\"" + getAttractionCategoryCode(xAttraction.Type) + "\" Distance=\"" + xAttraction.Distance + "\" DistanceUnit=\"" + xAttraction.DistanceUnit + "\" LanguageCode=\"en\"/>");
                        }
                        xSB.Append("</Attractions>");
                    }

                    xSB.Append("</AreaInfo>");
                }
                #endregion

                #region Policies
                // A single Policy element wraps check-in and check-out times, pets, cancellation,
                // tax and fee policies in that order.
                xSB.Append("<Policies>");
                #region Policy Info
                // The check-in and check-out times are written with their default ToString format.
                xSB.Append("<Policy><PolicyInfo CheckInTime=\"" + pChannelProperty.TimeArrive.ToString() + "\" CheckOutTime=\"" + pChannelProperty.TimeDepart.ToString() + "\" />");

                // PetsPolicy has the form "<code>@<amount>". For example, "X@25" sends code X with
                // NonRefundableFee "charges_may_apply", while "X@0", "X@free", "X@" or just "X"
                // send "free".
                string[] xPetsPolicySplit = (string.IsNullOrEmpty(pChannelProperty.PetsPolicy) ? null : pChannelProperty.PetsPolicy.Split('@'));

                if (xPetsPolicySplit != null && xPetsPolicySplit.Length > 0)
                {
                    string xPetsAllowedCode = xPetsPolicySplit[0];
                    string xPetAmount = (xPetsPolicySplit.Length > 1 ? (!string.IsNullOrEmpty(xPetsPolicySplit[1]) ? xPetsPolicySplit[1] : "0") : "0");

                    // An empty code part, as in "@25", leaves out the pets policy entirely.
                    if (!string.IsNullOrEmpty(xPetsAllowedCode))
                    {
                        xSB.Append("<PetsPolicies PetsAllowedCode=\"" + SecurityElement.Escape(xPetsAllowedCode) + "\">");
                        xSB.Append("<PetsPolicy NonRefundableFee=\"" + (xPetAmount != "0" && xPetAmount != "free" ? "charges_may_apply" : "free") + "\"/>");
                        xSB.Append("</PetsPolicies>");
                    }
                }
                #endregion

                #region Cancel Policy
                string errorReason = string.Empty;
                // Any() calls getCancelPolicy up front, so CancelPolicy is opened only when at
                // least one policy maps; this avoids an empty element. The loop then calls
                // getCancelPolicy again for each entry, and errorReason is not used.
                if (pBDCCancelPolicies != null && pBDCCancelPolicies.Count > 0 && pBDCCancelPolicies.Any(P => !string.IsNullOrEmpty(getCancelPolicy(P, out errorReason))))
                {
                    xSB.Append("<CancelPolicy>");
                    for (int i = 0; i < pBDCCancelPolicies.Count; i++ )
                    {
                        errorReason = string.Empty;
                        string xCancelPolicy = getCancelPolicy(pBDCCancelPolicies[i], out errorReason);

                        if (!string.IsNullOrEmpty(xCancelPolicy))
                        {
                            // Policies that map to an empty string are skipped, so the number of
                            // penalties can be less than pBDCCancelPolicies.Count.
                            xSB.Append("<CancelPenalty PolicyCode=\"" + xCancelPolicy + "\"/>");
                        }
                    }
                    xSB.Append("</CancelPolicy>");
                }
                #endregion

                #region Tax Policy
                if (pVenue.UseTax && pVenue.TaxPercentage > 0)
                {
                    // Tax is sent only when UseTax is set and the percentage is positive. The
                    // stored TaxPercentage is multiplied by 100 and written with DecimalPlaces 2
                    // and Type Inclusive.
                    xSB.Append("<TaxPolicies><TaxPolicy Code=\"36\" Percent=\"" + (pVenue.TaxPercentage * 100).ToString() + "\" DecimalPlaces=\"2\" Type=\"Inclusive\"/></TaxPolicies>");
                }
                #endregion

                // Fee policies come from SdlFeePolicies.loadAll for this venue and channel
                // property. Entries whose charge frequency has no positive code are dropped
                // entirely.
                List<SdlFeePolicies> xFeePolicies = SdlFeePolicies.loadAll(pChannelProperty.VenueID, pChannelProperty.ChannelPropertyID);
                if (xFeePolicies != null && xFeePolicies.Count > 0)
                {
                    xSB.Append("<FeePolicies>");
                    foreach (SdlFeePolicies xFeePolicy in xFeePolicies)
                    {
                        // The Amount attribute is left out only when the amount is 0 and the
                        // frequency code is below 5000. For example, amount 0 with code 12 has no
                        // Amount, while amount 0 with code 5001 sends Amount "0".
                        int xChargeFrequancyCode = getChargeFrequencyCode(xFeePolicy.ChargeFrequency);
                        if (xChargeFrequancyCode > 0)
                        {
                            //Internet and Parking need to be custom...
                            xSB.Append("<FeePolicy Code=\""+xFeePolicy.Code+"\" " + (xFeePolicy.Amount == 0 && xChargeFrequancyCode < 5000 ? "" : "Amount=\"" + xFeePolicy.Amount + "\" ") + "DecimalPlaces=\"0\" Type=\"" + xFeePolicy.Type + "\" ChargeFrequency=\""+xChargeFrequancyCode+"\"");

                            // The FeePolicy start tag appended just above is still open at this
                            // point. Each branch must either add child content and a closing tag
                            // or self-close the element.
                            if (xFeePolicy.Code == 5035) //Internet
                            {
                                xSB.Append("><TPA_Extensions>");
                                // The internet extension takes its InternetType from PolicyType
                                // and its InternetCoverage from Coverage.
                                xSB.Append("<InternetFeePolicy InternetType=\"" + xFeePolicy.PolicyType + "\" InternetCoverage=\"" + xFeePolicy.Coverage + "\"/>");
                                xSB.Append("</TPA_Extensions>");
                                xSB.Append("</FeePolicy>");
                            } else if (xFeePolicy.Code == 5036) //Parking
                            {
                                xSB.Append("><TPA_Extensions>");
                                // The parking extension takes ParkingType from PolicyType,
                                // ParkingReservation from Reserve, and ParkingProperty from
                                // Coverage.
                                xSB.Append("<ParkingFeePolicy ParkingType=\"" + xFeePolicy.PolicyType + "\" ParkingReservation=\"" + xFeePolicy.Reserve + "\" ParkingProperty=\"" + xFeePolicy.Coverage + "\"/>");
                                xSB.Append("</TPA_Extensions>");
                                xSB.Append("</FeePolicy>");
                            } else 
                            {
                                xSB.Append("/>");
                            }

                            
                        }
                    }

                    xSB.Append("</FeePolicies>");
                }

                // This closes the single Policy element and the Policies wrapper, which are always
                // sent even when only PolicyInfo was written.
                xSB.Append("</Policy>");
                xSB.Append("</Policies>");
                #endregion

                #region Multimedia Descriptions
                // && binds tighter than ||, so the images section is written when any gallery
                // image has a positive tag, or when any room type has loaded images.
                if (!SdlDB.ListIsNullOrEmpty(xGalleryImages) && xGalleryImages.Any(G => G.BDCTagID > 0) || mWebRoomTypes != null && mWebRoomTypes.Length > 0 && mWebRoomTypes.Any(type => !SdlDB.ListIsNullOrEmpty(type.ImagesLoaded)))
                {
                    xSB.Append("<MultimediaDescriptions><MultimediaDescription><ImageItems>");

                    // This default host is replaced only for crsdev and crsdebug URLs. A localhost
                    // URL gets Target "Test" above but still uses this host.
                    string xImageURLRoot = "https://images.hostbase.example";

                    if (xFullURLPath.ToLower().Contains("crsdev") || xFullURLPath.ToLower().Contains("crsdebug"))
                    {
                        xImageURLRoot = "http://dev.hostbase.example";
                    }


                    #region Venue Gallery Images
                    if (!SdlDB.ListIsNullOrEmpty(xGalleryImages))
                    {
                        for (int i = 0; i < xGalleryImages.Count; i++)
                        {
                            // Only gallery images with a positive tag are sent. RoomID=0 marks
                            // them as venue images, and '&' is written as &amp; because the URL
                            // sits inside XML text.
                            if (xGalleryImages[i].BDCTagID > 0)
                            {
                                xSB.Append("<ImageItem><ImageFormat Main=\"" + booleantoBinary(xGalleryImages[i].IsMain) + "\">");
                                xSB.Append("<URL>" + xImageURLRoot + "/ImageRQ/ImageRQ.asmx/GetImage?VenueID=" + pChannelProperty.VenueID + "&amp;ImageID=" + xGalleryImages[i].ImageID + "&amp;RoomID=0</URL>");
                                xSB.Append("</ImageFormat>");
                                xSB.Append("<TPA_Extensions>");
                                xSB.Append("<ImageTags>");
                                xSB.Append("<ImageTag ID=\"" + xGalleryImages[i].BDCTagID + "\"/>");
                                xSB.Append("</ImageTags>");
                                xSB.Append("</TPA_Extensions>");
                                xSB.Append("</ImageItem>");
                            }
                        }
                    }
                    #endregion Venue Gallery Images

                    #region RoomType Images
                    if (mWebRoomTypes != null && mWebRoomTypes.Length > 0)
                    {
                        if (mWebRoomTypes.Any(type => !SdlDB.ListIsNullOrEmpty(type.ImagesLoaded)))
                        {
                            for (int i = 0; i < mWebRoomTypes.Length; i++)
                            {
                                // The tag IDs and main flags are looked up once for each room type
                                // and then shared by that room type's image slots.
                                SdlRoomType.BDCImageTags xBDCTags = SdlRoomType.GetBookingComImageTagIDs(mWebRoomTypes[i].VenueID, mWebRoomTypes[i].ProductTypeID);

                                foreach (int xImageNo in mWebRoomTypes[i].ImagesLoaded)
                                {
                                    bool xMain = false;
                                    int xBDCTag = -1;

                                    // ImagesLoaded holds slot numbers from 1 to 4. Any other
                                    // number leaves the tag at -1, and that image is skipped.
                                    switch (xImageNo)
                                    {
                                        case 1:
                                            xBDCTag = xBDCTags.Image1TagID;
                                            xMain = xBDCTags.IsMain1;
                                            break;
                                        case 2:
                                            xBDCTag = xBDCTags.Image2TagID;
                                            xMain = xBDCTags.IsMain2;
                                            break;
                                        case 3:
                                            xBDCTag = xBDCTags.Image3TagID;
                                            xMain = xBDCTags.IsMain3;
                                            break;
                                        case 4:
                                            xBDCTag = xBDCTags.Image4TagID;
                                            xMain = xBDCTags.IsMain4;
                                            break;
                                    }

                                    if (xBDCTag > 0)
                                    {
                                        xSB.Append("<ImageItem><ImageFormat Main=\"" + booleantoBinary(xMain) + "\">");
                                        // The slot number is sent as ImageID and the room's
                                        // ProductTypeID as RoomID. For example, slot 2 of product
                                        // 40 gives ImageID=2 and RoomID=40.
                                        xSB.Append("<URL>" + xImageURLRoot + "/ImageRQ/ImageRQ.asmx/GetImage?VenueID=" + pChannelProperty.VenueID + "&amp;ImageID=" + xImageNo + "&amp;RoomID=" + mWebRoomTypes[i].ProductTypeID + "</URL>");
                                        xSB.Append("</ImageFormat>");
                                        xSB.Append("<TPA_Extensions>");
                                        xSB.Append("<ImageTags>");
                                        xSB.Append("<ImageTag ID=\"" + xBDCTag + "\"/>");
                                        xSB.Append("</ImageTags>");
                                        xSB.Append("</TPA_Extensions>");
                                        xSB.Append("</ImageItem>");
                                    }
                                }
                            }
                        }
                    }
                    #endregion RoomType Images

                    xSB.Append("</ImageItems></MultimediaDescription></MultimediaDescriptions>");
                }
                #endregion

                #region Star Grading
                // A star grading of zero or less leaves out AffiliationInfo.
                if (pChannelProperty.StarGrading > 0)
                {
                    xSB.Append("<AffiliationInfo><Awards><Award Provider=\"Star rating\" Rating=\"" + pChannelProperty.StarGrading + "\"/></Awards></AffiliationInfo>");
                }
                #endregion

                #region Additional Venue Details - Standard Phrases

                // Every standard phrase is always sent, each with its Enabled flag. Their options,
                // such as the renovation dates and deposit details, are sent even when the phrase
                // is disabled.
                xSB.Append("<TPA_Extensions><StandardPhrases>");
                #region Key Collection
                xSB.Append("<StandardPhrase Name=\"KeyCollection\" Enabled=\"" + booleantoBinary(pChannelProperty.GuestIdentification) + "\">");
                xSB.Append("<Options>");
                // These options reuse the physical address, city and postal code that were escaped
                // for the physical location contact.
                xSB.Append("<Option Name=\"KeyCollectionAddressLine\">" + xPhysicalAddress + "</Option>");
                xSB.Append("<Option Name=\"KeyCollectionCityName\">" + xPhysicalCity + "</Option>");
                xSB.Append("<Option Name=\"KeyCollectionPostalCode\">" + xPhysicalCode + "</Option>");
                xSB.Append("</Options>");
                xSB.Append("</StandardPhrase>");
                #endregion
                #region Guest ID
                xSB.Append("<StandardPhrase Name=\"GuestIdentification\" Enabled=\"" + booleantoBinary(pChannelProperty.GuestIdentification) + "\"/>");
                #endregion
                #region Inform Arrival Time
                xSB.Append("<StandardPhrase Name=\"InformArrivalTime\" Enabled=\"" + booleantoBinary(pChannelProperty.InformArrivalTime) + "\"/>");
                #endregion
                #region Pay Before Stay
                xSB.Append("<StandardPhrase Name=\"PayBeforeStay\" Enabled=\"" + booleantoBinary(pChannelProperty.PayBeforeStay) + "\"/>");
                #endregion
                #region Renovation
                xSB.Append("<StandardPhrase Name=\"Renovation\" Enabled=\"" + booleantoBinary(pChannelProperty.Renovation) + "\">");
                xSB.Append("<Options>");
                // Both renovation dates are formatted as yyyy-MM-dd regardless of the Renovation
                // flag.
                xSB.Append("<Option Name=\"RenovationFrom\">" + pChannelProperty.RenovationFrom.ToString("yyyy-MM-dd") + "</Option>");
                xSB.Append("<Option Name=\"RenovationUntil\">" + pChannelProperty.RenovationTo.ToString("yyyy-MM-dd") + "</Option>");
                xSB.Append("</Options>");
                xSB.Append("</StandardPhrase>");
                #endregion
                #region Security Deposit
                xSB.Append("<StandardPhrase Name=\"SecurityDeposit\" Enabled=\"" + booleantoBinary(pChannelProperty.SecurityDeposit) + "\">");
                xSB.Append("<Options>");
                // The deposit amount uses invariant formatting. The collect and return text fields
                // are escaped, and the day count is written as a plain number.
                xSB.Append("<Option Name=\"SecurityDepositAmount\">" + pChannelProperty.SecurityDepositAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</Option>");
                xSB.Append("<Option Name=\"SecurityDepositCollectMethod\">" + SecurityElement.Escape(pChannelProperty.SecurityDepositCollectMethod) + "</Option>");
                xSB.Append("<Option Name=\"SecurityDepositCollectWhen\">" + SecurityElement.Escape(pChannelProperty.SecurityDepositCollectWhen) + "</Option>");
                xSB.Append("<Option Name=\"SecurityDepositCollectNumDays\">" + pChannelProperty.SecurityDepositCollectNumDays.ToString() + "</Option>");
                xSB.Append("<Option Name=\"SecurityDepositReturnMethod\">" + SecurityElement.Escape(pChannelProperty.SecurityDepositReturnMethod) + "</Option>");
                xSB.Append("<Option Name=\"SecurityDepositReturnWhen\">" + SecurityElement.Escape(pChannelProperty.SecurityDepositReturnWhen) + "</Option>");
                xSB.Append("</Options>");
                xSB.Append("</StandardPhrase>");
                #endregion
                #region Tattoo Restriction
                xSB.Append("<StandardPhrase Name=\"TattooRestriction\" Enabled=\"" + booleantoBinary(pChannelProperty.TattooRestriction) + "\"/>");
                #endregion
                xSB.Append("</StandardPhrases></TPA_Extensions>");

                #endregion

                #region End

                // Closes the three outermost elements that were opened at the start of the
                // document.
                xSB.Append("</HotelDescriptiveContent></HotelDescriptiveContents></OTA_HotelDescriptiveContentNotifRQ>");
                #endregion

                #region URL
                List<ExtraHeader> xExtraHeaders = new List<ExtraHeader>();
                // Basic authentication is built by getAuthentication for this venue and channel,
                // passing the current HotelCode, which is empty for a new property.
                xExtraHeaders.Add(new ExtraHeader("Authorization", "Basic " + getAuthentication(pVenue, (int)SdlChannel.Channels.BookingCom_NEW, true, pChannelProperty.HotelCode)));
                // The whole document is POSTed as text/xml to mHotelURL. The request struct
                // carries the venue, channel, hotel code and log type used by doWebRequest.
                xResponse = doWebRequest(new RequestStruct { VenueID = pVenue.VenueID, ExtraHeaders = xExtraHeaders, ChannelID = (int)SdlChannel.Channels.BookingCom_NEW, LogType = SdlDB.LogType.EXCEPTION, HotelCode = pChannelProperty.HotelCode, Method = "POST", URL = mHotelURL, ContentType = "text/xml", Data = xSB.ToString() });
                #endregion
                #region
                // Success is decided by a plain substring match on "Success"; any other reply,
                // including an empty one, is treated as a failure.
                if (!string.IsNullOrEmpty(xResponse) && xResponse.Contains("Success"))
                {
                    if (xNew) //If Hotel is a New one then get the new Hotel Code
                    {
                        // For a new property, the outcome depends on whether the hotel code can be
                        // read from the response. getBookingComHotelCode also stores that code on
                        // pChannelProperty and fills pMessage.
                        if (!getBookingComHotelCode(ref pChannelProperty, xResponse, out pMessage))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // retrieveErrorMessage pulls readable error text out of the raw response and
                    // adds it after the fixed heading.
                    pMessage = "Error Uploading Venue Details to Booking.com.\n";
                    pMessage += retrieveErrorMessage(xResponse);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions use the same heading, with error text taken from the exception
                // message, and the exception is also written to the API log for the venue.
                pMessage = "Error Uploading Venue Details to Booking.com.\n";
                pMessage += retrieveErrorMessage(ex.Message);
                SdlDB.APIWriteLog(pChannelProperty.VenueID, ex, SdlDB.LogType.EXCEPTION);
            }

            // A successful overlay reaches this point with pMessage still empty and returns true.
            // A failed response returns false with pMessage already set.
            if (!string.IsNullOrEmpty(xResponse))
            {
                return xResponse.Contains("Success"); //No Need to Log Message to CRS as this is an API Specific Error the User Must Handle and Adjust Accordingly.
            }
            else
            {
                return false;
            }
        }
    }
}
