// BDCHotel's validation: it checks the venue's details before anything is sent to Booking.com.
using SPMS2CRS;
using Xunit;

namespace WEB2API.Tests
{
    public class PropertyValidationTests
    {
        public PropertyValidationTests()
        {
            TestHost.NewDatabase();
        }

        [Fact]
        public void IncompleteVenueIsRefusedWithTheMissingDetails()
        {
            // The venue is authorised for Booking.com but has almost no details, so validation
            // must report every missing one in a single message.
            SdlDB.Execute("INSERT INTO Venue (VenueID, Name, VenueType, BookingComCAPIAuthorised) VALUES (5, 'Bare Inn', 'Hotel', 1)");
            SdlDB.BDCUploadStruct lDetails = new SdlDB.BDCUploadStruct { VenueID = 5 };

            Assert.False(BookingCom.BDCHotel(ref lDetails, out string lMessage));
            Assert.Contains("Venue Physical Address not specified", lMessage);
            Assert.Contains("Venue Admin Firstname not specified", lMessage);
            Assert.Contains("Venue web description not specified", lMessage);
            // The Booking.com venue name is not listed as missing, even though only Name is set.
            Assert.DoesNotContain("Booking.com venue name not specified", lMessage);
        }

        [Fact]
        public void VenueWithoutBookingComDoesNothing()
        {
            // The venue is not authorised for Booking.com.
            SdlDB.Execute("INSERT INTO Venue (VenueID, Name, BookingComCAPIAuthorised) VALUES (6, 'Offline Inn', 0)");
            SdlDB.BDCUploadStruct lDetails = new SdlDB.BDCUploadStruct { VenueID = 6 };

            // BDCHotel succeeds with an empty message and leaves ChannelProperty null, so nothing
            // is built for the channel.
            Assert.True(BookingCom.BDCHotel(ref lDetails, out string lMessage));
            Assert.Equal(string.Empty, lMessage);
            Assert.Null(lDetails.ChannelProperty);
        }
    }
}
