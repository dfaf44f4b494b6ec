// The channels' room-code tables (SRS.GetRoomCodes) and MyAllocator's callback URL (SRS.SetMyAllocatorURL).
using System;
using SPMS2CRS;
using StandIns;
using Xunit;

namespace WEB2API.Tests
{
    public class RoomCodesTests
    {
        /// <summary>
        /// Gives a fresh database plus seed.sql's venue 1 and its room types.
        /// </summary>
        private static void NewVenue()
        {
            TestHost.NewDatabase();
            TestHost.SeedVenue();
        }

        /// <summary>
        /// The channel 9 IntegratorAccount row and the server's vendor login must agree for
        /// MyAllocator calls to be accepted. Changing either side makes the server refuse.
        /// </summary>
        private static void SetMyAllocatorVendor()
        {
            SdlDB.Execute("INSERT INTO IntegratorAccount (ChannelID, UserName, Password) VALUES (9, 'crs-vendor', 'vendor-secret')");
            TestHost.Server.MyAllocator.VendorId = "crs-vendor";
            TestHost.Server.MyAllocator.VendorPassword = "vendor-secret";
        }

        [Fact]
        public void BookingComTableListsTheHotelsRoomsWithTheirRatesAndARefusalFails()
        {
            NewVenue();
            // This is the venue's own Booking.com login, which must match the account added on the
            // server below.
            SdlDB.Execute("UPDATE Venue SET BookingComUserName = 'lodge-user', BookingComPassword = 'lodge-pass' WHERE VenueID = 1");
            // Every room type of venue 1 gets code BDC-13, so the table covers that single hotel.
            SdlDB.Execute("UPDATE RoomType SET BookingComHotelCode = 'BDC-13' WHERE VenueID = 1");
            BookingComStandIn bookingCom = TestHost.Server.BookingCom;
            bookingCom.AddAccount("lodge-user", "lodge-pass");
            BookingComStandIn.Hotel hotel = bookingCom.AddHotel("BDC-13", "Seaside Lodge");
            hotel.Rooms["R901"] = new BookingComStandIn.Room { Code = "R901", Name = "Double Room" };
            hotel.RatePlans["RP51"] = "Standard Rate";
            // A product pairs a room with a rate plan, and each table row shows one pair: room
            // name, room code, rate name, rate code.
            hotel.Products.Add(new BookingComStandIn.Product { RoomCode = "R901", RateCode = "RP51" });

            string table = SRS.GetRoomCodes(1, 10);
            // Once the password is stale the call is refused, and the failure comes back as a
            // string starting with a newline, not as an exception.
            SdlDB.Execute("UPDATE Venue SET BookingComPassword = 'old-pass' WHERE VenueID = 1");
            string refused = SRS.GetRoomCodes(1, 10);

            Assert.Contains("<h3>Seaside Lodge - Booking.com hotel code BDC-13</h3>", table);
            Assert.Contains("<tr><td>Double Room</td><td>R901</td><td>Standard Rate</td><td>RP51</td></tr>", table);
            Assert.Equal("\nFetching Room Information Failed.", refused);
        }

        [Fact]
        public void AgodaTableListsThePropertysRoomsAndRatePlansAndARefusalFails()
        {
            NewVenue();
            // Agoda's API key travels in the service URL's query string, so revoking access means
            // storing a URL with another key.
            SdlDB.Execute("UPDATE Venue SET AgodaServiceURL = @p0 WHERE VenueID = 1", TestHost.Server.BaseURL + "/agoda/api?apiKey=agoda-key");
            SdlDB.Execute("UPDATE RoomType SET AgodaHotelCode = '5013' WHERE VenueID = 1");
            TestHost.Server.Agoda.ApiKeys.Add("agoda-key");
            TestHost.Server.Agoda.AddProperty("5013", "Seaside Lodge Agoda").AddRoom("A77", "Double").AddRatePlan("BAR7", "Best Available");

            string table = SRS.GetRoomCodes(1, 20);
            SdlDB.Execute("UPDATE Venue SET AgodaServiceURL = @p0 WHERE VenueID = 1", TestHost.Server.BaseURL + "/agoda/api?apiKey=revoked-key");
            string refused = SRS.GetRoomCodes(1, 20);

            // Unlike Booking.com, the heading shows the property's name, and rooms and rate plans
            // get separate rows with the other pair of cells left empty.
            Assert.Contains("<h3>Seaside Lodge - Agoda hotel code Seaside Lodge Agoda</h3>", table);
            Assert.Contains("<tr><td>Double</td><td>A77</td><td></td><td></td></tr>", table);
            Assert.Contains("<tr><td></td><td></td><td>Best Available</td><td>BAR7</td></tr>", table);
            Assert.Equal("\nFetching Room Information Failed.", refused);
        }

