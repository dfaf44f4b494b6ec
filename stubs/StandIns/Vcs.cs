// Stand-in for the VCS transaction query (replaces the VCS lookup behind SdlDB.VCSQueryURL, here BaseURL + "/vcs/query").
// The library's code does not show the real HTTP shape, so this project defines it (and SPMS2CRS.SRS.GetVCSTransaction uses it):
//   POST application/x-www-form-urlencoded  p1={TerminalID}&p2={VCSRefNum}
//   answer: <vcs><Terminal>..</Terminal><Reference>..</Reference><Status>Approved|Declined|Not found|Error</Status><Description>..</Description></vcs>
// The transactions per terminal and reference are seeded; an unknown terminal is answered with Status "Error".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Security;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class VcsStandIn : StandIn
    {
        private class Transaction
        {
            public string Status;
            public string Description;
        }

        /// <summary>Seeded transactions: key = terminal id + "|" + reference.</summary>
        private readonly Dictionary<string, Transaction> mTransactions = new Dictionary<string, Transaction>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> mTerminals = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Seeds a transaction, e.g. AddTransaction("S123", "REF1", "Approved", "Approved: auth code 123456"); status Approved or Declined.</summary>
        public void AddTransaction(string pTerminalID, string pReference, string pStatus, string pDescription = null)
        {
            mTerminals.Add(pTerminalID);
            mTransactions[pTerminalID + "|" + pReference] = new Transaction { Status = pStatus, Description = pDescription ?? pStatus };
        }

        /// <summary>Seed: { "Transactions": [ { "Terminal": "S123", "Reference": "REF1", "Status": "Approved", "Description": "..." } ] }</summary>
        public override void Seed(JToken pSeed)
        {
            foreach (JToken transaction in pSeed["Transactions"] ?? new JArray())
                AddTransaction((string)transaction["Terminal"], (string)transaction["Reference"], (string)transaction["Status"], (string)transaction["Description"]);
        }

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (!pPath.StartsWith("/vcs/", StringComparison.OrdinalIgnoreCase))
                return false;
            if (!pPath.Equals("/vcs/query", StringComparison.OrdinalIgnoreCase))
            {
                StandInServer.Reply(pContext, "Not found: " + pPath, "text/plain", 404);
                return true;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(pBody ?? string.Empty);
            string terminal = form["p1"] ?? string.Empty;
            string reference = form["p2"] ?? string.Empty;
            Transaction transaction;
            if (string.IsNullOrEmpty(terminal) || !mTerminals.Contains(terminal))
                transaction = new Transaction { Status = "Error", Description = "Unknown terminal " + terminal };
            else if (!mTransactions.TryGetValue(terminal + "|" + reference, out transaction))
                transaction = new Transaction { Status = "Not found", Description = "No transaction with reference " + reference };

            StandInServer.Reply(pContext, "<vcs><Terminal>" + SecurityElement.Escape(terminal) + "</Terminal><Reference>" + SecurityElement.Escape(reference)
                + "</Reference><Status>" + SecurityElement.Escape(transaction.Status) + "</Status><Description>" + SecurityElement.Escape(transaction.Description)
                + "</Description></vcs>");
            return true;
        }
    }
}
