/*
 * Finds payment references of bookings that are still held locally, asks a VCS check and then an
 * ePay query whether each was approved, and builds hosted payment requests for new payments.
 * GetSavedTransactions and CheckSavedTransactions make the same choice: try VCS first, then the
 * private GetEpayTransaction, which posts a merchant id and trace reference and reads `<input>`
 * tags from the reply. DoPayGatePayment loads guest details, sends a SOAP SinglePaymentRequest and
 * turns the redirect reply into a self-submitting HTML form. The only shared state is the gateway
 * base URL, read from configuration once.
 */
using SPMS2CRS;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Net;
using System.Security;
using SHDClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;

namespace WEB2API
{
    public class VCSEpayAPI
    {
        /// <summary>
        /// Read once when the class is first used. If the PayGateURL app setting is absent, the
        /// default host is used. The "/payhost/process.trans" path is appended to it when a payment
        /// request is sent.
        /// </summary>
        private static readonly string mPayGateURL = System.Configuration.ConfigurationManager.AppSettings["PayGateURL"] ?? "https://secure.paygate.co.za";
        /// <summary>
        /// Transactions not saved properly get stored locally, this function returns them
        /// </summary>
        public static List<object> GetSavedTransactions(string pVCSRefNum = "")
        {
            // Only reservations the VCS or ePay check approved are added, so declined or unknown
            // references never show up here.
            List<object> _List = new List<object>();

            List<SPMS2CRS.SRS.UnsavedReservations> _UnSavedReservations = SPMS2CRS.SRS.GetUnSavedReservations(pVCSRefNum);
            foreach (SPMS2CRS.SRS.UnsavedReservations res in _UnSavedReservations)
            {
                if (res.VenueID > 0 && !String.IsNullOrEmpty(res.VCSRefNum))
                {
                    String approved = String.Empty;
                    String responsetext = String.Empty;
                    // The && chain short-circuits. GetVCSTransaction runs only when the terminal
                    // id is set and matches neither VCSLordalia terminal constant. If the terminal
                    // fails those tests, or the VCS check returns false, control falls through to
                    // the ePay query. Any text the VCS call left in responsetext is then
                    // overwritten by the out parameter.
                    if (!String.IsNullOrEmpty(res.TerminalID) && res.TerminalID != SdlDB.VCSLordaliaTerminal && res.TerminalID != SdlDB.VCSLordaliaTestTerminal && SPMS2CRS.SRS.GetVCSTransaction(res, ref responsetext))
                    {
                        approved = "VCS";
                    }
                    else if (GetEpayTransaction(res, out responsetext))
                    {
                        approved = "EPAY";
                    }
                    // An empty label means neither check approved the reference, and the
                    // reservation is left out.
                    if (!String.IsNullOrEmpty(approved))
                    {
                        _List.Add(new
                        {
                            VenueName = res.VenueName,
                            VenueID = res.VenueID,
                            BookID = res.BookID,
                            VCSRefNum = res.VCSRefNum,
                            GuestName = res.GuestName,
                            Arrival = res.Arrival.ToShortDateString(),
                            Departure = res.Departure.ToShortDateString(),
                            Created = res.Created,
                            Type = res.IsActivity ? "Activities" : "Accommodation",
                            Result = approved
                        });
                    }
                }
            }
            // When nothing is approved, one placeholder row with all-empty fields is returned in
            // place of an empty list. Callers always get at least one element and must check
            // VenueName for the no-result text.
            if (_List.Count <= 0)
            {
                _List.Add(new
                {
                    VenueName = "No Unsaved Transactions Found",
                    VenueID = String.Empty,
                    BookID = String.Empty,
                    VCSRefNum = String.Empty,
                    GuestName = String.Empty,
                    Arrival = String.Empty,
                    Departure = String.Empty,
                    Created = String.Empty,
                    Type = String.Empty,
                    Result = String.Empty
                });
            }

            return _List;
        }
        /// <summary>
        /// Search for previously saved transactions with an EPAY response
        /// </summary>
        public static List<object> CheckSavedTransactions(int pVenueID, String pVCSRefNum, out String pResponse)
        {
            // pResponse stays empty unless the reference passes the venue and reference checks
            // below.
            pResponse = String.Empty;
            List<object> _List = new List<object>(); 
            List<SPMS2CRS.SRS.UnsavedReservations> _UnSavedReservations = null;
            SPMS2CRS.SRS.UnsavedReservations res;
            if (_UnSavedReservations == null || _UnSavedReservations.Count <= 0)
            {
                // A reservation is built from the parameters with a fixed terminal id. That id
                // passes the IsNullOrEmpty test in the VCS condition, so the VCS check is tried
                // before ePay. Name, dates and booking id keep their default values.
                res = new SPMS2CRS.SRS.UnsavedReservations
                {
                    TerminalID = "S123",
                    VCSRefNum = pVCSRefNum,
                    VenueID = pVenueID
                };
            }
            else
            {
                res = _UnSavedReservations[0];
            }
            // A venue id of 0 or less, or an empty reference, skips both checks and ends in the
            // placeholder row.
            if (res.VenueID > 0 && !String.IsNullOrEmpty(res.VCSRefNum))
            {
                String approved = String.Empty;
                String responsetext = String.Empty;
                if (!String.IsNullOrEmpty(res.TerminalID) && res.TerminalID != SdlDB.VCSLordaliaTerminal && res.TerminalID != SdlDB.VCSLordaliaTestTerminal && SPMS2CRS.SRS.GetVCSTransaction(res, ref responsetext))
                {
                    approved = "VCS";
                }
                else if (GetEpayTransaction(res, out responsetext))
                {
                    approved = "EPAY";
                }

                // pResponse holds the text of the last check that ran. When VCS approves, that is
                // the VCS text; otherwise it is the ePay Lite_Result_Description, or empty.
                pResponse = responsetext;

                // Unlike GetSavedTransactions, this row is added even when neither check approves.
                // In that case Result is empty and Response carries the decline text, so callers
                // can show why.
                _List.Add(new
                {
                    VenueName = res.VenueName,
                    VenueID = res.VenueID,
                    BookID = res.BookID,
                    VCSRefNum = res.VCSRefNum,
                    GuestName = res.GuestName,
                    Arrival = res.Arrival.ToShortDateString(),
                    Departure = res.Departure.ToShortDateString(),
                    Created = res.Created,
                    Type = res.IsActivity ? "Activities" : "Accommodation",
                    Response = responsetext,
                    Result = approved
                });
            }
            if (_List.Count <= 0)
            {
                _List.Add(new
                {
                    VenueName = "No Unsaved Transactions Found",
                    VenueID = String.Empty,
                    BookID = String.Empty,
                    VCSRefNum = String.Empty,
                    GuestName = String.Empty,
                    Arrival = String.Empty,
                    Departure = String.Empty,
                    Created = String.Empty,
                    Type = String.Empty,
                    Response = String.Empty,
                    Result = String.Empty
                });
            }

            return _List;
        }
        /// <summary>
        /// Public form of the ePay query, taking a venue id and trace reference directly. It
        /// returns true when any Lite_Result_Description value in the reply contains "approved",
        /// ignoring case.
        /// </summary>
        public static Boolean GetEpayTransaction(int pVenueID, String pReference, out String pResponse)
        {
            Boolean _result = false;
            pResponse = String.Empty;
            try
            {
                NameValueCollection ep_reg = HttpUtility.ParseQueryString(String.Empty);
                // If ePay is active for the venue, the venue's own ePay id is the merchant
                // application id; otherwise the shared SdlDB.ePayLive id is used.
                ep_reg.Add("Lite_Merchant_ApplicationId", Client.ePayActive(pVenueID) ? BankClient.GetePayID(pVenueID) : SdlDB.ePayLive);
                ep_reg.Add("Lite_Merchant_Trace", pReference);
                // ParseQueryString(String.Empty) gives an HttpValueCollection, whose ToString
                // url-encodes the pairs, for example
                // "Lite_Merchant_ApplicationId=...&Lite_Merchant_Trace=ABC123".
                string reg_data = ep_reg.ToString();
                string _XmlResponse = WEB2API.doWebRequest(SdlVenues.getAPIVenue(pVenueID), reg_data, SdlDB.EpayLordaliaQueryURL, SdlDB.LogType.ePayFind);

                List<string> _InputTags = new List<string>();
                // The reply is HTML, not XML, so each `<input` tag is cut out one at a time.
                // Everything from "<input" up to the next ">" is kept, the ">" is dropped and "/>"
                // is added, so `<input name="a" value="b">` becomes `<input name="a" value="b"/>`,
                // which XmlDocument can load.
                while (_XmlResponse.Contains("<input"))
                {
                    string _str = _XmlResponse.Substring(_XmlResponse.IndexOf("<input"));
                    int _itemLength = _str.IndexOf(">") + 1;
                    // IndexOf returns -1 when no ">" follows, which makes _itemLength 0. The else
                    // branch then stores the rest of the reply as one item and empties the string,
                    // ending the loop.
                    if (_itemLength > 0)
                    {
                        string _item = _str.Substring(0, _itemLength - 1);
                        _item = _item + @"/>";
                        _InputTags.Add(_item);
                        _XmlResponse = _str.Substring(_itemLength);
                    }
                    else
                    {
                        _InputTags.Add(_XmlResponse);
                        _XmlResponse = String.Empty;
                    }
                }
                foreach (String _InputTag in _InputTags)
                {
                    // Each tag is loaded as its own tiny XML document, and its name attribute is
                    // read with the XPath "input/@name".
                    String _node = getSingleNode(_InputTag, "input/@name");
                    if (_node == @"Lite_Result_Description")
                    {
                        String _value = getSingleNode(_InputTag, "input/@value");

                        // Several matching tags overwrite pResponse, so the last one wins. _result
                        // is never reset, so one approved match is enough to return true.
                        pResponse = _value;
                        if (_value.ToLower().Contains("approved"))
                        {
                            _result = true;
                        }
                    }
                }
            }
            catch (WebException we)
            {
                SdlDB.APIWriteLog(pVenueID, we, SdlDB.LogType.ePayFind);
                return false;
            }
            return _result;
        }
        /// <summary>
        /// Same query and parsing as the public overload, with the venue and trace reference taken
        /// from an unsaved reservation. GetSavedTransactions and CheckSavedTransactions call it as
        /// the fallback after VCS.
        /// </summary>
        private static Boolean GetEpayTransaction(SPMS2CRS.SRS.UnsavedReservations punsavedRes, out String pResponse)
        {
            Boolean _result = false;
            pResponse = String.Empty;
            try
            {
                NameValueCollection ep_reg = HttpUtility.ParseQueryString(String.Empty);
                ep_reg.Add("Lite_Merchant_ApplicationId", Client.ePayActive(punsavedRes.VenueID) ? BankClient.GetePayID(punsavedRes.VenueID) : SdlDB.ePayLive);
                ep_reg.Add("Lite_Merchant_Trace", punsavedRes.VCSRefNum);
                string reg_data = ep_reg.ToString();
                string _XmlResponse = WEB2API.doWebRequest(SdlVenues.getAPIVenue(punsavedRes.VenueID), reg_data, SdlDB.EpayLordaliaQueryURL, SdlDB.LogType.ePayFind);

                List<string> _InputTags = new List<string>();
                while (_XmlResponse.Contains("<input"))
                {
                    string _str = _XmlResponse.Substring(_XmlResponse.IndexOf("<input"));
                    int _itemLength = _str.IndexOf(">") + 1;
                    if (_itemLength > 0)
                    {
                        string _item = _str.Substring(0, _itemLength - 1);
                        _item = _item + @"/>";
                        _InputTags.Add(_item);
                        _XmlResponse = _str.Substring(_itemLength);
                    }
                    else
                    {
                        _InputTags.Add(_XmlResponse);
                        _XmlResponse = String.Empty;
                    }
                }
                foreach (String _InputTag in _InputTags)
                {
                    String _node = getSingleNode(_InputTag, "input/@name");
                    if (_node == @"Lite_Result_Description")
                    {
                        String _value = getSingleNode(_InputTag, "input/@value");

                        pResponse = _value;
                        if (_value.ToLower().Contains("approved"))
                        {
                            _result = true;
                        }
                    }
                }
            }
            catch (WebException we)
            {
                SdlDB.APIWriteLog(punsavedRes.VenueID, we, SdlDB.LogType.ePayFind);
                return false;
            }
            return _result;
        }
        /// <summary>
        /// Returns HTML to post to PayGate, which is generated to build a payment page
        /// </summary>
        public static String DoPayGatePayment(int pVenueID, int pChannelID, string pVcsRefNum, String replacedUrl, decimal pAmount, out String pError)
        {
            pError = string.Empty;
            String _PayGatePassword = String.Empty;
            // The gateway password comes back through the ref parameter. A non-positive id or an
            // empty password counts as not set up.
            long _PayGateID = SdlVenues.GetPayGateCompanyID(pVenueID, pChannelID, ref _PayGatePassword);
            if (_PayGateID <= 0 || String.IsNullOrEmpty(_PayGatePassword))
            {
                pError = "Property not authorised to use PayGate";
                return String.Empty;
            }
            List<int> _BookIDs = SdlTempBooking.GetBookIDs(pVcsRefNum);
            if (!SdlDB.ListIsNullOrEmpty(_BookIDs))
            {
                SdlTempBooking _booking = new SdlTempBooking();
                // Only the first booking found for the reference supplies the guest's title,
                // names, email and country, even when the reference covers several bookings.
                _booking.load(_BookIDs[0]);
                return DoPayGatePayment(pVenueID, pChannelID, replacedUrl, _booking.Title, _booking.FirstName, _booking.LastName, _booking.Email, _booking.Country, pVcsRefNum, pAmount, _PayGateID, _PayGatePassword, out pError);
            }
            else
            {
                return String.Empty;
            }
        }
        
