// The web helpers the uploads and look-ups ride on, called as a host would (the Booking.com stand-in in-process).
using SPMS2CRS;
using Xunit;

namespace WEB2API.Tests
{
    public class WebHelperTests
    {
        public WebHelperTests()
        {
            TestHost.NewDatabase();
            // This login matches the channel 84 IntegratorAccount row that NewDatabase inserts.
            TestHost.Server.BookingCom.AddAccount("crs-integrator", "integrator-secret");
            // Legal entity 5501 is what the server returns from the legal entities call below.
            TestHost.Server.BookingCom.AddLegalEntity("5501", "Seaside Hospitality (Pty) Ltd", "legal@seaside.example", "Cape Town", "ZA");
        }

        [Fact]
        public void RequestWithBasicAuthenticationIsAnsweredAndReadWithTheNodeHelpers()
        {
            // GetLogType(84) sets the request's log type, and the assertion below checks that it
            // maps to BookingCom.
            WEB2API.RequestStruct lRequest = new WEB2API.RequestStruct { URL = TestHost.Server.BaseURL + "/hotels/xml/legalentities", Method = "POST", ContentType = "text/xml", Data = "<request/>", LogType = WEB2API.GetLogType(84) };

            string lAnswer = WEB2API.doWebRequest(lRequest, true, "crs-integrator", "integrator-secret");
            Assert.Equal(SdlDB.LogType.BookingCom, lRequest.LogType);
            // GetNodes finds the legalentity elements in the XML answer, and GetSingleNode reads
            // the companyname attribute of the first one.
            Assert.Equal("Seaside Hospitality (Pty) Ltd", WEB2API.GetSingleNode(WEB2API.GetNodes(lAnswer, "legalentity")[0], "@companyname"));

            // A wrong password returns the server's error text as the result instead of throwing.
            Assert.Contains("Authentication failed", WEB2API.doWebRequest(lRequest, false, "crs-integrator", "wrong"));

            // This overload gets channel 84 and reads the account from IntegratorAccount itself.
            // The non-ASCII password must be sent so that both sides agree on it.
            SdlDB.Execute("UPDATE IntegratorAccount SET Password = 'schlüssel-geheim' WHERE ChannelID = 84");
            TestHost.Server.BookingCom.AddAccount("crs-integrator", "schlüssel-geheim");
            lAnswer = WEB2API.doWebRequest(new SdlVenue(), string.Empty, string.Empty, 84, lRequest.URL);
            Assert.Equal("Seaside Hospitality (Pty) Ltd", WEB2API.GetSingleNode(WEB2API.GetNodes(lAnswer, "legalentity")[0], "@companyname"));
            // An unknown channel such as -5 maps to LogType.None.
            Assert.Equal(SdlDB.LogType.None, WEB2API.GetLogType(-5));
        }
    }
}
