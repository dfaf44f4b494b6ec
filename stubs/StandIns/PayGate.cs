// Stand-in for PayGate PayHOST (replaces https://secure.paygate.co.za: the SOAP SinglePaymentRequest at /payhost/process.trans).
// Accounts (PayGateId -> password) are seeded; each accepted request stores its order and is answered with a Redirect
// to the payment page /payweb/process.trans (PAY_REQUEST_ID and CHECKSUM generated here; the page itself is not served);
// a wrong account or a bad order is answered with a Status whose ResultDescription says why.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class PayGateStandIn : StandIn
    {
        public class Order
        {
            public string PayRequestID;
            public string Checksum;
            public string PayGateID;
            public string MerchantOrderID;
            public string Currency;
            public int Amount; // in cents, as sent
            public string Title;
            public string FirstName;
            public string LastName;
            public string Email;
            public string Country;
            public string NotifyURL;
            public string ReturnURL;
        }

        public string BaseURL;
        /// <summary>Seeded accounts: PayGateId -> password.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>Accepted orders by MerchantOrderId (a repeated MerchantOrderId replaces the order).</summary>
        public readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();

        /// <summary>Seed: { "Accounts": { "10011072130": "secret" } }</summary>
        public override void Seed(JToken pSeed)
        {
            foreach (JProperty account in (pSeed["Accounts"] as JObject ?? new JObject()).Properties())
                Accounts[account.Name] = (string)account.Value;
        }

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (pPath.Equals("/payhost/process.trans", StringComparison.OrdinalIgnoreCase))
                StandInServer.Reply(pContext, SinglePayment(pBody));
            else if (pPath.StartsWith("/payhost/", StringComparison.OrdinalIgnoreCase))
                StandInServer.Reply(pContext, "Not found: " + pPath, "text/plain", 404);
            else
                return false;
            return true;
        }

        private string SinglePayment(string pBody)
        {
            XmlDocument request = new XmlDocument { XmlResolver = null };
            try { request.LoadXml(pBody ?? string.Empty); }
            catch (XmlException ex) { return Status("DataValidationError", "Malformed request: " + ex.Message); }

            XmlNode payment = request.SelectSingleNode("//*[local-name()='WebPaymentRequest']");
            if (payment == null)
                return Status("DataValidationError", "No WebPaymentRequest in the request");
            string payGateID = Text(payment, "Account", "PayGateId");
            string password;
            if (string.IsNullOrEmpty(payGateID) || !Accounts.TryGetValue(payGateID, out password) || password != Text(payment, "Account", "Password"))
                return Status("AuthenticationFailed", "Invalid PayGate ID or password");

            Order order = new Order
            {
                PayGateID = payGateID,
                MerchantOrderID = Text(payment, "Order", "MerchantOrderId"),
                Currency = Text(payment, "Order", "Currency"),
                Title = Text(payment, "Customer", "Title"),
                FirstName = Text(payment, "Customer", "FirstName"),
                LastName = Text(payment, "Customer", "LastName"),
                Email = Text(payment, "Customer", "Email"),
                Country = Text(payment, "Customer", "Address", "Country"),
                NotifyURL = Text(payment, "Redirect", "NotifyUrl"),
                ReturnURL = Text(payment, "Redirect", "ReturnUrl")
            };
            if (string.IsNullOrEmpty(order.MerchantOrderID))
                return Status("DataValidationError", "MerchantOrderId is required");
            if (!int.TryParse(Text(payment, "Order", "Amount"), out order.Amount) || order.Amount <= 0)
                return Status("DataValidationError", "Amount must be a positive number of cents");
            if (string.IsNullOrEmpty(order.Currency) || order.Currency.Length != 3)
                return Status("DataValidationError", "Currency must be a 3-letter code");
            if (string.IsNullOrEmpty(order.ReturnURL))
                return Status("DataValidationError", "ReturnUrl is required");

            // A random GUID is used as the pay request id, and no payment is carried out. The
            // stored NotifyURL is never called here, while PayGate reports the payment result to
            // the notify URL.
            order.PayRequestID = Guid.NewGuid().ToString().ToUpperInvariant();
            order.Checksum = Checksum(order, password);
            Orders[order.MerchantOrderID] = order;

            // Every accepted request is answered Completed with the redirect at once. Following
            // that redirect reaches this server, and no service here claims /payweb/, so it gets a
            // 404.
            return Envelope("<ns2:Status><ns2:StatusName>Completed</ns2:StatusName><ns2:TransactionStatusCode>0</ns2:TransactionStatusCode></ns2:Status>"
                + "<ns2:Redirect><ns2:RedirectUrl>" + SecurityElement.Escape(BaseURL + "/payweb/process.trans") + "</ns2:RedirectUrl>"
                + UrlParam("PAY_REQUEST_ID", order.PayRequestID) + UrlParam("CHECKSUM", order.Checksum) + "</ns2:Redirect>");
        }

        private static string Checksum(Order pOrder, string pPassword)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(pOrder.PayGateID + pOrder.PayRequestID + pOrder.MerchantOrderID + pOrder.Amount + pOrder.Currency + pPassword));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static string Status(string pStatusName, string pDescription)
        {
            return Envelope("<ns2:Status><ns2:StatusName>Error</ns2:StatusName><ns2:ResultCode>" + pStatusName + "</ns2:ResultCode><ns2:ResultDescription>"
                + SecurityElement.Escape(pDescription) + "</ns2:ResultDescription></ns2:Status>");
        }

        private static string Envelope(string pResponse)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Header/><SOAP-ENV:Body>"
                + "<ns2:SinglePaymentResponse xmlns:ns2=\"http://www.paygate.co.za/PayHOST\"><ns2:WebPaymentResponse>" + pResponse
                + "</ns2:WebPaymentResponse></ns2:SinglePaymentResponse></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        private static string UrlParam(string pKey, string pValue)
        {
            return "<ns2:UrlParams><ns2:key>" + pKey + "</ns2:key><ns2:value>" + SecurityElement.Escape(pValue) + "</ns2:value></ns2:UrlParams>";
        }

        /// <summary>Text of the element reached by the path of local names below pNode (direct children at each step), or "".</summary>
        private static string Text(XmlNode pNode, params string[] pPath)
        {
            foreach (string name in pPath)
            {
                XmlNode next = null;
                foreach (XmlNode child in pNode.ChildNodes)
                    if (child is XmlElement && child.LocalName == name) { next = child; break; }
                if (next == null)
                    return string.Empty;
                pNode = next;
            }
            return pNode.InnerText.Trim();
        }
    }
}
