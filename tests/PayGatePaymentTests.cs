// DoPayGatePayment, DoPayGatePaymentEnviroment: the PayGate payment page for a booking being paid for (PayGate PayHOST stand-in, account seeded by the tests).
using System.Linq;
using SPMS2CRS;
using StandIns;
using Xunit;

namespace WEB2API.Tests
{
    public class PayGatePaymentTests
    {
        /// <summary>
        /// The same ID is the server's account key as a string and Venue.PayGateID as a number.
        /// Both must match the password for a request to be accepted.
        /// </summary>
        private const long cPayGateID = 10011072130;

        public PayGatePaymentTests()
        {
            TestHost.NewDatabase();
            TestHost.Server.PayGate.Accounts[cPayGateID.ToString()] = "paygate-secret";
            // The booking's Country holds a name, so DoPayGatePayment must map it through the
            // Country table to the alpha-3 code sent to PayGate ("Namibia" becomes "NAM").
            SdlDB.Execute("INSERT INTO Venue (VenueID, Name, CurrencyCode, PayGateID, PayGatePassword) VALUES (1, 'Seaside Lodge', 'ZAR', @p0, 'paygate-secret')", cPayGateID);
            SdlDB.Execute("INSERT INTO Country (CountryID, Name, Alpha2Code, Alpha3Code) VALUES (1, 'South Africa', 'ZA', 'ZAF'), (2, 'Namibia', 'NA', 'NAM')");
            SdlDB.Execute("INSERT INTO TempBooking (BookID, VCSRefNum, Title, FirstName, LastName, Email, Country) VALUES (71, 'PG-PAY', 'Ms', 'Anna', 'Guest', 'anna@guest.example', 'Namibia')");
        }

        [Fact]
        public void TempBookingGetsAnAutoSubmittingFormToThePaymentPage()
        {
            // The return URL already has a query string containing '&', and the reference PG-PAY
            // selects TempBooking 71.
            string lForm = VCSEpayAPI.DoPayGatePayment(1, 0, "PG-PAY", "https://www.bookings.example/book/pay.aspx?a=1&b=2", 1250.50m, out string lError);

            PayGateStandIn.Order lOrder = TestHost.Server.PayGate.Orders["PG-PAY"];
            Assert.Equal(string.Empty, lError);
            // The form posts the request ID and checksum the server issued, and the inline script
            // submits it on load, so the browser reaches the payment page without a click.
            Assert.StartsWith("<form action=\"" + TestHost.Server.BaseURL + "/payweb/process.trans\"", lForm);
            Assert.Contains("<input type=\"hidden\" name=\"PAY_REQUEST_ID\" value=\"" + lOrder.PayRequestID + "\" />", lForm);
            Assert.Contains("<input type=\"hidden\" name=\"CHECKSUM\" value=\"" + lOrder.Checksum + "\" />", lForm);
            Assert.Contains("document.forms[0].submit();", lForm);
            // The amount is sent in cents: 1250.50 × 100 = 125050. The name parts arrive
            // separately and are joined here only for comparison.
            Assert.Equal(new object[] { "ZAR", 125050, "Ms Anna Guest", "anna@guest.example", "NAM" },
                new object[] { lOrder.Currency, lOrder.Amount, lOrder.Title + " " + lOrder.FirstName + " " + lOrder.LastName, lOrder.Email, lOrder.Country });
            // After the given URL, the return URL carries the reference, the amount with two
            // decimals and the currency as "_*_"-separated pairs.
            Assert.EndsWith("_*_CompanyRef=PG-PAY_*_p4=1250.50_*_p5=ZAR", lOrder.ReturnURL);

            // Names containing '&' and non-ASCII letters must reach the server unchanged.
            SdlDB.Execute("INSERT INTO TempBooking (BookID, VCSRefNum, Title, FirstName, LastName, Email, Country) VALUES (72, 'PG-COUPLE', 'Mr & Mrs', 'Zoë & Ben', 'Müller', 'zoe@guest.example', 'Namibia')");
            Assert.NotEqual(string.Empty, VCSEpayAPI.DoPayGatePayment(1, 0, "PG-COUPLE", "https://www.bookings.example/", 80m, out lError));
            lOrder = TestHost.Server.PayGate.Orders["PG-COUPLE"];
            Assert.Equal("Mr & Mrs Zoë & Ben Müller", lOrder.Title + " " + lOrder.FirstName + " " + lOrder.LastName);
        }

        [Fact]
        public void WrongPasswordOrUnknownBookingGivesNoForm()
        {
            // The password no longer matches the server's account, and the reference changes so
            // that any order would land under a new key.
            SdlDB.Execute("UPDATE Venue SET PayGatePassword = 'stale-secret' WHERE VenueID = 1");
            SdlDB.Execute("UPDATE TempBooking SET VCSRefNum = 'PG-STALE' WHERE BookID = 71");

            Assert.Equal(string.Empty, VCSEpayAPI.DoPayGatePayment(1, 0, "PG-STALE", "https://www.bookings.example/", 10m, out string lError));
            Assert.Equal("Invalid PayGate ID or password", lError);
            // With no booking for this reference, no order may reach the server at all, so an
            // empty form alone is not enough.
            Assert.Equal(string.Empty, VCSEpayAPI.DoPayGatePayment(1, 0, "PG-NO-BOOKING", "https://www.bookings.example/", 10m, out lError));
            Assert.False(TestHost.Server.PayGate.Orders.ContainsKey("PG-NO-BOOKING"));

            // Without an ID and password, the call stops before contacting PayGate and returns its
            // own message.
            SdlDB.Execute("UPDATE Venue SET PayGateID = NULL, PayGatePassword = NULL WHERE VenueID = 1");
            Assert.Equal(string.Empty, VCSEpayAPI.DoPayGatePayment(1, 0, "PG-STALE", "https://www.bookings.example/", 10m, out lError));
            Assert.Equal("Property not authorised to use PayGate", lError);
        }

        [Fact]
        public void EnvironmentChoosesTheNotifyUrl()
        {
            // Each environment picks its own notify URL base. Only Live appends the email, venue
            // and channel as "_*_" pairs, so the test compares the start of the URL only.
            foreach (var lCase in new[] {
                new { Enviroment = VCSEpayAPI.EnviromentType.Live, URL = "https://www.bookings.example/book/app/bookSave/bookSave.aspx?m_2=ben@guest.example_*_VenueID=1_*_ChannelID=0_*_" },
                new { Enviroment = VCSEpayAPI.EnviromentType.Demo, URL = "http://bookings-test.example/bookDebug/app/bookSave/bookSave.aspx?" },
                new { Enviroment = VCSEpayAPI.EnviromentType.Development, URL = "http://localhost:59552/app/bookSave/bookSave.aspx?" } })
            {
                // This overload takes the guest's details and the PayGate credentials as arguments
                // instead of reading TempBooking and Venue. The country is still passed as a name.
                string lForm = VCSEpayAPI.DoPayGatePaymentEnviroment(1, 0, (int)lCase.Enviroment, "Mr", "Ben", "Guest", "ben@guest.example", "South Africa", "PG-ENV", 99m, cPayGateID, "paygate-secret", out string lError);

                Assert.NotEqual(string.Empty, lForm);
                Assert.StartsWith(lCase.URL, TestHost.Server.PayGate.Orders["PG-ENV"].NotifyURL);
            }
        }
    }
}
