/*
 * Sends HTTP requests to channel services and turns their replies or failures into strings, with
 * helpers for XML, JSON and channel lookups. Callers either build a RequestStruct directly or use
 * the venue overloads, which add channel credentials to the body or to an Authorization header
 * before sending. Each sender applies the process-wide TLS settings from TLSValidator, logs the
 * outgoing body or URL, posts the UTF-8 body, reads the whole reply and logs it. A WebException is
 * logged through SdlDB.APIWriteLog; in the RequestStruct overloads the returned text is then
 * narrowed to its JSON error messages or XML fragment by getExceptionResponseText. GetServiceURL
 * and GetLogType turn a channel ID into the default endpoint and the log category the senders use.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using SPMS2CRS;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Security;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace WEB2API
{
    public class WEB2API
    {
        /// <summary>
        /// Carries everything one send needs. In doWebRequest(RequestStruct), ChannelID picks the
        /// fallback URL when URL is empty and is passed to the error-text lookup; ExtraHeaders may
        /// be null.
        /// </summary>
        public struct RequestStruct
        {
            public SdlVenues.APIVenue Venue;
            public string HotelCode;
            public string Data;
            public int ChannelID;
            public int VenueID;
            public string URL;
            public string Method;
            public string ContentType;
            public SdlDB.LogType LogType;
            /// <summary>
            /// Added with Headers.Add, which throws an ArgumentException for restricted headers
            /// such as Content-Type or Content-Length; those go through the request properties
            /// instead.
            /// </summary>
            public List<ExtraHeader> ExtraHeaders;
        }

        public struct ExtraHeader
        {
            public ExtraHeader(string pName, string pValue)
            {
                Name = pName;
                Value = pValue;
            }
            public string Name;
            public string Value;
        }


        /// <summary>
        /// Reads the base address from API.config, appends pRequestStruct.URL, and sends with a
        /// fixed key header through doWebRequest(RequestStruct); returns the reply, a
        /// connection-failure text, or an exception message.
        /// </summary>
        public static string DoAPIWebRequest(RequestStruct pRequestStruct)
        {
            string responseData = string.Empty;
            try
            {
                string URL = string.Empty;
                // A missing or unreadable API.config throws here and ends in the catch below,
                // which returns the exception message.
                using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "API.config")))
                    URL = reader.ReadToEnd();

                if (string.IsNullOrEmpty(URL) || !URL.Contains("SERVER="))
                    return string.Empty;

                URL = URL.Replace("SERVER=", string.Empty).Trim();
                if (string.IsNullOrEmpty(URL))
                    return string.Empty;

                // The caller's ExtraHeaders are not forwarded; this single-entry list replaces
                // them.
                List<ExtraHeader> extraHeaders = new List<ExtraHeader>
                {
                    new ExtraHeader { Name = "x-api-key", Value = "YOUR_API_KEY" }
                };
                // Only VenueID, LogType, URL, ContentType, Method and Data are copied, so
                // ChannelID is 0 in the inner call and the combined URL is never empty, which
                // skips the GetServiceURL fallback.
                responseData = doWebRequest(new RequestStruct() { VenueID = pRequestStruct.VenueID, LogType = pRequestStruct.LogType, URL = URL + pRequestStruct.URL, ContentType = pRequestStruct.ContentType, ExtraHeaders = extraHeaders, Method = pRequestStruct.Method, Data = pRequestStruct.Data });
                // The inner call catches its own failures and can return an empty string, for
                // example after a non-web exception; that case becomes a fixed connection-failure
                // message.
                if (string.IsNullOrEmpty(responseData))
                    return "Could not connect to Lordalia";
            }
            catch (Exception ex)
            {
                // The exception text becomes the return value, so callers receive it in the same
                // string slot as a reply body.
                responseData = ex.Message;
                SdlDB.WriteLog(ex, pRequestStruct.VenueID, pRequestStruct.LogType);
            }
            return responseData;
        }

        /// <summary>
        /// Adds channel credentials and sends data as a form-encoded POST through
        /// doWebRequest(RequestStruct). With pAuthorizeHeader the credentials go into a Basic
        /// header and data is unchanged; otherwise channel BookingCom, hotel code 123 and data
        /// "&lt;x/&gt;" give
        /// "&lt;request&gt;&lt;username&gt;u&lt;/username&gt;&lt;password&gt;p&lt;/password&gt;&lt;hotel_id&gt;123&lt;/hotel_id&gt;&lt;x/&gt;&lt;/request&gt;".
        /// </summary>
        public static string doWebRequest(SdlVenues.APIVenue pVenue, string pHotelCode, string data, int pChannelID, string pURL = "", bool pAuthorizeHeader = false)
        {
            List<ExtraHeader> extraHeaders = new List<ExtraHeader>();
            // For channels with no credential case getAuthentication returns empty, so the header
            // is just "Basic " or the body gets only the <request> wrapper.
            if (pAuthorizeHeader)
                extraHeaders.Add(new ExtraHeader("Authorization", "Basic " + getAuthentication(pVenue, pChannelID, pAuthorizeHeader, pHotelCode)));
            else
                data = "<request>" + getAuthentication(pVenue, pChannelID, pAuthorizeHeader, pHotelCode) + data + "</request>";


            // An empty pURL leaves URL empty, so the sender falls back to GetServiceURL for the
            // channel.
            return doWebRequest(new RequestStruct() { Venue = pVenue, HotelCode = pHotelCode, Data = data, ChannelID = pChannelID, VenueID = pVenue.VenueID, URL = pURL, ExtraHeaders = extraHeaders, Method = "POST", ContentType = "application/x-www-form-urlencoded", LogType = GetLogType(pChannelID) });
        }

        /// <summary>
        /// Sends the request described by pRequestStruct and returns the reply body, an error text
        /// derived from a WebException, or what responseData held after any other failure.
        /// </summary>
        public static string doWebRequest(RequestStruct pRequestStruct)
        {
            string responseData = string.Empty;
            try
            {
                // GetServiceURL returns empty for many channels; WebRequest.Create then throws a
                // UriFormatException, which the general catch logs, and an empty string is
                // returned.
                string URL = string.IsNullOrEmpty(pRequestStruct.URL) ? GetServiceURL(pRequestStruct.VenueID, pRequestStruct.ChannelID) : pRequestStruct.URL;

                // The settings are process-wide statics that take effect when the connection is
                // opened, so they are set before the request is created.
                TLSValidator.OverrideValidation();
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL);

                // Logs the body with password elements masked, or only the URL when there is no
                // body, before sending, so a failed request still leaves its outgoing side in the
                // log.
                if (!string.IsNullOrEmpty(pRequestStruct.Data))
                    SdlDB.WriteLog(MaskCredentials(pRequestStruct.Data), pRequestStruct.VenueID, pRequestStruct.LogType);
                else
                    SdlDB.WriteLog("Request URL - " + URL, pRequestStruct.VenueID, pRequestStruct.LogType);

                if (!SdlDB.ListIsNullOrEmpty(pRequestStruct.ExtraHeaders))
                    for (int loop = 0; loop < pRequestStruct.ExtraHeaders.Count; loop++)
                        webRequest.Headers.Add(pRequestStruct.ExtraHeaders[loop].Name, pRequestStruct.ExtraHeaders[loop].Value);

                // Each request asks for a non-persistent HTTP/1.0 connection, so no connection is
                // reused between calls.
                webRequest.KeepAlive = false;
                webRequest.ProtocolVersion = HttpVersion.Version10;
                webRequest.Method = pRequestStruct.Method;
                webRequest.ContentType = pRequestStruct.ContentType;
                // Zero is the length for bodiless requests; the POST branch below replaces it with
                // the byte count.
                webRequest.ContentLength = 0;

                // The body is written only when Method is exactly "POST"; for "post" or any other
                // method Data is logged but not sent. The length counts UTF-8 bytes, not
                // characters: "é" counts as 2.
                if (pRequestStruct.Method == "POST" && !string.IsNullOrEmpty(pRequestStruct.Data))
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(pRequestStruct.Data);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream stream = webRequest.GetRequestStream())
                        stream.Write(byteArray, 0, byteArray.Length);
                }

                // ReadToEnd buffers the whole reply; response and reader are both disposed before
                // the log call.
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                    responseData = sr.ReadToEnd();

                // If this log call throws, the body already read stays in responseData and is
                // still returned after the general catch.
                SdlDB.WriteLog(responseData, pRequestStruct.VenueID, pRequestStruct.LogType);
            }
            catch (WebException ex)
            {
                // The text SdlDB.APIWriteLog returns for the exception is narrowed by
                // getExceptionResponseText to its JSON error messages or XML fragment.
                responseData = getExceptionResponseText(SdlDB.APIWriteLog(pRequestStruct.VenueID, ex, pRequestStruct.LogType), pRequestStruct.VenueID, pRequestStruct.ChannelID);
            }
            catch (Exception ex)
            {
                // Other failures are logged and responseData keeps whatever it held, normally
                // empty.
                SdlDB.APIWriteLog(pRequestStruct.VenueID, ex, pRequestStruct.LogType);
            }
            return responseData;
        }

        /// <summary>
        /// Same send sequence as doWebRequest(RequestStruct), with caller-given Basic credentials,
        /// optional logging and optional client certificates. The URL is used as given with no
        /// channel fallback, and ExtraHeaders is not read. Credentials "a" and "b" give "Basic
        /// YTpi". With pWriteLog the body is logged unmasked.
        /// </summary>
        public static string doWebRequest(RequestStruct pRequestStruct, bool pWriteLog, string pUserName, string pPassword, X509Certificate2Collection pCert = null)
        {
            string responseData = string.Empty;
            try
            {
                TLSValidator.OverrideValidation();
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pRequestStruct.URL);
                // A null or empty pUserName sends no Authorization header, even when pPassword is
                // set.
                if (!string.IsNullOrEmpty(pUserName))
                    webRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pUserName + ":" + pPassword)));

                if (pWriteLog)
                {
                    if (!string.IsNullOrEmpty(pRequestStruct.Data))
                        SdlDB.WriteLog(pRequestStruct.Data, pRequestStruct.VenueID, pRequestStruct.LogType);
                    else
                        SdlDB.WriteLog("Request URL - " + pRequestStruct.URL, pRequestStruct.VenueID, pRequestStruct.LogType);
                }

                webRequest.KeepAlive = false;
                webRequest.ProtocolVersion = HttpVersion.Version10;
                webRequest.Method = pRequestStruct.Method;
                webRequest.ContentType = pRequestStruct.ContentType;
                webRequest.ContentLength = 0;

                // The certificates are offered to the server during the TLS handshake; null sends
                // the request without a client certificate.
                if (pCert != null)
                    webRequest.ClientCertificates = pCert;

                if (pRequestStruct.Method == "POST" && !string.IsNullOrEmpty(pRequestStruct.Data))
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(pRequestStruct.Data);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream stream = webRequest.GetRequestStream())
                        stream.Write(byteArray, 0, byteArray.Length);
                }

                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                        responseData = sr.ReadToEnd();

                if (pWriteLog)
                    SdlDB.WriteLog(responseData, pRequestStruct.VenueID, pRequestStruct.LogType);
            }
            catch (WebException ex)
            {
                responseData = getExceptionResponseText(SdlDB.APIWriteLog(pRequestStruct.VenueID, ex, pRequestStruct.LogType), pRequestStruct.VenueID, pRequestStruct.ChannelID);
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pRequestStruct.VenueID, ex, pRequestStruct.LogType);
            }
            return responseData;
        }       



        /// <summary>
        /// Parses pXML into a new document and returns every element named pNode, in document
        /// order. Null or empty arguments return null rather than an empty list; malformed XML
        /// throws from LoadXml and is not caught here.
        /// </summary>
        public static XmlNodeList GetNodes(string pXML, string pNode)
        {
            if (string.IsNullOrEmpty(pXML) || string.IsNullOrEmpty(pNode))
                return null;
            
            // need to take them out for processing..
            if (pXML.Contains(@"<?xml version=""1.0"" encoding=""UTF-8""?>"))
                pXML = pXML.Replace(@"<?xml version=""1.0"" encoding=""UTF-8""?>", string.Empty);

            // Any other declaration is cut from its start through the first ">", so `<?xml
            // version="1.0" encoding="utf-8"?><a/>` leaves "<a/>".
            if (pXML.Contains("<?xml"))
            {
                pXML = pXML.Replace("<?xml", string.Empty);
                pXML = pXML.Substring(pXML.IndexOf(">") + 1);
            }

            XmlDocument doc = new XmlDocument();
            // With a null resolver LoadXml fetches no external DTDs or entities.
            doc.XmlResolver = null;
            // Bare ampersands are escaped first, so "T & C" loads as text instead of failing the
            // parse.
            doc.LoadXml(mBareAmpersand.Replace(pXML, "&amp;"));

            if (doc == null)
                return null;

            // Matching is by exact, case-sensitive qualified name, so a prefixed element must be
            // asked for with its prefix.
            return doc.GetElementsByTagName(pNode);
        }

        /// <summary>
        /// Evaluates XPath pPath against pXmlNode and returns the first match as text. An attribute
        /// or text node gives its Value; an element, whose Value is null, gives InnerText with all
        /// descendant text joined. A null node, empty path or no match gives an empty string, while
        /// an invalid XPath throws.
        /// </summary>
        public static string GetSingleNode(XmlNode pXmlNode, string pPath)
        {
            if (pXmlNode == null || string.IsNullOrEmpty(pPath))
                return string.Empty;

            XmlNode txtNode = pXmlNode.SelectSingleNode(pPath);

            if (txtNode != null)
            {
                if (txtNode.Value != null)
                    return txtNode.Value;

                if (txtNode.InnerText != null)
                    return txtNode.InnerText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reduces an error text to what the remote service reported: JSON error messages, or the
        /// XML fragment with surrounding text removed. Any failure while doing so is logged and the
        /// text as it stands at that moment is returned.
        /// </summary>
        public static string getExceptionResponseText(string pException, int pVenueID, int pChannelID)
        {
            try
            {
                if (!string.IsNullOrEmpty(pException))
                {
                    // JSON case: the span from the first "{" to the last "}" is parsed and the
                    // "message" of each "errors" entry is joined with no separator. For `(400)
                    // {"errors":[{"message":"A"},{"message":"B"}]}` the result is "AB"; with no
                    // messages the JSON span itself is returned.
                    if (pException.Contains("{"))
                    {
                        int start = pException.IndexOf("{");
                        int end = pException.LastIndexOf("}");
                        // start is never negative here because Contains found "{"; with no "}" end
                        // is -1 and the text is returned unchanged.
                        if (start >= 0 && end > 0)
                        {
                            // If the last "}" comes before the first "{" the length is negative
                            // and Substring throws; the catch logs this and the original text is
                            // returned.
                            pException = pException.Substring(start, (end - start) + 1);
                            string errorMessage = string.Empty;
                            // Invalid JSON throws here after pException was already narrowed, so
                            // the catch returns the brace span rather than the original text.
                            var ourJson = JObject.Parse(pException);
                            if (ourJson["errors"] != null)
                                foreach (JObject obj in ourJson["errors"])
                                    errorMessage += obj["message"];

                            return string.IsNullOrEmpty(errorMessage) ? pException : errorMessage;
                        }
                    }
                    else
                    {
                        // Only a declaration that starts after index 0 is cut away, together with
                        // everything before it; one at index 0 stays.
                        if (pException.IndexOf("<?xml") > 0)
                        {
                            pException = pException.Substring(pException.IndexOf("<?xml"));
                            if (pException.IndexOf("?>") > 0)
                                pException = pException.Substring(pException.IndexOf("?>") + 2);
                        }

                        // Text before the first "<" and after the last ">" is dropped, so "Error:
                        // <e>bad</e> (400)" becomes "<e>bad</e>".
                        if (pException.IndexOf("<") > 0)
                            pException = pException.Substring(pException.IndexOf("<"));

                        if (pException.LastIndexOf(">") > 0)
                            pException = pException.Substring(0, pException.LastIndexOf(">") + 1);

                        if (pException.Contains("&quot;"))
                            pException = pException.Replace("&quot;", "'");
                    }
                }
            }
            catch (Exception ex)
            {
                // The log type comes from the channel, not from the LogType of the failed request.
                SdlDB.APIWriteLog(pVenueID, ex, GetLogType(pChannelID));
            }
            return pException;
        }

        /// <summary>
        /// Posts data form-encoded to pURL with no credentials, extra headers or channel lookup,
        /// logging it unmasked. Returns the reply, the text SdlDB.APIWriteLog gives for a
        /// WebException without passing it through getExceptionResponseText, or the message of any
        /// other exception.
        /// </summary>
        public static string doWebRequest(SdlVenues.APIVenue pVenue, string data, string pURL, SdlDB.LogType pLogType)
        {
            string responseData = string.Empty;
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pURL);
                SdlDB.WriteLog(data, pVenue.VenueID, pLogType);

                TLSValidator.OverrideValidation();

                webRequest.KeepAlive = false;
                webRequest.ProtocolVersion = HttpVersion.Version10;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                //Encode the XMLString POST data
                byte[] byteArray = Encoding.UTF8.GetBytes(data);

                // The length is set even for an empty body, so an empty data sends a zero-length
                // POST.
                webRequest.ContentLength = byteArray.Length;

                using (Stream dataStream = webRequest.GetRequestStream())
                    dataStream.Write(byteArray, 0, byteArray.Length);

                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                        responseData = sr.ReadToEnd();

                SdlDB.WriteLog(responseData, pVenue.VenueID, pLogType);
            }
            catch (WebException webException)
            {
                responseData = SdlDB.APIWriteLog(pVenue.VenueID, webException, pLogType);
                // dispose of it to make sure the connection gets closed..
                try
                {
                    // A failure while disposing is swallowed so the logged error text is still
                    // returned.
                    if (webException.Response != null)
                        webException.Response.Dispose();
                }
                catch { }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, pLogType);
                return ex.Message;
            }
            return responseData;
        }

        /// <summary>
        /// Combines the credential handling of the APIVenue overload with the fixed POST sequence
        /// of the pURL overload, sending directly instead of through RequestStruct. The body is
        /// logged with passwords masked, and non-web failures return the exception message.
        /// </summary>
        public static string doWebRequest(SdlVenue pVenue, string pHotelCode, string data, int pChannelID, string pURL = "", bool pAuthorizeHeader = false)
        {
            string responseData = string.Empty;
            try
            {
                // The URL is resolved before credentials are added; an empty result throws inside
                // the try, and the general catch returns its message.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.IsNullOrEmpty(pURL) ? GetServiceURL(pVenue.VenueID, pChannelID) : pURL);

                if (pAuthorizeHeader)
                    webRequest.Headers.Add("Authorization", "Basic " + getAuthentication(pVenue, pChannelID, pAuthorizeHeader, pHotelCode));
                else
                    data = "<request>" + getAuthentication(pVenue, pChannelID, pAuthorizeHeader, pHotelCode) + data + "</request>";

                // GetLogType is called again at each log point; for a given channel it gives the
                // same value each time.
                SdlDB.WriteLog(MaskCredentials(data), pVenue.VenueID, GetLogType(pChannelID));

                TLSValidator.OverrideValidation();

                webRequest.KeepAlive = false;
                webRequest.ProtocolVersion = HttpVersion.Version10;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                //Encode the XMLString POST data
                byte[] byteArray = Encoding.UTF8.GetBytes(data);

                webRequest.ContentLength = byteArray.Length;

                using (Stream dataStream = webRequest.GetRequestStream())
                    dataStream.Write(byteArray, 0, byteArray.Length);

                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                        responseData = sr.ReadToEnd();

                SdlDB.WriteLog(responseData, pVenue.VenueID, GetLogType(pChannelID));
            }
            catch (WebException webException)
            {
                responseData = SdlDB.APIWriteLog(pVenue.VenueID, webException, GetLogType(pChannelID));
                // dispose of it to make sure the connection gets closed..
                try
                {
                    if (webException.Response != null)
                        webException.Response.Dispose();
                }
                catch { }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, GetLogType(pChannelID));
                return ex.Message;
            }
            return responseData;
        }

        /// <summary>
        /// Replaces the content of each &lt;password&gt; element with four asterisks for logging.
        /// The lazy match and Singleline mask each pair on its own, even across line breaks:
        /// "&lt;password&gt;a&lt;/password&gt;x&lt;password&gt;b&lt;/password&gt;" becomes
        /// "&lt;password&gt;****&lt;/password&gt;x&lt;password&gt;****&lt;/password&gt;". User
        /// names, hotel codes and headers are left as they are, and null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string MaskCredentials(string pData)
        {
            if (string.IsNullOrEmpty(pData))
                return pData;
            return Regex.Replace(pData, "<password>.*?</password>", "<password>****</password>", RegexOptions.Singleline);
        }

        /// <summary>An ampersand that begins no entity: escaped before a response is parsed, so its entities are read once.</summary>
        internal static readonly Regex mBareAmpersand = new Regex("&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)");

        internal static JObject ConvertXMLToJson(string pXML)
        {
            JObject retVal = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(mBareAmpersand.Replace(pXML, "&amp;"));

                // Return a JSON Object
                retVal = JObject.Parse(JsonConvert.SerializeXmlNode(doc));
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(-1, ex, SdlDB.LogType.None);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Builds one channel's credentials in the form the caller asks for: Base64 of "user:pass"
        /// for a Basic header, or XML elements to place inside &lt;request&gt;. The eRes case gives
        /// only the header form and an empty body form; channels with no case give an empty string.
        /// </summary>
        public static string getAuthentication(SdlVenue pVenue, int pChannelID, bool pAuthorizeHeader, string pHotelCode)
        {
            switch (pChannelID)
            {
                case (int)SdlDB.ChannelID.eRes:
                    if (pAuthorizeHeader)
                        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pVenue.eResUserName + ":" + pVenue.eResPassword));
                    return string.Empty;
                case (int)SdlDB.ChannelID.BookingCom:
                    var bookingSettings = RateRule.GetIntegratorCodes(SdlDB.ChannelID.BookingCom);
                    // The user name and password are chosen separately: the venue's value when
                    // VenueID > 0 and that value is non-empty, else the integrator default. A
                    // venue with only a user name set therefore pairs it with the default
                    // password.
                    string userName = pVenue.VenueID > 0 && !string.IsNullOrEmpty(pVenue.BookingComUserName) ? pVenue.BookingComUserName : bookingSettings.UserName;
                    string password = pVenue.VenueID > 0 && !string.IsNullOrEmpty(pVenue.BookingComPassword) ? pVenue.BookingComPassword : bookingSettings.Password;
                    if (pAuthorizeHeader)
                        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password));
                    else if (!string.IsNullOrEmpty(pHotelCode))
                        return "<username>" + SecurityElement.Escape(userName) + "</username><password>" + SecurityElement.Escape(password) + "</password><hotel_id>" + pHotelCode + "</hotel_id>";
                    else
                        return "<username>" + SecurityElement.Escape(userName) + "</username><password>" + SecurityElement.Escape(password) + "</password>";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same rules as the SdlVenue overload, applied to SdlVenues.APIVenue; a change to one
        /// channel's credentials has to be made in both.
        /// </summary>
        public static string getAuthentication(SdlVenues.APIVenue pVenue, int pChannelID, bool pAuthorizeHeader, string pHotelCode)
        {
            switch (pChannelID)
            {
                case (int)SdlDB.ChannelID.eRes:
                    if (pAuthorizeHeader)
                        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pVenue.eResUserName + ":" + pVenue.eResPassword));
                    return string.Empty;
                case (int)SdlDB.ChannelID.BookingCom:
                    var bookingSettings = RateRule.GetIntegratorCodes(SdlDB.ChannelID.BookingCom);
                    string userName = pVenue.VenueID > 0 && !string.IsNullOrEmpty(pVenue.BookingComUserName) ? pVenue.BookingComUserName : bookingSettings.UserName;
                    string password = pVenue.VenueID > 0 && !string.IsNullOrEmpty(pVenue.BookingComPassword) ? pVenue.BookingComPassword : bookingSettings.Password;
                    if (pAuthorizeHeader)
                        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password));
                    else if (!string.IsNullOrEmpty(pHotelCode))
                        return "<username>" + SecurityElement.Escape(userName) + "</username><password>" + SecurityElement.Escape(password) + "</password><hotel_id>" + pHotelCode + "</hotel_id>";
                    else
                        return "<username>" + SecurityElement.Escape(userName) + "</username><password>" + SecurityElement.Escape(password) + "</password>";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Maps a channel to its default endpoint: three channels have fixed URLs, NextPax looks
        /// its URL up per venue, and every other channel gets an empty string, so requests on those
        /// channels need a URL from the caller.
        /// </summary>
        public static string GetServiceURL(int venueID, int pChannelID)
        {
            switch (pChannelID)
            {
                case (int)SdlDB.ChannelID.eps:
                    return "https://supply.agoda.com/api?apiKey=YOUR_AGODA_API_KEY";
                case (int)SdlDB.ChannelID.BookingCom:
                    return string.Empty;
                case (int)SdlDB.ChannelID.eRes:
                    return "https://test.hti-systems.com/connect/eres/connect/2011b/htngserviceprovider/sync";
                case (int)SdlDB.ChannelID.GranTurismoHotelReservations:
                    return "https://services.expediapartnercentral.com/eqc/ar";
                case (int)SdlDB.ChannelID.SalesForce:
                    return string.Empty;
                case (int)SdlDB.ChannelID.TST:
                    return string.Empty;
                case (int)SdlDB.ChannelID.NextPax:
                    return SdlVenues.getSiteMinderServiceURL(venueID);
                case (int)SdlDB.ChannelID.Despegar:
                    return string.Empty;
                case (int)SdlDB.ChannelID.GiataHotelCodeGetter:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps a channel to its log category; any channel without a case logs under LogType.None.
        /// </summary>
        public static SdlDB.LogType GetLogType(int pChannelID)
        {
            switch (pChannelID)
            {
                case (int)SdlDB.ChannelID.eps:
                    return SdlDB.LogType.Agoda;
                case (int)SdlDB.ChannelID.BookingCom:
                    return SdlDB.LogType.BookingCom;
                case (int)SdlDB.ChannelID.eRes:
                    return SdlDB.LogType.eRes;
                case (int)SdlDB.ChannelID.GranTurismoHotelReservations:
                    return SdlDB.LogType.GranTurismo;
                case (int)SdlDB.ChannelID.SalesForce:
                    return SdlDB.LogType.SalesForce;
                case (int)SdlDB.ChannelID.TST:
                    return SdlDB.LogType.TST;
                case (int)SdlDB.ChannelID.NextPax:
                    return SdlDB.LogType.NextPax;
                case (int)SdlDB.ChannelID.Despegar:
                    return SdlDB.LogType.Despegar;
                case (int)SdlDB.ChannelID.GiataHotelCodeGetter:
                    return SdlDB.LogType.GiataHotelCodeGetter;
                default:
                    return SdlDB.LogType.None;
            }
        }

        #region "Static"

        /// <summary>
        /// Serializes pValue to compact JSON and leaves out null-valued properties: an object with
        /// A = 1 and B = null gives {"A":1}.
        /// </summary>
        public static string ConvertJsonToString(object pValue)
        {
            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Newtonsoft.Json.Formatting.None;
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;   // Do not null properties to be serailized
            jsonSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
            return JsonConvert.SerializeObject(pValue, jsonSettings);
        }

        /// <summary>
        /// OverrideValidation sets static ServicePointManager properties, so the callback, TLS 1.2
        /// as the only protocol and the 100-continue setting apply to every later HttpWebRequest in
        /// the process, not only to this class's requests.
        /// </summary>
        public static class TLSValidator
        {
            /// <summary>
            /// A server certificate is accepted only when the chain and name checks report no
            /// error.
            /// </summary>
            private static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            }

            public static void OverrideValidation()
            {
                var cb = new RemoteCertificateValidationCallback(OnValidateCertificate);
                ServicePointManager.ServerCertificateValidationCallback = cb;
                // The assignment replaces the whole protocol set, so a server that offers only
                // older TLS versions can no longer be reached from this process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.Expect100Continue = true;
            }
        }

        #endregion
    }

    public static class JsonExtensions
    {
        /// <summary>
        /// True for a null reference, a JSON null, an empty array or object, or an empty string;
        /// false for 0, false and whitespace strings such as " ".
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
        {
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (token.Type == JTokenType.Null);
        }
    }
}