        /// <summary>
        /// The int values sent by callers to DoPayGatePaymentEnviroment are cast straight to these
        /// members.
        /// </summary>
        public enum EnviromentType
        {
            Live = 0,
            Demo = 1,
            Debug = 2,
            Development = 3
        }

        /// <summary>
        /// Turns an environment number into a return URL and passes it as replacedUrl to the full
        /// DoPayGatePayment. That method re-derives its own notify and return URL by matching
        /// substrings in this value.
        /// </summary>
        public static String DoPayGatePaymentEnviroment(int pVenueID, int pChannelID, int pEnviromentType, string pGuestTitle, string pGuestFirstName, string pGuestLastName, string pGuestEmail, string pGuestAddressCountry, string pVcsRefNum, decimal pAmount, long pPayGateID, string pPassword, out String pError)
        {
            // A number outside 0–3 casts without error and matches no case, so the live URL set
            // just below stays in use.
            EnviromentType _enviroment = (EnviromentType)pEnviromentType;

            string _url = @"https://www.bookings.example/book/app/bookSave/bookSave.aspx";

            switch (_enviroment)
            {
                case EnviromentType.Live:
                    _url = @"https://www.bookings.example/book/app/bookSave/bookSave.aspx";
                    break;
                case EnviromentType.Demo:
                    // Demo and Debug both map to the bookDebug test site. The payment method later
                    // picks that site because the URL contains both "bookdebug" and the test host.
                    _url = @"http://bookings-test.example/bookDebug/app/bookSave/bookSave.aspx";
                    break;
                case EnviromentType.Debug:
                    _url = @"http://bookings-test.example/bookDebug/app/bookSave/bookSave.aspx";
                    break;
                case EnviromentType.Development:
                    _url = @"http://localhost:59552/app/bookSave/bookSave.aspx";
                    break;
            }

            return DoPayGatePayment(pVenueID, pChannelID, _url, pGuestTitle, pGuestFirstName, pGuestLastName, pGuestEmail, pGuestAddressCountry, pVcsRefNum, pAmount, pPayGateID, pPassword, out pError);
        }


