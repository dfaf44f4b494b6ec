/*
 * Fetches each sales channel's room and rate codes for a venue and turns them into text tables,
 * and registers a MyAllocator vendor endpoint. GetRoomCodes is the one public entry for codes and
 * maps a numeric option onto a private per-channel method. Each channel method reads the venue's
 * room infos and posts one request per distinct hotel code. It logs the request and response
 * through SdlDB and appends either the table from SPMS2CRS.SRS.GenerateCodesTable or a failure
 * line to one returned string. The MyAllocator calls share the configured base URL, the
 * certificate callback and HideSecret, which masks the user token or password before anything is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using System.Xml.Linq;
using SPMS2CRS;

namespace WEB2API
{
    /// <summary>
    /// Holds static helpers only and no instance state; the one shared value is the MyAllocator
    /// base address.
    /// </summary>
    public class SRS
    {
        /// <summary>
        /// Read once, when the type is first used. If the MyAllocatorURL app setting is absent, the
        /// public MyAllocator API host is used instead. Endpoint paths, including their API version
        /// segment, are appended to it at each call.
        /// </summary>
        private static readonly string mMyAllocatorURL = System.Configuration.ConfigurationManager.AppSettings["MyAllocatorURL"] ?? "https://api.myallocator.com";
        /// <summary>
        /// Builds Booking.com code tables for every distinct hotel code in the venue's Booking.com
        /// room infos. Credentials are checked first, so a venue without a username or password
        /// gets a short message and no request is sent. For each hotel, an XML request carrying
        /// username, password and hotel_id is posted to the roomrates endpoint. The room elements
        /// of a good response go to GenerateCodesTable, with null for rate plans.
        /// </summary>
        private static string bookingComCodes(int pVenueID)
        {
            String url = BookingCom.mBookingComURL + "/hotels/xml/roomrates";
            String responseFromServer = String.Empty;
            String Username = String.Empty;
            String Password = String.Empty;
            Boolean error = false;

            Username = SdlVenues.getUserName(pVenueID,SPMS2CRS.SdlReservation.SyncType.BookingCom);
            Password = SdlVenues.getPassword(pVenueID,SPMS2CRS.SdlReservation.SyncType.BookingCom);

            if (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password))
            {
                return "Venue is NOT set up for Booking.com";
            }
            

            // A null or empty list ends the method with the database message at the end rather
            // than an empty string.
            List<SdlRoomType.RoomInfo> hotelInfos = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.BookingCom, pVenueID, false);
            String returnString = String.Empty;
            List<String> hotelIDs = new List<String>();
            String venueName = SdlVenue.GetVenueName(pVenueID);
            if (hotelInfos != null && hotelInfos.Count > 0)
            {
                foreach (SdlRoomType.RoomInfo hotelInfo in hotelInfos)
                {
                    // Several room infos can share one hotel, so the list keeps the first of each
                    // code and each hotel is requested once. Example: codes A, A, B lead to two
                    // requests, A then B. An empty code is also recorded here and then skipped by
                    // the check below.
                    if (hotelIDs.Contains(hotelInfo.HotelCode))
                    {
                        continue;
                    }
                    else
                    {
                        hotelIDs.Add(hotelInfo.HotelCode);
                    }

                    String HotelCode = hotelInfo.HotelCode;

                    if (!String.IsNullOrEmpty(HotelCode))
                    {
                        // Reset for each hotel so that the previous hotel's response or error flag
                        // can't carry over into this one's result.
                        responseFromServer = String.Empty; error = false;
                        try
                        {
                            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                            webRequest.Method = "POST";
                            webRequest.ContentType = "text/xml";
                            webRequest.Accept = "text/xml";

                            // XElement escapes the credential and code values as element text, so
                            // they can't change the XML structure.
                            XElement postData = new XElement("request",
                                                             new XElement("username", Username),
                                                             new XElement("password", Password),
                                                             new XElement("hotel_id", HotelCode)
                                                             );

                            byte[] byteArray = Encoding.UTF8.GetBytes(postData.ToString());

                            // ContentLength must equal the byte count of the UTF-8 body and has to
                            // be set before the request stream is opened.
                            webRequest.ContentLength = byteArray.Length;
                            using (Stream dataStream = webRequest.GetRequestStream())
                            {
                                dataStream.Write(byteArray, 0, byteArray.Length);
                            }

                            using (WebResponse webResponse = webRequest.GetResponse())
                            {
                                if (webResponse == null)
                                {
                                    error = true;
                                }
                                else
                                {
                                    using (Stream responseStream = webResponse.GetResponseStream())
                                    {
                                        using (StreamReader responseReader = new StreamReader(responseStream))
                                        {
                                            responseFromServer = responseReader.ReadToEnd().Trim();

                                            // A failure body is detected by substring match. It is
                                            // still logged, with an ERROR prefix, and then skipped
                                            // when tables are built.
                                            if (responseFromServer.Contains("fault code"))
                                            {
                                                error = true;
                                            }

                                            SdlDB.WriteLog(error ? "ERROR - " + responseFromServer : responseFromServer, pVenueID, SdlDB.LogType.BOOKINGDOTCOM, false);
                                        }
                                    }
                                }

                            }
                        }
                        catch (WebException webEx)
                        {
                            // Network and HTTP errors are logged and swallowed. responseFromServer
                            // stays empty, so this hotel gets the fetch-failed line and the loop
                            // moves on to the next hotel.
                            SdlDB.APIWriteLog(pVenueID, webEx, SPMS2CRS.SdlDB.LogType.BOOKINGDOTCOM);
                        }
                        catch (Exception ex)
                        {
                            SdlDB.APIWriteLog(pVenueID, ex, SPMS2CRS.SdlDB.LogType.BOOKINGDOTCOM);
                        }

                        if (!String.IsNullOrEmpty(responseFromServer) && !error)
                        {

                            try
                            {
                                // A body that isn't XML, or one without a root element, throws
                                // here or below. The catch turns it into a read-failure line
                                // instead of an exception.
                                XmlDataDocument xmldoc = new XmlDataDocument();
                                xmldoc.LoadXml(responseFromServer);
                                XmlElement xmlResponse = xmldoc.DocumentElement;
                                // Tables for several hotels are concatenated in request order.
                                returnString += SPMS2CRS.SRS.GenerateCodesTable(SdlDB.ChannelID.BOOKINGDOTCOM, venueName, xmlResponse.GetElementsByTagName("room"), null, hotelInfo.HotelCode);
                            }
                            catch 
                            {
                                returnString += "\nFailed to Read the Data.";
                            }
                        }
                        else
                        {
                            // Reached after a fault body, a null response or a caught exception.
                            returnString += "\nFetching Room Information Failed.";
                        }
                    }
                }
            }
            else
            {
                return "Could not load room details from database";
            }

            return returnString;
        }
        /// <summary>
        /// Builds Agoda code tables in the same way as the Booking.com method, but without stored
        /// credentials. The request goes to the venue's Agoda service URL from SdlVenues as a type
        /// 5 XML query for each property id. Both the room and the rateplan elements of the
        /// response are passed on. The hotel id shown comes from the response when the response
        /// supplies one.
        /// </summary>
        private static string agodaCodes(int pVenueID)
        {
            String responseFromServer = String.Empty;

            Boolean error = false;

            List<SdlRoomType.RoomInfo> hotelInfos = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.Agoda, pVenueID, false);
            String returnString = String.Empty;
            List<String> hotelIDs = new List<String>();
            String venueName = SdlVenue.GetVenueName(pVenueID);
            if (hotelInfos != null && hotelInfos.Count > 0)
            {
                foreach (SdlRoomType.RoomInfo hotelInfo in hotelInfos)
                {
                    String HotelCode = hotelInfo.HotelCode;

                    // Deduplication happens before the empty check, so an empty code produces the
                    // not-set-up line only once.
                    if (hotelIDs.Contains(HotelCode))
                    {
                        continue;
                    }
                    else
                    {
                        hotelIDs.Add(HotelCode);
                    }

                    if (!String.IsNullOrEmpty(HotelCode))
                    {
                        responseFromServer = String.Empty; error = false;
                        try
                        {
                            // The service URL is looked up again for each hotel.
                            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(SdlVenues.GetServiceURL(pVenueID, SdlReservation.SyncType.Agoda));
                            webRequest.Method = "POST";
                            webRequest.ContentType = "text/xml";
                            webRequest.KeepAlive = false;

                            // The timestamp attribute is the number of whole milliseconds since
                            // the Unix epoch in UTC; for example, 2.5 seconds after the epoch
                            // gives 2500.
                            String XML = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>" +
                                         "<request timestamp=\"" + Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString() + "\" type=\"5\">" +
                                         "<criteria language=\"EN\">" +
                                         "<property id=\"" + HotelCode + "\">" +
                                         "</property>" +
                                         "</criteria>" +
                                         "</request>";

                            // The request is logged before it is sent; it holds no credentials, so
                            // it is written without masking.
                            SdlDB.WriteLog(XML, pVenueID, SdlDB.LogType.AGODA, false);

                            byte[] byteArray = Encoding.UTF8.GetBytes(XML);

                            webRequest.ContentLength = byteArray.Length;
                            using (Stream dataStream = webRequest.GetRequestStream())
                            {
                                dataStream.Write(byteArray, 0, byteArray.Length);
                            }

                            using (WebResponse webResponse = webRequest.GetResponse())
                            {
                                if (webResponse == null)
                                {
                                    error = true;
                                }
                                else
                                {
                                    using (Stream responseStream = webResponse.GetResponseStream())
                                    {
                                        using (StreamReader responseReader = new StreamReader(responseStream))
                                        {
                                            responseFromServer = responseReader.ReadToEnd().Trim();

                                            // Any occurrence of the word errors in the body marks
                                            // the whole response as failed, even if rooms are also
                                            // present.
                                            if (responseFromServer.Contains("errors"))
                                            {
                                                error = true;
                                            }

                                            SdlDB.WriteLog(error ? "ERROR - " + responseFromServer : responseFromServer, pVenueID, SdlDB.LogType.AGODA, false);
                                        }
                                    }
                                }

                            }
                        }
                        catch (WebException webEx)
                        {
                            SdlDB.APIWriteLog(pVenueID, webEx, SPMS2CRS.SdlDB.LogType.AGODA);
                        }
                        catch (Exception ex)
                        {
                            SdlDB.APIWriteLog(pVenueID, ex, SdlDB.LogType.AGODA);
                        }

                        if (!String.IsNullOrEmpty(responseFromServer) && !error)
                        {

                            try
                            {
                                XmlDataDocument xmldoc = new XmlDataDocument();
                                xmldoc.LoadXml(responseFromServer);
                                XmlElement xmlResponse = xmldoc.DocumentElement;
                                // The first property element with a non-empty name attribute
                                // supplies the id passed to the table; if none has one, the stored
                                // hotel code is used. A property element with no name attribute
                                // throws here and ends in the read-failure line.
                                XmlNodeList propertyNodes = xmlResponse.GetElementsByTagName("property");
                                string actualHotelId = string.Empty;
                                foreach (XmlNode propertyNode in propertyNodes)
                                {
                                    actualHotelId = propertyNode.Attributes["name"].Value;
                                    if (!string.IsNullOrEmpty(actualHotelId))
                                    {
                                        break;
                                    }
                                }

                                if (string.IsNullOrEmpty(actualHotelId))
                                {
                                    actualHotelId = hotelInfo.HotelCode;
                                }

                                returnString += SPMS2CRS.SRS.GenerateCodesTable(SPMS2CRS.SdlDB.ChannelID.AGODA, venueName, xmlResponse.GetElementsByTagName("room"), xmlResponse.GetElementsByTagName("rateplan"), actualHotelId);
                            }
                            catch 
                            {
                                returnString += "\nFailed to Read the Data.";
                            }
                        }
                        else
                        {
                            returnString += "\nFetching Room Information Failed.";
                        }
                    }
                    else
                    {
                        // Reached only for an empty stored code.
                        returnString += "\nVenue is NOT set up for Agoda";
                    }
                }
            }
            else
            {
                return "Could not load room details from database";
            }

            return returnString;
        }

        /// <summary>
        /// Option 30 lands here. No request is made, and the fixed message is returned as the
        /// result text.
        /// </summary>
        private static string expediaCodes(int pVenueID)
        {
            return "Sorry, Not Yet Implemented";
        }

        /// <summary>
        /// Builds MyAllocator room tables for each distinct property code stored for the venue,
        /// posting a JSON RoomList request that carries the venue's MyAllocator user token. Unlike
        /// the XML channels, the raw JSON body is handed to GenerateCodesTable. Here its boolean
        /// argument is true; the properties method below passes false.
        /// </summary>
        private static string myAllocatorCodes(int pVenueID)
        {
            String responseFromServer = String.Empty, returnString = string.Empty;

            Boolean error = false;

            List<SdlRoomType.RoomInfo> hotelInfos = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.MyAllocator, pVenueID, false);
            List<String> hotelIDs = new List<String>();
            // The venue record supplies the user token and the display name, and is fetched once
            // for all hotels.
            SdlVenues.APIVenue venue = SdlVenues.getAPIVenue(pVenueID);

            RateRule.GetIntegratorCodes(SdlDB.ChannelID.MYAllocator, -1);
            if (hotelInfos != null && hotelInfos.Count > 0)
            {
                foreach (SdlRoomType.RoomInfo hotelInfo in hotelInfos)
                {
                    if (hotelIDs.Contains(hotelInfo.HotelCode))
                    {
                        continue;
                    }
                    else
                    {
                        hotelIDs.Add(hotelInfo.HotelCode);
                    }

                    if (!string.IsNullOrEmpty(hotelInfo.HotelCode))
                    {
                        responseFromServer = String.Empty; error = false;

                        // Each hotel gets a new request. HTTP 1.0 with keep-alive off means no
                        // connection is reused between calls.
                        HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(mMyAllocatorURL + "/pms/v201804/json/RoomList");
                        WEB2API.TLSValidator.OverrideValidation();
                        // The callback accepts the server certificate only when the handshake
                        // reports no policy errors.
                        http.ServerCertificateValidationCallback = ValidateServerCertificate;
                        http.ProtocolVersion = HttpVersion.Version10;
                        http.Method = "POST";
                        http.ContentType = "application/json";
                        http.KeepAlive = false;
                        // The JSON body is built elsewhere from the request kind, the token and
                        // the hotel code.
                        string jsonText = SPMS2CRS.SRS.GetMyAllocatorRequest(SPMS2CRS.SRS.MyAllocatorRequests.CODES, venue.MyAllocatorUserToken, hotelInfo.HotelCode);

                        // The user token is replaced by asterisks before the body is logged.
                        SPMS2CRS.SdlDB.WriteLog(HideSecret(jsonText, venue.MyAllocatorUserToken), pVenueID, SdlDB.LogType.MYALLOCATOR, false);
                        byte[] byteArray = Encoding.UTF8.GetBytes(jsonText);

                        http.ContentLength = byteArray.Length;

                        try
                        {
                            using (Stream dataStream = http.GetRequestStream())
                            {
                                dataStream.Write(byteArray, 0, byteArray.Length);
                            }

                            using (WebResponse response = http.GetResponse())
                            {
                                if (response == null)
                                {
                                    error = true;
                                }
                                else
                                {
                                    using (Stream stream = response.GetResponseStream())
                                    {
                                        using (StreamReader sr = new StreamReader(stream))
                                        {
                                            responseFromServer = sr.ReadToEnd().Trim();

                                            if (responseFromServer.Contains("errors"))
                                            {
                                                error = true;
                                            }

                                            SdlDB.WriteLog(error ? "ERROR - " + responseFromServer : responseFromServer, pVenueID, SdlDB.LogType.MYALLOCATOR, false);
                                        }
                                    }
                                }

                            }
                        }
                        catch (WebException ex)
                        {
                            SdlDB.APIWriteLog(venue.VenueID, ex, SdlDB.LogType.MYALLOCATOR);
                            try
                            {
                                // The error response is disposed so that its connection is
                                // released. A failure while disposing is ignored because the error
                                // has already been logged.
                                if (ex.Response != null)
                                {
                                    ex.Response.Dispose();
                                }
                            }
                            catch { }
                        }
                        catch (Exception ex)
                        {
                            SdlDB.APIWriteLog(venue.VenueID, ex, SdlDB.LogType.MYALLOCATOR);
                        }

                        // Any non-empty body goes to the table builder, even one that contains
                        // errors. Only an empty body gives the fetch-failed line.
                        if (!String.IsNullOrEmpty(responseFromServer) || (!String.IsNullOrEmpty(responseFromServer) && !error))
                        {
                            try
                            {
                                returnString += SPMS2CRS.SRS.GenerateCodesTable(SdlDB.ChannelID.MYAllocator, venue.Name, true, responseFromServer, hotelInfo.HotelCode);
                            }
                            catch (Exception ex)
                            {
                                // The exception message is appended here, unlike in the XML
                                // channels, so a parse failure shows its cause in the output.
                                returnString += "\nFailed to Read the Data. " + ex.Message;
                            }
                        }
                        else
                        {
                            returnString += "\nFetching Room Information Failed.";
                        }
                    }
                    else
                    {
                        // Reached for an empty property code; deduplication makes this line appear
                        // at most once.
                        returnString += "\nVenue is NOT set up for MyAllocator";
                    }
                }
            }
            else
            {
                return "Could not load room details from database";
            }

            return returnString;
        }

        /// <summary>
        /// Lists the MyAllocator properties visible to the venue's user token with a single
        /// PropertyList request. It reads no room infos, so it also works for a venue that has no
        /// MyAllocator rows. The body goes to GenerateCodesTable with false and an empty hotel
        /// code.
        /// </summary>
        private static string getMyAllocatorProperties(int pVenueID)
        {
            String responseFromServer = String.Empty, returnString = string.Empty;

            Boolean error = false;

            SdlVenues.APIVenue venue = SdlVenues.getAPIVenue(pVenueID);
            RateRule.GetIntegratorCodes(SdlDB.ChannelID.MYAllocator, -1);

            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(mMyAllocatorURL + "/pms/v201804/json/PropertyList");
            WEB2API.TLSValidator.OverrideValidation();
            http.ServerCertificateValidationCallback = ValidateServerCertificate;
            http.ProtocolVersion = HttpVersion.Version10;
            http.Method = "POST";
            http.ContentType = "application/json";
            http.KeepAlive = false;
            // HOTELSLIST takes an empty hotel code, so the token alone selects the properties.
            string jsonText = SPMS2CRS.SRS.GetMyAllocatorRequest(SPMS2CRS.SRS.MyAllocatorRequests.HOTELSLIST, venue.MyAllocatorUserToken, string.Empty);

            SPMS2CRS.SdlDB.WriteLog(HideSecret(jsonText, venue.MyAllocatorUserToken), pVenueID, SdlDB.LogType.MYALLOCATOR, false);
            byte[] byteArray = Encoding.UTF8.GetBytes(jsonText);

            http.ContentLength = byteArray.Length;

            try
            {
                using (Stream dataStream = http.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                using (WebResponse response = http.GetResponse())
                {
                    if (response == null)
                    {
                        error = true;
                    }
                    else
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                responseFromServer = sr.ReadToEnd().Trim();

                                if (responseFromServer.Contains("errors"))
                                {
                                    error = true;
                                }

                                SdlDB.WriteLog(error ? "ERROR - " + responseFromServer : responseFromServer, pVenueID, SdlDB.LogType.MYALLOCATOR, false);
                            }
                        }
                    }

                }
            }
            catch (WebException ex)
            {
                SdlDB.APIWriteLog(venue.VenueID, ex, SdlDB.LogType.MYALLOCATOR);
                try
                {
                    if (ex.Response != null)
                    {
                        ex.Response.Dispose();
                    }
                }
                catch {
                    //ignore
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(venue.VenueID, ex, SdlDB.LogType.MYALLOCATOR);
            }

            // As with room codes, any non-empty body is passed on, and only an empty one yields
            // the failure line.
            if (!String.IsNullOrEmpty(responseFromServer) || (!String.IsNullOrEmpty(responseFromServer) && !error))
            {
                try
                {
                    returnString += SPMS2CRS.SRS.GenerateCodesTable(SdlDB.ChannelID.MYAllocator, venue.Name, false, responseFromServer, string.Empty);
                }
                catch (Exception ex)
                {
                    returnString += "\nFailed to Read the Data. " + ex.Message;
                }
            }
            else
            {
                returnString += "\nFetching Property Information Failed.";
            }


            return returnString;
        }


        /// <summary>
        /// Dispatches on the numeric option: 10 is Booking.com, 20 Agoda, 30 Expedia, 40
        /// MyAllocator rooms and 41 MyAllocator properties. Any other value throws
        /// ArgumentException. Once dispatched, the channel methods report failures as text in the
        /// returned string rather than by throwing.
        /// </summary>
        public static string GetRoomCodes(int pVenueID, int pOption)
        {
            // Zero and negative ids are rejected before any database or network call.
            if (pVenueID <= 0)
            {
                throw new ArgumentNullException("pVenueID");
            }

            switch (pOption)
            {
                case 10:
                    return bookingComCodes(pVenueID);
                case 20:
                    return agodaCodes(pVenueID);
                case 30:
                    return expediaCodes(pVenueID);
                case 40:
                    return myAllocatorCodes(pVenueID);
                case 41:
                    return getMyAllocatorProperties(pVenueID);
                default:
                    throw new ArgumentException("Option");
            }
        }

        /// <summary>
        /// Posts a SET_VENDORS request built from the URL and password to the v201408 VendorSet
        /// endpoint and returns what ParseMyAllocatorResponse makes of the reply. An empty body
        /// returns false. Any exception, network or parsing, is logged under venue id -1 and also
        /// returns false, so callers see only success or failure.
        /// </summary>
        public static bool SetMyAllocatorURL(string pURL, string pPassword)
        {
            try
            {
                string jsonText = SPMS2CRS.SRS.GetMyAllocatorRequest(SPMS2CRS.SRS.MyAllocatorRequests.SET_VENDORS, pURL, pPassword);

                // The password is masked before the request is logged.
                SPMS2CRS.SdlDB.WriteLog(HideSecret(jsonText, pPassword), -1, SdlDB.LogType.MYALLOCATOR, false);

                HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(mMyAllocatorURL + "/pms/v201408/json/VendorSet");
                WEB2API.TLSValidator.OverrideValidation();
                http.ServerCertificateValidationCallback = ValidateServerCertificate;
                http.KeepAlive = false;
                http.ProtocolVersion = HttpVersion.Version10;
                http.Method = "POST";
                http.ContentType = "application/json";
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonText);
                http.ContentLength = byteArray.Length;

                using (Stream dataStream = http.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                String json = String.Empty;
                // No null check or error-word check is made here; the reply is left to
                // ParseMyAllocatorResponse to interpret.
                using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        json = reader.ReadToEnd();
                }

                if (String.IsNullOrEmpty(json))
                {
                    return false;
                }

                return SPMS2CRS.SRS.ParseMyAllocatorResponse(json);
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(-1, ex, SdlDB.LogType.MYALLOCATOR);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the handshake reports SslPolicyErrors.None. A name mismatch, an
        /// untrusted chain or a missing certificate therefore makes GetRequestStream or GetResponse
        /// throw a WebException, which the callers log.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Masks every occurrence of secret in text with eight asterisks before logging. Null or
        /// empty text or secret returns text unchanged, which also keeps String.Replace from
        /// throwing on an empty search string. Example: {"Token":"abc"} with secret abc becomes
        /// {"Token":"********"}.
        /// </summary>
        private static string HideSecret(string text, string secret)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(secret))
            {
                return text;
            }

            return text.Replace(secret, "********");
        }

    }
}
