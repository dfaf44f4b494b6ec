// A venue's property, status, legal entities, pull, rooms, rates and products on Booking.com (the stand-in in-process).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using StandIns;
using Xunit;

namespace WEB2API.Tests
{
    public class BookingComUploadTests
    {
        /// <summary>
        /// Re-reads TestHost.Server.BookingCom on each use, like UploadedVenue.BookingCom.
        /// </summary>
        private static BookingComStandIn BDC { get { return TestHost.Server.BookingCom; } }

        public BookingComUploadTests()
        {
            // Each fact starts from a fresh database holding the venue from SeedVenue. The login
            // and legal entity 5501 are registered on BookingComStandIn.
            TestHost.NewDatabase();
            TestHost.SeedVenue();
            BDC.AddAccount("crs-integrator", "integrator-secret");
            BDC.AddLegalEntity("5501", "Seaside Hospitality (Pty) Ltd", "legal@seaside.example", "Cape Town", "ZA");
        }

        #region Upstream steps (property -> rooms -> rates)

        /// <summary>
        /// BDCHotel takes the struct by ref and fills ChannelProperty, including the new HotelCode.
        /// Later steps and assertions read that code from the returned struct.
        /// </summary>
        private static SdlDB.BDCUploadStruct UploadProperty()
        {
            SdlDB.BDCUploadStruct lDetails = new SdlDB.BDCUploadStruct { VenueID = 1, GeneralFirstname = "Anna", GeneralLastname = "Admin" };
            Assert.True(BookingCom.BDCHotel(ref lDetails, out string lMessage), lMessage);
            return lDetails;
        }

        /// <summary>
        /// Rooms need the hotel code from the property step, as
        /// VenueWithoutHotelCodeIsRefusedBeforeAnythingIsSent shows. BDCRooms gets a new struct
        /// with only VenueID, and the property step's struct is returned.
        /// </summary>
        private static SdlDB.BDCUploadStruct UploadRooms()
        {
            SdlDB.BDCUploadStruct lDetails = UploadProperty();
            string lMessage = string.Empty;
            Assert.True(BookingCom.BDCRooms(new SdlDB.BDCUploadStruct { VenueID = 1 }, ref lMessage), lMessage);
            return lDetails;
        }

        /// <summary>
        /// Rates are uploaded after rooms, following the same upstream order.
        /// </summary>
        private static SdlDB.BDCUploadStruct UploadRates()
        {
            SdlDB.BDCUploadStruct lDetails = UploadRooms();
            Assert.True(BookingCom.BDCRates(1, out string lMessage), lMessage);
            return lDetails;
        }

        /// <summary>
        /// Returns the first column of each row as strings.
        /// </summary>
        private static List<string> Saved(string pSQL)
        {
            return SdlDB.Load<string>(pSQL);
        }

        #endregion

        [Fact]
        public void BDCHotelCreatesThePropertySavesItsHotelCodeAndOverlaysItNextTime()
        {
            // The child policy amount 150.50 is checked below as Amount 15050 with DecimalPlaces
            // 2, meaning 150.50 × 100.
            SdlDB.Execute("UPDATE Venue SET ChildPolicy2 = '2 Children max_age_11@150.50'");
            SdlDB.BDCUploadStruct lDetails = UploadProperty();

            string lCode = lDetails.ChannelProperty.HotelCode;
            BookingComStandIn.Hotel lHotel = BDC.Hotels[lCode];
            Assert.Equal("Seaside Lodge", lHotel.Name);
            // The property is linked to legal entity 5501, registered in the constructor.
            Assert.Equal("5501", lHotel.LegalEntityID);
            Assert.Equal(new[] { "de", "en" }, lHotel.Content.Descendants("Language").Select(L => (string)L.Attribute("LanguageCode")));
            Assert.Equal(new[] { "34", "34", "15", "15" }, lHotel.Content.Descendants("CancelPenalty").Select(C => (string)C.Attribute("PolicyCode")));
            Assert.Equal(new[] { "15050 2" }, lHotel.Content.Descendants("Charge").Select(C => C.Attribute("Amount").Value + " " + C.Attribute("DecimalPlaces").Value));
            // The new hotel code is saved on the channel property, on the venue and on both
            // RoomType rows.
            Assert.Equal(lCode, ChannelProperty.GetChannelPropHotelCode(lDetails.ChannelProperty.ChannelPropertyID));
            Assert.Equal(new[] { lCode }, Saved("SELECT BookingComHotelCode FROM Venue"));
            Assert.Equal(new[] { lCode, lCode }, Saved("SELECT BookingComHotelCode FROM RoomType"));

            int lHotels = BDC.Hotels.Count;
            lDetails.ChannelProperty.PropertyName = "Seaside Lodge and Spa";
            // With ChannelProperty already holding the code, a second BDCHotel updates the same
            // hotel: the count is unchanged and the name is replaced.
            Assert.True(BookingCom.BDCHotel(ref lDetails, out string lMessage), lMessage);
            Assert.Equal(lHotels, BDC.Hotels.Count);
            Assert.Equal("Seaside Lodge and Spa", lHotel.Name);
        }