        /// <summary>
        /// Returns HTML to post to PayGate, which is generated to build a payment page
        /// </summary>
        public static String DoPayGatePayment(int pVenueID, int pChannelID, String replacedUrl, string pGuestTitle, string pGuestFirstName, string pGuestLastName, string pGuestEmail, string pGuestAddressCountry, string pVcsRefNum, decimal pAmount, long pPayGateID, string pPassword, out String pError)
        {
            // The same currency code is sent in the Currency element and in the p5 value of the
            // notify URL, so both stay in step.
            string _currency = SdlVenues.GetCurrencyCode(pVenueID, pChannelID);
            if (replacedUrl.Contains(@"&"))
            {
                // Any "&" becomes "_*_", the separator also used to build the parameters below.
                // The substring tests that follow look for no "&", so the replacement does not
                // change which URL is chosen.
                replacedUrl = replacedUrl.Replace(@"&", @"_*_");
            }

            // The caller's URL only selects one of the known booking-save pages, checked in order;
            // the first match wins, and anything else gets the live page. For example, a URL
            // containing "bookDebug" on the test host picks the test bookDebug page before the
            // plainer "bookdebug" test is reached.
            string _url = @"https://www.bookings.example/book/app/bookSave/bookSave.aspx";
            if (replacedUrl.ToLower().Contains(@"localhost"))
            {
                _url = @"http://localhost:59552/app/bookSave/bookSave.aspx";
            }
            else if (replacedUrl.ToLower().Contains(@"bookdebug") && replacedUrl.ToLower().Contains(@"bookings-test.example"))
            {
                _url = @"http://bookings-test.example/bookDebug/app/bookSave/bookSave.aspx";
            }
            else if (replacedUrl.ToLower().Contains(@"bookdev") && replacedUrl.ToLower().Contains(@"bookings-test.example"))
            {
                _url = @"http://bookings-test.example/bookDev/app/bookSave/bookSave.aspx";
            }
            else if (replacedUrl.ToLower().Contains(@"bookdebug"))
            {
                _url = @"http://192.168.0.227/bookDebug/app/bookSave/bookSave.aspx";
            }
            else if (replacedUrl.ToLower().Contains(@"bookdev"))
            {
                _url = @"http://192.168.0.227/bookDev/app/bookSave/bookSave.aspx";
            }

            // Only "?m_2=" starts a real query parameter. The other fields are joined with "_*_"
            // inside that one value, so a standard parser sees just m_2 and the booking-save page
            // must split it. For an amount of 1500, p4 is "1500.00".
            String _BookSaveParams = "?m_2=" + pGuestEmail + @"_*_VenueID=" + pVenueID.ToString() + @"_*_ChannelID=" + pChannelID.ToString() + @"_*_CompanyRef=" + pVcsRefNum + @"_*_p4=" + pAmount.ToString("0.00") + "_*_p5=" + _currency;
            _url = _url + _BookSaveParams;

            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            sb.Append(@"<SOAP-ENV:Envelope xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"">");
            sb.Append(@"<SOAP-ENV:Header/>");
            sb.Append(@"<SOAP-ENV:Body>");
            sb.Append(@"<SinglePaymentRequest xmlns=""http://www.paygate.co.za/PayHOST"">");
            sb.Append(@"<WebPaymentRequest>");
            sb.Append(@"<Account>");
            sb.Append(@"<PayGateId>" + pPayGateID + @"</PayGateId>");
            // Password, customer fields and the notify URL pass through SecurityElement.Escape,
            // which replaces <, >, &, quote and apostrophe with entities. The id, reference,
            // currency and country code are inserted unescaped.
            sb.Append(@"<Password>" + SecurityElement.Escape(pPassword) + @"</Password>");
            sb.Append(@"</Account>");
            sb.Append(@"<Customer>");
            sb.Append(@"<Title>" + SecurityElement.Escape(pGuestTitle) + "</Title>");
            sb.Append(@"<FirstName>" + SecurityElement.Escape(pGuestFirstName) + "</FirstName>");
            sb.Append(@"<LastName>" + SecurityElement.Escape(pGuestLastName) + "</LastName>");
            sb.Append(@"<Email>" + SecurityElement.Escape(pGuestEmail) + "</Email>");
            // The guest's country is turned into the alpha-3 code the request uses, and the same
            // value fills Nationality and both Address elements.
            string _countryCode = SdlCountries.GetCountryAlpha3Code(-1, pGuestAddressCountry);
            sb.Append(@"<Nationality>" + _countryCode + "</Nationality>");
            sb.Append(@"<Address>");
            sb.Append(@"<Country>" + _countryCode + "</Country>");
            sb.Append(@"</Address>");
            sb.Append(@"</Customer>");
            sb.Append(@"<Redirect>");
            sb.Append(@"<NotifyUrl>" + SecurityElement.Escape(_url) + "</NotifyUrl>");
            sb.Append(@"<ReturnUrl>" + SecurityElement.Escape(_url) + "</ReturnUrl>");
            sb.Append(@"</Redirect>");
            sb.Append(@"<Order>");
            sb.Append(@"<MerchantOrderId>" + pVcsRefNum + "</MerchantOrderId>");
            sb.Append(@"<Currency>" + _currency + "</Currency>");
            // The amount is sent in minor units. For example, 1234.56 becomes 123456.
            // Convert.ToInt32 rounds half to even, so 12.345 gives 1234.5 and then 1234. It throws
            // OverflowException above int.MaxValue minor units.
            sb.Append(@"<Amount>" + Convert.ToInt32(pAmount * 100).ToString() + "</Amount>");
            // UTC time is sent without a zone suffix.
            sb.Append(@"<TransactionDate>" + DateTime.UtcNow.ToString(@"yyyy-MM-ddTHH:mm:ss") + "</TransactionDate>");
            sb.Append(@"<BillingDetails>");
            sb.Append(@"<Customer>");
            sb.Append(@"<Title>" + SecurityElement.Escape(pGuestTitle) + "</Title>");
            sb.Append(@"<FirstName>" + SecurityElement.Escape(pGuestFirstName) + "</FirstName>");
            sb.Append(@"<LastName>" + SecurityElement.Escape(pGuestLastName) + "</LastName>");
            sb.Append(@"<Email>" + SecurityElement.Escape(pGuestEmail) + "</Email>");
            sb.Append(@"</Customer>");
            sb.Append(@"<Address>");
            sb.Append(@"<Country>" + _countryCode + "</Country>");
            sb.Append(@"</Address>");
            sb.Append(@"</BillingDetails>");
            sb.Append(@"</Order>");
            sb.Append(@"</WebPaymentRequest>");
            sb.Append(@"</SinglePaymentRequest>");
            sb.Append(@"</SOAP-ENV:Body>");
            sb.Append(@"</SOAP-ENV:Envelope>");

            string _XmlResponse = WEB2API.doWebRequest(new WEB2API.RequestStruct()
            {
                Method = @"POST",
                ContentType = @"text/xml",
                URL = mPayGateURL + @"/payhost/process.trans",
                LogType = SdlDB.LogType.PayGatePayment,
                Data = sb.ToString(),
                VenueID = pVenueID
            });

            pError = String.Empty;
            // Stripping the "ns2:" prefix lets plain string searches such as "<Redirect>" and
            // "<Status>" match the gateway's namespaced elements.
            _XmlResponse = _XmlResponse.Replace("ns2:", "");
            if (!_XmlResponse.Contains("<Redirect>"))
            {
                pError = @"Error sending payment request to paygate";
                // The error branch expects text like "payhost:error...=message</". It keeps what
                // lies between the first "=" after the marker and the next "</". A match at
                // position 0 is ignored by the > 0 test.
                int _errorReply = _XmlResponse.IndexOf(@"payhost:error");
                if (_errorReply > 0)
                {
                    pError = _XmlResponse.Substring(_errorReply);
                    _errorReply = pError.IndexOf(@"=");
                    pError = pError.Substring(_errorReply + 1);
                    pError = pError.Substring(0, pError.IndexOf(@"</"));
                }
                else
                {
                    _errorReply = _XmlResponse.IndexOf(@"<Status>");
                    if (_errorReply > 0)
                    {
                        // The `<Status>` fragment is cut out and closed so GetNodes can parse it
                        // alone. Its ResultDescription replaces the generic message when one is
                        // present.
                        pError = _XmlResponse.Substring(_errorReply);
                        pError = pError.Substring(0, pError.IndexOf(@"</Status>")) + @"</Status>";
                        XmlNodeList _Nodes = WEB2API.GetNodes(pError, @"ResultDescription");
                        if (_Nodes != null && _Nodes.Count > 0)
                        {
                            pError = _Nodes[0].InnerText;
                        }
                    }
                }
            }
            else
            {
                // Only the first `<Redirect>` block is used. Its UrlParams entries become form
                // fields, and its RedirectUrl becomes the form action.
                String _Redirect = _XmlResponse.Substring(_XmlResponse.IndexOf(@"<Redirect>"));
                _Redirect = _Redirect.Substring(0, _Redirect.IndexOf(@"</Redirect>")) + @"</Redirect>";
                XmlNodeList _Nodes = WEB2API.GetNodes(_Redirect, @"UrlParams");
                XmlNodeList _RedirectURL = WEB2API.GetNodes(_Redirect, @"RedirectUrl");
                if (_Nodes == null || _Nodes.Count <= 0 || _RedirectURL == null || _RedirectURL.Count <= 0)
                {
                    pError = @"Error redirecting to payment page";
                }
                else
                {
                    String _form = @"<form action=""" + _RedirectURL[0].InnerText + @""" name=""frmSubmit"" id=""frmSubmit"" method=""post"">";
                    for (int i = 0; i < _Nodes.Count; i++)
                    {
                        String _key = WEB2API.GetSingleNode(_Nodes[i], @"key");
                        String _value = WEB2API.GetSingleNode(_Nodes[i], @"value");
                        // Pairs with an empty key or value are left out of the form.
                        if (!String.IsNullOrEmpty(_key) && !String.IsNullOrEmpty(_value))
                        {
                            _form += @"<input type=""hidden"" name=""" + _key + @""" value=""" + _value + @""" />";
                        }
                    }
                    // The inline script submits the form as soon as the page loads, so the caller
                    // can write this HTML straight into a response and send the browser to the
                    // gateway's payment page.
                    _form += "<SCRIPT type='text/javascript'>document.forms[0].submit();</SCRIPT>";
                    _form += @"</form>";

                    return _form;
                }
            }
            // Reached on every failure path, which leaves pError set to a message.
            return String.Empty;
        }

        /// <summary>
        /// Hits our database hoping to find an epay transaction with the reference number
        /// </summary>
        private static Boolean SearchEpayTransactions(SPMS2CRS.SRS.UnsavedReservations pUnsavedRes)
        {
            return Banking.Search(pUnsavedRes.VenueID, 0, pUnsavedRes.VCSRefNum, string.Empty, String.Empty, string.Empty, string.Empty, DateTime.Today, DateTime.Today).Count > 0;
        }

        private static XmlNodeList getNodes(String pXML, String pNode)
        {
            if (String.IsNullOrEmpty(pXML) || String.IsNullOrEmpty(pNode))
            {
                return null;
            }
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            // Bare ampersands are turned into "&amp;" before loading, since LoadXml rejects a lone
            // "&". Setting XmlResolver to null stops external entities and DTDs from being
            // fetched.
            xDoc.LoadXml(WEB2API.mBareAmpersand.Replace(pXML, "&amp;"));
            if (xDoc == null)
                return null;
            return xDoc.GetElementsByTagName(pNode);
        }
        private static String getSingleNode(String pXML, String pPath)
        {
            if (String.IsNullOrEmpty(pXML))
            {
                return String.Empty;
            }
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            // LoadXml throws XmlException on malformed input rather than returning, and
            // GetEpayTransaction's WebException handler does not catch that.
            xDoc.LoadXml(WEB2API.mBareAmpersand.Replace(pXML, "&amp;"));
            if (xDoc == null)
                return null;
            XmlNode _node = xDoc.SelectSingleNode(pPath);
            // An attribute that is missing or present but empty both give String.Empty, so callers
            // never see null from this path.
            if (_node != null && !string.IsNullOrEmpty(_node.Value))
            {
                return _node.Value;
            }
            return String.Empty;
        }
        private static String getSingleNode(XmlNode pXmlNode, String pPath)
        {
            if (pXmlNode == null || String.IsNullOrEmpty(pPath))
                return String.Empty;
            XmlNode _node = pXmlNode.SelectSingleNode(pPath);
            if (_node != null && _node.Value != null)
            {
                return _node.Value;
            }
            return String.Empty;
        }
    }
}