        [Fact]
        public void MyAllocatorTablesListThePropertysRoomsAndTheUsersPropertiesAndARefusalsReason()
        {
            NewVenue();
            SetMyAllocatorVendor();
            SdlDB.Execute("UPDATE Venue SET MyAllocatorUserToken = 'token-13' WHERE VenueID = 1");
            SdlDB.Execute("UPDATE RoomType SET MyAllocatorHotelCode = 'MA-13' WHERE VenueID = 1");
            TestHost.Server.MyAllocator.AddProperty("token-13", "MA-13", "Seaside on MyAllocator").AddRoom("301", "Sea View Double");

            // Channel 40 lists the rooms of the venue's property, and channel 41 lists every
            // property under the user token.
            string rooms = SRS.GetRoomCodes(1, 40);
            string properties = SRS.GetRoomCodes(1, 41);
            SdlDB.Execute("UPDATE Venue SET MyAllocatorUserToken = 'stale-token' WHERE VenueID = 1");
            string refused = SRS.GetRoomCodes(1, 41);

            Assert.Contains("<h3>Seaside Lodge - MyAllocator property MA-13</h3>", rooms);
            Assert.Contains("<tr><td>Sea View Double</td><td>301</td></tr>", rooms);
            Assert.Contains("<h3>Seaside Lodge - MyAllocator properties</h3>", properties);
            Assert.Contains("<tr><td>Seaside on MyAllocator</td><td>MA-13</td></tr>", properties);
            // Unlike the other channels' fixed failure text, a MyAllocator refusal includes the
            // server's reason.
            Assert.Equal("\nMyAllocator refused the request: Invalid user token", refused);
        }

        [Fact]
        public void ChannelsThatCannotBeAskedAreAnsweredOrRejected()
        {
            NewVenue();

            // Without the login and hotel codes the Booking.com test sets, channel 10 answers with
            // a message instead of a table.
            Assert.Equal("Venue is NOT set up for Booking.com", SRS.GetRoomCodes(1, 10));
            // Channel 30 gives a fixed message, venue 0 throws ArgumentNullException naming
            // pVenueID, and the unknown channel 50 throws ArgumentException.
            Assert.Equal("Sorry, Not Yet Implemented", SRS.GetRoomCodes(1, 30));
            Assert.Equal("pVenueID", Assert.Throws<ArgumentNullException>(() => SRS.GetRoomCodes(0, 10)).ParamName);
            Assert.Throws<ArgumentException>(() => SRS.GetRoomCodes(1, 50));
        }

        [Fact]
        public void MyAllocatorCallbackUrlIsStoredWhenAcceptedAndFalseWhenRefused()
        {
            TestHost.NewDatabase();
            SetMyAllocatorVendor();

            // On success, the URL and callback password are stored at MyAllocator, as read back
            // from the server.
            Assert.True(SRS.SetMyAllocatorURL("https://crs.example/myallocator/callback", "callback-secret"));
            Assert.Equal("https://crs.example/myallocator/callback", TestHost.Server.MyAllocator.VendorURL);
            Assert.Equal("callback-secret", TestHost.Server.MyAllocator.VendorCallbackPassword);

            // Only the server's password changes, so the CRS's stored one is stale and the call
            // returns false rather than throwing.
            TestHost.Server.MyAllocator.VendorPassword = "rotated-secret";
            Assert.False(SRS.SetMyAllocatorURL("https://crs.example/other", "other-secret"));
        }
    }
}