        [Fact]
        public void CheckPropertyClosesAndOpensThePropertyByVenueAndByChannelProperty()
        {
            SdlDB.BDCUploadStruct lDetails = UploadProperty();
            BookingComStandIn.Hotel lHotel = BDC.Hotels[lDetails.ChannelProperty.HotelCode];

            // One CheckProperty overload takes the venue object and another takes a channel
            // property id; both set the hotel's status.
            Assert.True(BookingCom.CheckProperty(SdlVenues.getAPIVenue(1), "Closed", out string lMessage), lMessage);
            Assert.Equal("Closed", lHotel.Status);
            Assert.True(BookingCom.CheckProperty(lDetails.ChannelProperty.ChannelPropertyID, "Open", out lMessage), lMessage);
            Assert.Equal("Open", lHotel.Status);
        }

        [Fact]
        public void BothGetLegalEntitiesListTheStandInsLegalEntities()
        {
            // This overload returns typed entities and a message that is empty on success.
            BookingCom.BookingComLegalEntity lEntity = BookingCom.GetLegalEntities(out string lMessage).Single(E => E.LegalEntityid == "5501");
            Assert.Equal("", lMessage);
            Assert.Equal(new[] { "Seaside Hospitality (Pty) Ltd", "legal@seaside.example", "Cape Town", "ZA" }, new[] { lEntity.CompanyName, lEntity.Email, lEntity.City, lEntity.Country });

            // The parameterless overload is turned into a JSON array whose objects use
            // HotelPartnerID, CompanyName and ContactEmail.
            JObject lListed = JArray.Parse(BookingCom.ConvertJsonToString(BookingCom.GetLegalEntities())).Children<JObject>().Single(E => (string)E["HotelPartnerID"] == "5501");
            Assert.Equal("Seaside Hospitality (Pty) Ltd", (string)lListed["CompanyName"]);
            Assert.Equal("legal@seaside.example", (string)lListed["ContactEmail"]);
        }

