/*
 * Normalises Newtonsoft JSON tokens into single objects or arrays, and checks a venue record
 * against the details Booking.com needs before an upload. getToken reduces an array to its first
 * element and turns a bare property into a parsed object; getArray builds on it and wraps a lone
 * child in a one-element array so callers can always iterate. CheckMinREQD adds one line per
 * missing or invalid field to pMessage and returns true only when no line was added. It also reads
 * the class field mWebRoomTypes, so room types need to be loaded before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPMS2CRS;

namespace WEB2API
{
    public partial class BookingCom
    {
        #region Static methods
        /// <summary>
        /// Normalises pToken through getToken, then reads pChildNode from the result. For example,
        /// a child "room" holding one object comes back as a one-element array, while a child that
        /// is already an array is returned unchanged. The child must exist, because its Type is
        /// read directly.
        /// </summary>
        static Newtonsoft.Json.Linq.JArray getArray(Newtonsoft.Json.Linq.JToken pToken, string pChildNode)
        {
            Newtonsoft.Json.Linq.JToken lToken = getToken(pToken);
            lToken = lToken[pChildNode];

            if (lToken.Type == Newtonsoft.Json.Linq.JTokenType.Array)
            {
                return (Newtonsoft.Json.Linq.JArray)lToken;
            }

            // A non-array child is wrapped so callers see the same array shape whether the JSON
            // held one item or several.
            Newtonsoft.Json.Linq.JArray lArray = new Newtonsoft.Json.Linq.JArray();
            lArray.Add(lToken);

            return lArray;
        }

        /// <summary>A lone element (converted to an object) or several (an array), as a list.</summary>
        static Newtonsoft.Json.Linq.JArray getList(Newtonsoft.Json.Linq.JToken pToken)
        {
            // An existing array is returned as it is; any other token becomes the only item of a
            // new array.
            return pToken as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray(pToken);
        }

        /// <summary>
        /// Makes object-style indexing possible whatever shape the incoming token has.
        /// </summary>
        static Newtonsoft.Json.Linq.JToken getToken(Newtonsoft.Json.Linq.JToken pToken)
        {
            switch (pToken.Type)
            {
                case Newtonsoft.Json.Linq.JTokenType.Array:
                    // Only the first element is kept and any others are ignored; an empty array
                    // has no index 0, so this throws.
                    return pToken[0];

                case Newtonsoft.Json.Linq.JTokenType.Property:
                    // A property serialises as "name": value, and the braces make it a
                    // one-property object again. For example, "city": "X" becomes {"city":"X"}.
                    return Newtonsoft.Json.Linq.JObject.Parse("{" + pToken.ToString() + "}");

                default:
                    return pToken;
            }
        }

        static bool CheckMinREQD(ChannelProperty pVenue, List<SdlRoomType.PolicySetup> pBDCCancelPolicies, out string pMessage)
        {
            // Must start empty, because each check uses emptiness to decide whether to add a
            // newline before its message.
            pMessage = string.Empty;

            try
            {
                // Booking.com requires these details before uploading:

                if (string.IsNullOrEmpty(pVenue.PhysicalAddress))
                {
                    // A newline goes only before the second and later messages, so two failures
                    // read "A\nB", with no leading or trailing newline.
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Physical Address not specified";
                }
                if (string.IsNullOrEmpty(pVenue.PhysicalCity))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Physical City not specified";
                }
                if (string.IsNullOrEmpty(pVenue.PhysicalCode))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Physical Code not specified";
                }
                if (pVenue.PhysicalCountryID <= 0)
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Physical CountryID not specified";
                }
                if (string.IsNullOrEmpty(pVenue.PostalAddress))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Postal Address not specified";
                }
                if (string.IsNullOrEmpty(pVenue.PostalCity))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Postal City not specified";
                }
                if (string.IsNullOrEmpty(pVenue.PostalCode))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Postal Code not specified";
                }
                if (pVenue.PostalCountryID <= 0)
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Postal CountryID not specified";
                }

                if (string.IsNullOrEmpty(pVenue.AdminFirstname))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Admin Firstname not specified";
                }
                if (string.IsNullOrEmpty(pVenue.AdminLastname))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Admin Lastname not specified";
                }
                if (string.IsNullOrEmpty(pVenue.AdminEmail))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Admin Email not specified";
                }
                if (string.IsNullOrEmpty(pVenue.AdminTell))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Admin Tell not specified";
                }
                else if (pVenue.AdminTell.StartsWith("+") == false)
                {
                    // A number without a leading "+" is reported even when present. For example,
                    // "0211234567" fails and "+27211234567" passes.
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Admin Tell not valid, Country code required";
                }

                // Exactly 0 is treated as unset, so a real coordinate of 0 is reported here too.
                if (pVenue.Latitude == 0)
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Latitude not Specified";
                }
                if (pVenue.Longitude == 0)
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Longitude not Specified";
                }
                // A result of zero or less from getPTC for this venue type is reported as
                // unsupported.
                if (getPTC(pVenue.VenueType) <= 0)
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue Type not Supported";
                }
                
                if (string.IsNullOrEmpty(pVenue.WebDescriptionShort))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Venue web description not specified";
                }
                // A null or empty policy list skips this check. Each policy for which
                // getCancelPolicy returns an empty string adds one message, followed on its own
                // line by any detail that getCancelPolicy put in lInfo.
                if (pBDCCancelPolicies != null && pBDCCancelPolicies.Count > 0)
                {
                    for (int i = 0; i < pBDCCancelPolicies.Count; i++)
                    {
                        string lInfo = string.Empty;
                        if (string.IsNullOrEmpty(getCancelPolicy(pBDCCancelPolicies[i], out lInfo)))
                        {
                            if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                            pMessage += "Cancellation policy not supported";
                            if (!string.IsNullOrEmpty(lInfo)) pMessage += "\n" + lInfo;
                        }
                    }
                }

                if (string.IsNullOrEmpty(pVenue.PropertyName))
                {
                    if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                    pMessage += "Booking.com venue name not specified";
                }

                // The four description fields and the day count are required only when a security
                // deposit is enabled.
                if (pVenue.SecurityDeposit)
                {
                    if (string.IsNullOrEmpty(pVenue.SecurityDepositReturnWhen))
                    {
                        if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                        pMessage += "'Security deposit return when' not specified";
                    }
                    if (string.IsNullOrEmpty(pVenue.SecurityDepositReturnMethod))
                    {
                        if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                        pMessage += "'Security deposit return method' not specified";
                    }
                    if (string.IsNullOrEmpty(pVenue.SecurityDepositCollectWhen))
                    {
                        if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                        pMessage += "'Security deposit collect when' not specified";
                    }
                    if (string.IsNullOrEmpty(pVenue.SecurityDepositCollectMethod))
                    {
                        if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                        pMessage += "'Security deposit collect method' not specified";
                    }
                    // Only 0, 3, 7 or 30 days pass. For example, 14 adds a message.
                    if (pVenue.SecurityDepositCollectNumDays != 0 && pVenue.SecurityDepositCollectNumDays != 3 && pVenue.SecurityDepositCollectNumDays != 7 && pVenue.SecurityDepositCollectNumDays != 30)
                    {
                        if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                        pMessage += "'Security deposit number days' only accepts: 0, 3, 7, 30";
                    }
                }

                // The check runs once per room type, so each room type without facility ID 59 or
                // 61 adds its own copy of the message, but only when kichenetteEnforced returns
                // true for the venue type.
                if (mWebRoomTypes != null && mWebRoomTypes.Length > 0)
                {
                    foreach (SdlRoomType lRT in mWebRoomTypes)
                    {
                        if ((lRT.Facilities.Any(f => f.BookingComFacilityID == 59 || f.BookingComFacilityID == 61) == false) && kichenetteEnforced(pVenue.VenueType))
                        {
                            if (!string.IsNullOrEmpty(pMessage)) pMessage += "\n";
                            pMessage += "Room amenities Kitchen or kichenette is mandatory when Booking.com property type '" + pVenue.VenueType + "' is selected";
                        }
                    }
                }

                // The closing prompt is added only when something was reported, so an empty
                // message still means the venue passed.
                if (!string.IsNullOrEmpty(pMessage))
                {
                    pMessage += "\n\nPlease update these details and try again";
                }
            }
            catch (Exception ex)
            {
                // An exception replaces any messages gathered so far with a generic upload error
                // and the processed exception text. The message is then non-empty, so the method
                // returns false.
                pMessage = "Error Uploading Venue Details to Booking.com.\n";
                pMessage += retrieveErrorMessage(ex.Message);
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.FreeSell);
            }

            // Returns true only when no check added text.
            return (string.IsNullOrEmpty(pMessage));
        }
        #endregion
    }
}
