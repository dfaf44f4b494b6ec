// GetSavedTransactions, CheckSavedTransactions, GetEpayTransaction: unsaved payment transactions, checked at VCS or ePay (stand-ins seeded by each test).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using Xunit;

namespace WEB2API.Tests
{
    public class PaymentTransactionTests
    {
        public PaymentTransactionTests()
        {
            TestHost.NewDatabase();
            SdlDB.Execute("INSERT INTO Venue (VenueID, Name) VALUES (1, 'Seaside Lodge')");
            SdlDB.Execute("INSERT INTO Venue (VenueID, Name, ePayActive, ePayID) VALUES (2, 'Own Pay Inn', 1, 'venue2-epay')");
        }

        private static void AddUnsaved(int pVenueID, int pBookID, string pRef, string pTerminal, bool pIsActivity = false)
        {
            // The insert fills the columns by position, so it must follow the UnsavedReservation
            // column order in schema.sql. The last flag marks an activity booking, which is later
            // listed with Type "Activities".
            SdlDB.Execute("INSERT INTO UnsavedReservation VALUES (@p0, @p1, @p2, @p3, 'Ann Guest', '2030-03-01', '2030-03-04', '2030-02-01 10:00:00', @p4)",
                pVenueID, pBookID, pRef, pTerminal, pIsActivity);
        }

        private static List<JObject> Listed(string pRef = "")
        {
            // GetSavedTransactions returns plain objects; turning each into a JObject lets the
            // tests read fields by name.
            return VCSEpayAPI.GetSavedTransactions(pRef).Select(JObject.FromObject).ToList();
        }

        [Fact]
        public void ApprovedTransactionsAreListedWithTheServiceThatApprovedThem()
        {
            TestHost.Server.Vcs.AddTransaction("S123", "TX-VCS", "Approved", "Approved: auth 123456");
            TestHost.Server.Epay.AddTransaction("TX-EPAY", "Approved", "lordalia-epay-app");
            // TX-DECLINED is declined at both services, so it must be dropped whichever service is
            // asked.
            TestHost.Server.Vcs.AddTransaction("S123", "TX-DECLINED", "Declined");
            TestHost.Server.Epay.AddTransaction("TX-DECLINED", "Declined");
            AddUnsaved(1, 501, "TX-VCS", "S123");
            AddUnsaved(1, 502, "TX-EPAY", "LORD01", true);
            AddUnsaved(1, 503, "TX-DECLINED", "S123");

            // Rows come back in insertion order, with 503 left out.
            List<JObject> lListed = Listed();

            Assert.Equal(new[] { "TX-VCS", "TX-EPAY" }, lListed.Select(L => (string)L["VCSRefNum"]));
            Assert.Equal(new[] { "VCS", "EPAY" }, lListed.Select(L => (string)L["Result"]));
            Assert.Equal(new[] { "Accommodation", "Activities" }, lListed.Select(L => (string)L["Type"]));
            // The venue name comes from Venue for activity rows as well.
            Assert.Equal("Seaside Lodge", (string)lListed[1]["VenueName"]);
            Assert.Equal(502, (int)lListed[1]["BookID"]);
            // When nothing approved matches, the result is one placeholder row carrying the
            // message in VenueName, not an empty list.
            Assert.Equal("No Unsaved Transactions Found", (string)Listed("TX-DECLINED").Single()["VenueName"]);
        }

        [Fact]
        public void LordaliaTerminalsAndVenuesWithTheirOwnAccountGoToEpay()
        {
            // approved at VCS on the Lordalia test terminal, but that terminal's transactions are ePay's, which declined it
            TestHost.Server.Vcs.AddTransaction("LORDT1", "TX-LORDT1", "Approved");
            // VCS approved this transaction, but on this terminal ePay's decline decides, so it
            // must not be listed.
            TestHost.Server.Epay.AddTransaction("TX-LORDT1", "Declined");
            // known at ePay only under venue 2's own merchant application
            TestHost.Server.Epay.AddTransaction("TX-OWN", "Approved", "venue2-epay");
            AddUnsaved(2, 601, "TX-LORDT1", "LORDT1");
            // With an empty terminal, this transaction can only be found through venue 2's own
            // ePay ID, which is active in its Venue row.
            AddUnsaved(2, 602, "TX-OWN", "");

            // Joining "reference:result" checks which rows were listed and which service approved
            // them in a single assertion.
            Assert.Equal(new[] { "TX-OWN:EPAY" }, Listed().Select(L => L["VCSRefNum"] + ":" + L["Result"]));
        }

        [Fact]
        public void CheckSavedTransactionsGivesTheResponseText()
        {
            TestHost.Server.Vcs.AddTransaction("S123", "TX-CHECK-VCS", "Approved", "Approved: auth 654321");
            TestHost.Server.Epay.AddTransaction("TX-CHECK-EPAY", "Approved by the bank");

            // No service is passed in, so CheckSavedTransactions must find by reference which
            // service knows the transaction. The out parameter returns that service's response
            // text.
            JObject lVcs = JObject.FromObject(VCSEpayAPI.CheckSavedTransactions(1, "TX-CHECK-VCS", out string lVcsResponse).Single());
            JObject lEpay = JObject.FromObject(VCSEpayAPI.CheckSavedTransactions(1, "TX-CHECK-EPAY", out string lEpayResponse).Single());

            Assert.Equal("Approved: auth 654321", lVcsResponse);
            Assert.Equal("VCS", (string)lVcs["Result"]);
            Assert.Equal("Approved by the bank", lEpayResponse);
            Assert.Equal("EPAY", (string)lEpay["Result"]);
            // For ePay, the response text also appears in the row's Response field.
            Assert.Equal("Approved by the bank", (string)lEpay["Response"]);
        }

        [Fact]
        public void EpayTransactionIsTrueOnlyWhenApproved()
        {
            TestHost.Server.Epay.AddTransaction("TX-OK", "Approved", "lordalia-epay-app");
            TestHost.Server.Epay.AddTransaction("TX-NO", "Declined: insufficient funds", "lordalia-epay-app");

            // The out string carries the response text whether or not the transaction was
            // approved.
            Assert.True(VCSEpayAPI.GetEpayTransaction(1, "TX-OK", out string lApproved));
            Assert.Equal("Approved", lApproved);
            Assert.False(VCSEpayAPI.GetEpayTransaction(1, "TX-NO", out string lDeclined));
            Assert.Equal("Declined: insufficient funds", lDeclined);
        }
    }
}
