// Stand-in for the ePay transaction query (replaces the service at SdlDB.EpayLordaliaQueryURL, here BaseURL + "/epay/query").
// Takes the posted form Lite_Merchant_ApplicationId & Lite_Merchant_Trace and answers an HTML page whose <input> tags
// carry the transaction's result; the transactions (trace -> result description) are seeded.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class EpayStandIn : StandIn
    {
        /// <summary>Seeded transactions: key = application id + "|" + trace (application id empty = any application).</summary>
        private readonly Dictionary<string, string> mTransactions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Seeds a transaction result, e.g. AddTransaction("REF1", "Approved"); a null or empty application id matches any.</summary>
        public void AddTransaction(string pTrace, string pDescription, string pApplicationID = null)
        {
            mTransactions[(pApplicationID ?? string.Empty) + "|" + pTrace] = pDescription;
        }

        /// <summary>Seed: { "Transactions": [ { "Trace": "REF1", "Description": "Approved", "ApplicationId": "optional" } ] }</summary>
        public override void Seed(JToken pSeed)
        {
            foreach (JToken transaction in pSeed["Transactions"] ?? new JArray())
                AddTransaction((string)transaction["Trace"], (string)transaction["Description"], (string)transaction["ApplicationId"]);
        }

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (!pPath.StartsWith("/epay/", StringComparison.OrdinalIgnoreCase))
                return false;
            if (!pPath.Equals("/epay/query", StringComparison.OrdinalIgnoreCase))
            {
                StandInServer.Reply(pContext, "Not found: " + pPath, "text/plain", 404);
                return true;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(pBody ?? string.Empty);
            string applicationID = form["Lite_Merchant_ApplicationId"] ?? string.Empty;
            string trace = form["Lite_Merchant_Trace"] ?? string.Empty;
            string description;
            if (string.IsNullOrEmpty(applicationID))
                description = "Invalid merchant application id";
            else if (string.IsNullOrEmpty(trace))
                description = "No transaction trace given";
            else if (!mTransactions.TryGetValue(applicationID + "|" + trace, out description)
                && !mTransactions.TryGetValue("|" + trace, out description))
                description = "Transaction not found";

            // Start tags only (never self-closing), quoted values: the caller loads each <input ...> as XML.
            string page = "<html><head><title>ePay transaction query</title></head><body><form>"
                + Input("Lite_Merchant_ApplicationId", applicationID)
                + Input("Lite_Merchant_Trace", trace)
                + Input("Lite_Result_Description", description)
                + "</form></body></html>";
            StandInServer.Reply(pContext, page, "text/html");
            return true;
        }

        private static string Input(string pName, string pValue)
        {
            return "<input type=\"hidden\" name=\"" + pName + "\" value=\"" + WebUtility.HtmlEncode(pValue) + "\">";
        }
    }
}