        [Fact]
        public void PullBDCHotelReturnsTheUploadedDetailsPoliciesAndRooms()
        {
            SdlDB.Execute(@"UPDATE Venue SET SecurityDeposit = 1, SecurityDepositAmount = 500, SecurityDepositCollectNumDays = 7, SecurityDepositCollectWhen = 'before_arrival',
                SecurityDepositCollectMethod = 'cash', SecurityDepositReturnWhen = 'at_checkout', SecurityDepositReturnMethod = 'cash', HasRestaurant = 1");
            SdlDB.Execute("INSERT INTO Restaurant (VenueID, Name, CuisinesProvided) VALUES (1, 'Sea Grill', '[\"Seafood\"]')");
            SdlDB.Execute("INSERT INTO FeePolicy (VenueID, Code, Amount, Type, ChargeFrequency) VALUES (1, 12, 150, 'Exclusive', 'Per stay'), (1, 3, 2, 'Inclusive', 'Per person per night')");
            string lCode = UploadRooms().ChannelProperty.HotelCode;
            BDC.Hotels[lCode].Content.Descendants("PetsPolicy").ToList().ForEach(P => P.Remove()); // a pets policy set on Booking.com without a fee

            // Reads the hotel's content back from Booking.com into PropertyInfoStruct for venue 1.
            SdlDB.PropertyInfoStruct lPulled = BookingCom.PullBDCHotel(1, lCode, out string lMessage);

            Assert.Equal("", lMessage);
            Assert.Equal("Seaside Lodge", lPulled.ChannelProperty.PropertyName);
            Assert.Equal(new[] { "1 Beach Road", "Cape Town", "8001" }, new[] { lPulled.ChannelProperty.PhysicalAddress, lPulled.ChannelProperty.PhysicalCity, lPulled.ChannelProperty.PhysicalCode });
            Assert.Equal(1, lPulled.ChannelProperty.PhysicalCountryID);
            Assert.Equal(-33.9249, lPulled.ChannelProperty.Latitude);
            Assert.Equal(18.4241, lPulled.ChannelProperty.Longitude);
            Assert.Equal(new[] { "+27210000000", "8000" }, new[] { lPulled.ChannelProperty.AdminTell, lPulled.ChannelProperty.PostalCode });
            Assert.Equal(new object[] { 500m, 7 }, new object[] { lPulled.ChannelProperty.SecurityDepositAmount, lPulled.ChannelProperty.SecurityDepositCollectNumDays });
            // The language codes de and en come back as names joined by " , ".
            Assert.Equal("German , English", lPulled.ChannelProperty.LanguagesSpoken);
            // One setup is read per CancelPenalty, four in all, matching the four policy codes
            // checked after the property upload.
            Assert.Equal(new[] { "1 night 2 Days before arrival", "1 night 2 Days before arrival", "Total price 7 Days before arrival", "Total price 7 Days before arrival" },
                lPulled.RoomRateSetups.Select(S => S.CancelChargeAfter + " " + S.CancelUntil));
            Assert.Equal(new[] { "12 150 Exclusive Per stay", "3 2 Inclusive Per person per night" }, lPulled.FeePolicies.Select(F => F.Code + " " + F.Amount + " " + F.Type + " " + F.ChargeFrequency));
            // Pulled rooms follow RoomTypeID order and carry the codes saved in RoomType.
            Assert.Equal(Saved("SELECT BookingComRoomCode FROM RoomType ORDER BY RoomTypeID"), lPulled.Rooms.Select(R => R.BookingComRoomCode));
            Assert.Equal(new[] { "Double Room", "Twin Room" }, lPulled.Rooms.Select(R => R.BookingComName));
            Assert.Equal(new object[] { "Sea Grill", "Seafood" }, new object[] { lPulled.Restaurant.Name }.Concat(lPulled.Restaurant.CuisinesProvided.Cast<object>()));
            // The fee part reads "free" after the PetsPolicy elements were removed above.
            Assert.Equal("Pets By Arrangements@free", lPulled.ChannelProperty.PetsPolicy);

            // a property with one contact and one standard phrase
            BDC.Hotels[lCode].Content.Descendants("ContactInfo").Where(C => (string)C.Attribute("ContactProfileType") != "PhysicalLocation").ToList().ForEach(C => C.Remove());
            // Only the SecurityDeposit standard phrase is kept. Together with the single contact
            // left above, this shows the pull still reads address and deposit from the remaining
            // content.
            BDC.Hotels[lCode].Content.Descendants("StandardPhrase").Where(P => (string)P.Attribute("Name") != "SecurityDeposit").ToList().ForEach(P => P.Remove());
            lPulled = BookingCom.PullBDCHotel(1, lCode, out lMessage);
            Assert.Equal("", lMessage);
            Assert.Equal(new object[] { "1 Beach Road", true, 500m }, new object[] { lPulled.ChannelProperty.PhysicalAddress, lPulled.ChannelProperty.SecurityDeposit, lPulled.ChannelProperty.SecurityDepositAmount });

            BookingCom.PullBDCHotel(1, "", out lMessage);
            // An empty hotel code yields two messages joined by "\n".
            Assert.Equal("HotelCode is required\nUnknown hotel code: ''", lMessage);
        }

        [Fact]
        public void BDCRoomsCreatesTheVenuesRoomsSavesTheirCodesAndDeactivatesRoomsTheVenueLacks()
        {
            // Only the property is uploaded, so the venue's rooms do not exist on Booking.com yet.
            string lCode = UploadProperty().ChannelProperty.HotelCode;
            BookingComStandIn.Hotel lHotel = BDC.Hotels[lCode];
            // A Booking.com room that matches no venue room; BDCRooms deactivates it.
            lHotel.Rooms["900001"] = new BookingComStandIn.Room { Code = "900001", RoomID = "0", Name = "Old Cottage" };
            // made on Booking.com and named like the venue's Twin Room: kept
            lHotel.Rooms["900002"] = new BookingComStandIn.Room { Code = "900002", RoomID = "0", Name = "Twin Room" };
            // The floor size is sent as SizeMeasurement "22.8".
            SdlDB.Execute("UPDATE RoomType SET FloorSize = 22.8 WHERE RoomTypeID = 11");
            // BookingComName replaces the room type's own name when sent, so room 12 appears as
            // "Garden & Pool Twin".
            SdlDB.Execute("UPDATE RoomType SET BookingComName = 'Garden & Pool Twin' WHERE RoomTypeID = 12");
            string lMessage = string.Empty;

            Assert.True(BookingCom.BDCRooms(new SdlDB.BDCUploadStruct { VenueID = 1 }, ref lMessage), lMessage);

            List<string> lRoomCodes = Saved("SELECT BookingComRoomCode FROM RoomType ORDER BY RoomTypeID");
            Assert.Equal(new[] { "Double Room", "Garden & Pool Twin" }, lRoomCodes.Select(C => lHotel.Rooms[C].Name));
            Assert.True(lRoomCodes.All(C => lHotel.Rooms[C].Active));
            Assert.Equal("22.8", (string)lHotel.Rooms[lRoomCodes[0]].GuestRoom.Descendants("Room").Single().Attribute("SizeMeasurement"));
            Assert.False(lHotel.Rooms["900001"].Active);
            Assert.True(lHotel.Rooms["900002"].Active);
        }

        [Fact]
        public void DeactivateBDCRoomsByVenueAndByHotelCodeDeactivatesAllItsRooms()
        {
            string lCode = UploadRooms().ChannelProperty.HotelCode;
            BookingComStandIn.Hotel lHotel = BDC.Hotels[lCode];
            string lMessage = string.Empty;

            // Deactivation by venue id turns off every room of the hotel.
            Assert.True(BookingCom.DeactivateBDCRooms(1, ref lMessage), lMessage);
            Assert.True(lHotel.Rooms.Values.All(R => !R.Active));

            // BDCRooms reactivates the rooms before the other overload, which takes venue object
            // and hotel code, is checked.
            Assert.True(BookingCom.BDCRooms(new SdlDB.BDCUploadStruct { VenueID = 1 }, ref lMessage), lMessage);
            Assert.True(lHotel.Rooms.Values.All(R => R.Active));
            Assert.True(BookingCom.DeactivateBDCRooms(SdlVenues.getAPIVenue(1), lCode, ref lMessage), lMessage);
            Assert.True(lHotel.Rooms.Values.All(R => !R.Active));
        }

        [Fact]
        public void BDCRatesCreatesTheRatePlansAndBDCRates1OverlaysThemInsteadOfCreatingThemTwice()
        {
            SdlDB.BDCUploadStruct lDetails = UploadRates();
            BookingComStandIn.Hotel lHotel = BDC.Hotels[lDetails.ChannelProperty.HotelCode];
            List<string> lRateCodes = Saved("SELECT BookingComRateCode FROM RateName ORDER BY RateNameID");
            Assert.Equal(new[] { "Standard Rate", "Breakfast Rate" }, lRateCodes.Select(C => lHotel.RatePlans[C]));

            // Booking.com's plan names are matched without case: the plan keeps its code and takes the CRS's spelling
            SdlDB.Execute("UPDATE RateName SET RateName = 'Standard rate' WHERE RateNameID = 21");
            // BDCRates1 works from a channel property id, while BDCRates takes a venue id.
            Assert.True(BookingCom.BDCRates1(lDetails.ChannelProperty.ChannelPropertyID, out string lMessage), lMessage);

            // The codes stay the same and the plan count stays 2, so the renamed plan was
            // overlaid, not created again.
            Assert.Equal(lRateCodes, Saved("SELECT BookingComRateCode FROM RateName ORDER BY RateNameID"));
            Assert.Equal(new[] { "Standard rate", "Breakfast Rate" }, lRateCodes.Select(C => lHotel.RatePlans[C]));
            Assert.Equal(2, lHotel.RatePlans.Count);
        }

        [Fact]
        public void GetRateCodesTakesTheRateIdAfterTheVenueIdOnly()
        {
            // Rates 5 and 125 of venue 12 are used to test how a request code ending in "5" is
            // matched.
            SdlDB.Execute("INSERT INTO RateName (RateNameID, VenueID, RateName) VALUES (5, 12, 'Other Rate'), (125, 12, 'Weekly Rate')");

            // "12125" has venue id "12" removed from its front, leaving "125". Only rate 125 gets
            // 700125; rate 5 stays unset, though "12125" also ends in "5".
            Assert.True(BookingCom.GetRateCodes(12, -1, "<OTA_HotelRatePlanNotifRS><Success/><RatePlanCrossRefs><RatePlanCrossRef RequestRatePlanCode=\"12125\" ResponseRatePlanCode=\"700125\"/></RatePlanCrossRefs></OTA_HotelRatePlanNotifRS>"));

            Assert.Equal(new[] { null, "700125" }, Saved("SELECT BookingComRateCode FROM RateName WHERE VenueID = 12 ORDER BY RateNameID"));
        }

        [Fact]
        public void UploadProductsLinksEachRoomToItsRatesAndRemovesRatePlansTheVenueNoLongerHas()
        {
            SdlDB.BDCUploadStruct lDetails = UploadRates();
            BookingComStandIn.Hotel lHotel = BDC.Hotels[lDetails.ChannelProperty.HotelCode];
            string lDoubleRoom = Saved("SELECT BookingComRoomCode FROM RoomType WHERE RoomTypeID = 11").Single();
            // Plan 900009 and its product on the double room exist only on Booking.com, so
            // UploadProducts removes that plan.
            lHotel.RatePlans["900009"] = "Winter Special";
            lHotel.Products.Add(new BookingComStandIn.Product { RoomCode = lDoubleRoom, RateCode = "900009" });

            // the Twin Room's Breakfast Rate has no cancel policy of its own
            SdlDB.Execute("UPDATE RateCode SET CancelChargeBefore = NULL WHERE ProductTypeID = 102 AND RateNameID = 22");
            // Setups are reloaded after the update, so the missing cancel charge is included in
            // the upload.
            lDetails.RoomTypeRateSetup = SdlRoomType.GetPolicySetups(1, -1);
            Assert.True(BookingCom.UploadProducts(lDetails, out string lMessage, lDetails.ChannelProperty.ChannelPropertyID), lMessage);

            Assert.False(lHotel.RatePlans.ContainsKey("900009"));
            // One product per sold room and rate pairing, shown with its meal plan code and cancel
            // policy code. The Twin Room Breakfast Rate shows "none" because it has no
            // CancelPenalty.
            Assert.Equal(new[] { "Double Room Standard Rate 14 34", "Double Room Breakfast Rate 3 34", "Twin Room Standard Rate 14 15", "Twin Room Breakfast Rate 3 none" },
                lHotel.Products.Select(P => lHotel.Rooms[P.RoomCode].Name + " " + lHotel.RatePlans[P.RateCode] + " "
                    + P.Detail.Descendants("MealPlan").Single().Attribute("MealPlanCode").Value + " " + ((string)P.Detail.Descendants("CancelPenalty").SingleOrDefault()?.Attribute("PolicyCode") ?? "none")));
        }

        [Fact]
        public void WrongCredentialsGiveTheStandInsErrorText()
        {
            // Changes every account's password, so the next calls fail authentication.
            SdlDB.Execute("UPDATE IntegratorAccount SET Password = 'wrong'");

            BookingCom.GetLegalEntities(out string lMessage);
            // The prefix ends with a space before the blank line and Booking.com's text.
            Assert.Equal("Error getting Legal Entities \n\nAuthentication failed: wrong username or password", lMessage);

            SdlDB.BDCUploadStruct lDetails = new SdlDB.BDCUploadStruct { VenueID = 1, GeneralFirstname = "Anna", GeneralLastname = "Admin" };
            Assert.False(BookingCom.BDCHotel(ref lDetails, out lMessage));
            Assert.Equal("Error Uploading Venue Details to Booking.com.\n\nAuthentication failed: wrong username or password", lMessage);
        }

        [Fact]
        public void VenueWithoutHotelCodeIsRefusedBeforeAnythingIsSent()
        {
            string lMessage = string.Empty;
            // No property was uploaded in this fact, so there is no hotel code and each call fails
            // before sending.
            Assert.False(BookingCom.BDCRooms(new SdlDB.BDCUploadStruct { VenueID = 1 }, ref lMessage));
            Assert.Equal("Booking.Com Hotelcode not specified", lMessage);

            Assert.False(BookingCom.BDCRates(1, out lMessage));
            // StartsWith is used because BDCRates may add text after the refusal.
            Assert.StartsWith("Booking.Com Hotelcode not specified", lMessage);

            Assert.False(BookingCom.UploadProducts(new SdlDB.BDCUploadStruct { VenueID = 1, RoomTypeRateSetup = SdlRoomType.GetPolicySetups(1, -1) }, out lMessage, -1));
            Assert.Equal("Booking.Com Hotelcode not specified", lMessage);
        }

        [Fact]
        public void ExceptionResponseTextGivesTheJsonErrorMessagesOrTheXmlBody()
        {
            // From a JSON body, the message of each entry in errors is returned.
            Assert.Equal("Unknown hotel code: '42'", WEB2API.getExceptionResponseText("{\"data\":{},\"errors\":[{\"code\":\"392\",\"message\":\"Unknown hotel code: '42'\"}]}", 1, 84));
            // From an XML body, the leading whitespace, the declaration and the trailing newline
            // are dropped, and &quot; comes back as a single quote.
            Assert.Equal("<response><fault code=\"401\" string=\"User 'crs' unknown\"/></response>",
                WEB2API.getExceptionResponseText("\r\n<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<response><fault code=\"401\" string=\"User &quot;crs&quot; unknown\"/></response>\n", 1, 84));
        }
    }
}
