// Promotions, opportunities, guest reviews and reservation reports through the Booking.com stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using StandIns;
using Xunit;

namespace WEB2API.Tests
{
    /// <summary>Venue 1 as a finished Booking.com upload leaves it, in the database and on the stand-in.</summary>
    internal static class UploadedVenue
    {
        /// <summary>
        /// The hotel code stored on channel property 5 and on both RoomType rows in Seed; the hotel
        /// is registered on BookingComStandIn under the same code, so codes read from the database
        /// find it there.
        /// </summary>
        public const string HotelCode = "7001";
        /// <summary>
        /// Re-reads TestHost.Server.BookingCom on every access, so each caller works on whichever
        /// BookingComStandIn the shared server holds at that moment.
        /// </summary>
        public static BookingComStandIn BookingCom { get { return TestHost.Server.BookingCom; } }

        /// <summary>Listing 5 (hotel 7001) with rooms 101 and 102 and rates 21 and 22 (22 sold on room 101 only); listing 6 has no hotel code.</summary>
        public static BookingComStandIn.Hotel Seed()
        {
            // NewDatabase runs before any insert because the rows below use fixed ids such as
            // VenueID 1 and RoomTypeID 11, which the later lookups and assertions depend on.
            TestHost.NewDatabase();
            SdlDB.Execute("INSERT INTO Venue (VenueID, Name, BookingComCAPIAuthorised) VALUES (1, 'Seaside Lodge', 1)");
            // ChannelID 84 marks the Booking.com rows here and in Reservation. Property 5 carries
            // the hotel code; property 6 has a NULL code, which
            // ActingWithoutHotelCodeOrOnAnUnknownOpportunityIsRefused uses to get "Internal error:
            // No Hotel code".
            SdlDB.Execute("INSERT INTO ChannelProperty (ChannelPropertyID, VenueID, ChannelID, HotelCode) VALUES (5, 1, 84, '7001'), (6, 1, 84, NULL)");
            // Maps product types 101 and 102 to room codes R-101 and R-102, the same keys added to
            // lHotel.Rooms below. A promotion naming product type 102 therefore goes out as room
            // R-102, and room R-101 read from Booking.com comes back as 101.
            SdlDB.Execute(@"INSERT INTO RoomType (RoomTypeID, VenueID, ProductTypeID, ProductTypeName, ChannelPropertyID, BookingComHotelCode, BookingComRoomCode)
                VALUES (11, 1, 101, 'Double Room', 5, '7001', 'R-101'), (12, 1, 102, 'Twin Room', 5, '7001', 'R-102')");
            // Rate codes P-21 and P-22 are the keys of lHotel.RatePlans below, so rate name ids
            // and Booking.com parent rate ids convert in both directions.
            SdlDB.Execute("INSERT INTO RateName (RateNameID, VenueID, RateName, BookingComRateCode) VALUES (21, 1, 'Standard Rate', 'P-21'), (22, 1, 'Breakfast Rate', 'P-22')");
            // Rows 31 to 33 set which rate is sold on which product: 101 has 21 and 22, while 102
            // has only 21. The last-minute promotion on room 102 with rates 21 and 22 therefore
            // sends only P-21.
            SdlDB.Execute("INSERT INTO RateCode (RateCodeID, VenueID, ProductTypeID, RateNameID) VALUES (31, 1, 101, 21), (32, 1, 101, 22), (33, 1, 102, 21)");

            // Registers the login that BookingComStandIn accepts. Tests that set
            // IntegratorAccount.Password to another value rely on the mismatch to get
            // "Authentication failed: wrong username or password".
            BookingCom.AddAccount("crs-integrator", "integrator-secret");
            // Rooms and rate plans are keyed by the codes saved in RoomType and RateName and carry
            // the same names. Lookups by code from the database and from Booking.com's answers
            // then reach the same entries.
            BookingComStandIn.Hotel lHotel = BookingCom.AddHotel(HotelCode, "Seaside Lodge");
            lHotel.Rooms["R-101"] = new BookingComStandIn.Room { Code = "R-101", Name = "Double Room" };
            lHotel.Rooms["R-102"] = new BookingComStandIn.Room { Code = "R-102", Name = "Twin Room" };
            lHotel.RatePlans["P-21"] = "Standard Rate";
            lHotel.RatePlans["P-22"] = "Breakfast Rate";
            // Returns the hotel object so tests can read and edit its Promotions directly.
            return lHotel;
        }

        /// <summary>A Booking.com reservation of room 101, in the database and on the stand-in; returns its row id.</summary>
        public static int Reservation(string pWebResNumber, DateTime pArrival, DateTime pDeparture, DateTime pCreated)
        {
            // The row starts active with NoShow 0, which NoShowIsReportedOnceFromTheDayOfArrival
            // checks after reporting. RoomReservationID is "RR-" plus the web number; the same
            // string is registered on BookingComStandIn below.
            SdlDB.Execute(@"INSERT INTO Reservation (VenueID, ChannelID, ProductTypeID, ReservationID, WebResNumber, RoomReservationID, DateArrival, DateDeparture, CreatedOn, IsActive, NoShow)
                VALUES (1, 84, 101, 0, @p0, @p1, @p2, @p3, @p4, 1, 0)", pWebResNumber, "RR-" + pWebResNumber, pArrival, pDeparture, pCreated);
            // Registers the reservation on BookingComStandIn as well, so reports naming
            // pWebResNumber refer to a reservation known on both sides.
            BookingCom.AddReservation(pWebResNumber, HotelCode, "RR-" + pWebResNumber);
            // Row_ReservationID is assigned by the database, so it is read back by WebResNumber.
            // [0] takes the first match, and each test passes distinct numbers.
            return SdlDB.Load<int>("SELECT Row_ReservationID FROM Reservation WHERE WebResNumber = @p0", pWebResNumber)[0];
        }
    }

    // UploadPromotions, GetAllPromotions
    public class PromotionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact. This initializer therefore reseeds a fresh
        /// database and hotel before every promotion test.
        /// </summary>
        private readonly BookingComStandIn.Hotel mHotel = UploadedVenue.Seed();

        /// <summary>
        /// Only name, type, rooms and rates vary. Booking is open for 30 days from today and stays
        /// for 60 days. Rooms are product type ids and Rates are rate name ids, not Booking.com
        /// codes.
        /// </summary>
        private static BDCPromotion Promotion(string pName, string pType, int[] pRooms, int[] pRates)
        {
            return new BDCPromotion
            {
                VenueID = 1, ChannelPropertyID = 5, Name = pName, PromoType = pType, LastMinuteUnit = "Days", PromoTypeValue = 2, Channel = "Public",
                Changed = true, IsActive = true, RequireCC = true, Discount = 10, MinStayThrough = 1,
                BookableFrom = DateTime.Today, BookableTo = DateTime.Today.AddDays(30), StayFrom = DateTime.Today, StayTo = DateTime.Today.AddDays(60),
                Rooms = pRooms.ToList(), Rates = pRates.ToList()
            };
        }

        /// <summary>
        /// Collects the "id" attribute of every descendant with the given name and sorts the ids,
        /// so the assertions do not depend on element order in the XML.
        /// </summary>
        private static string[] Ids(XElement pPromotion, string pElement)
        {
            return pPromotion.Descendants(pElement).Select(E => (string)E.Attribute("id")).OrderBy(I => I).ToArray();
        }

        [Fact]
        public void UploadCreatesPromotionsWithTheirRoomsAndRatesAndDeactivatesAChangedInactiveOne()
        {
            // Last minute covers room 102 with both rates; Winter covers both rooms with both
            // rates, so each sold room and rate pairing is present.
            List<BDCPromotion> lPromotions = new List<BDCPromotion>
            {
                Promotion("Last minute", "last_minute", new[] { 102 }, new[] { 21, 22 }),
                Promotion("Winter", "basic", new[] { 101, 102 }, new[] { 21, 22 })
            };

            // The returned message is passed as the assertion's user message, so a failed upload
            // shows Booking.com's error text.
            Assert.True(BookingCom.UploadPromotions(lPromotions, out string lMessage), lMessage);

            // Reads back the saved promotions as name to BDCPromoNumber, the id Booking.com
            // assigned when each one was created.
            Dictionary<string, string> lSaved = new BDCPromotion().Load("WHERE VenueID = 1 AND ChannelPropertyID = 5").ToDictionary(P => P.Name, P => P.BDCPromoNumber);
            // The hotel holds exactly the promotions whose numbers were saved, with none missing
            // and no extras.
            Assert.Equal(mHotel.Promotions.Keys.OrderBy(K => K), lSaved.Values.OrderBy(V => V));
            XElement lLastMinute = mHotel.Promotions[lSaved["Last minute"]], lWinter = mHotel.Promotions[lSaved["Winter"]];
            // LastMinuteUnit "Days" is sent in lower case as unit="days".
            Assert.Equal("days", (string)lLastMinute.Element("last_minute").Attribute("unit"));
            Assert.Equal(new[] { "R-102" }, Ids(lLastMinute, "room"));
            Assert.Equal(new[] { "P-21" }, Ids(lLastMinute, "parent_rate"));     // rate 22 is not sold on room 102
            // BookableTo is written as the book_date end in yyyy-MM-dd form.
            Assert.Equal(DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), (string)lWinter.Element("book_date").Attribute("end"));
            Assert.Equal(new[] { "R-101", "R-102" }, Ids(lWinter, "room"));
            Assert.Equal(new[] { "P-21", "P-22" }, Ids(lWinter, "parent_rate"));

            // Winter still has Changed = true from the builder. Uploading it alone with IsActive
            // false turns it off and leaves Last minute, which was not sent, active.
            lPromotions[1].IsActive = false;
            Assert.True(BookingCom.UploadPromotions(new List<BDCPromotion> { lPromotions[1] }, out lMessage), lMessage);
            Assert.Equal("0", (string)lWinter.Attribute("active"));
            Assert.Equal("1", (string)lLastMinute.Attribute("active"));

            // Booking.com's list cannot be read: the deactivation is refused with its message, not reported done
            SdlDB.Execute("UPDATE IntegratorAccount SET Password = 'wrong'");
            // The password was broken in the database just above. Booking.com's promotion list
            // cannot be read, so this deactivation fails before anything changes.
            lPromotions[0].IsActive = false;
            Assert.False(BookingCom.UploadPromotions(new List<BDCPromotion> { lPromotions[0] }, out lMessage));
            // The message is a fixed prefix, a blank line, and Booking.com's own text.
            Assert.Equal("Error retrieving promotions from Booking.Com.\n\nAuthentication failed: wrong username or password", lMessage);
            Assert.Equal("1", (string)lLastMinute.Attribute("active"));
        }

        [Fact]
        public void AllPromotionsAreTheDatabasesMergedWithThoseListedOnBookingCom()
        {
            // The database knows Last minute as 9001 and Winter as 8000. Booking.com has no
            // promotion 8000.
            SdlDB.Execute(@"INSERT INTO BDCPromotion (VenueID, ChannelPropertyID, Name, BDCPromoNumber, IsActive, PromoType, Rooms, Rates)
                VALUES (1, 5, 'Last minute', '9001', 1, 'last_minute', '[101]', '[21]'), (1, 5, 'Winter', '8000', 0, 'basic', '[101]', '[21]')");
            // made on Booking.com: the promotion already saved, one renamed in the database's Winter's place, and a new one
            mHotel.Promotions["9001"] = XElement.Parse("<promotion id='9001' name='Last minute' type='last_minute' active='1'><last_minute unit='days' value='2'/></promotion>");
            // Booking.com holds a Winter under number 9002. After the merge, Winter carries 9002
            // and 8000 no longer appears.
            mHotel.Promotions["9002"] = XElement.Parse("<promotion id='9002' name='Winter' type='basic' active='1'><discount value='5.00'/></promotion>");
            // A promotion that exists only on Booking.com. Its codes R-101 and P-22 must be mapped
            // back to product type 101 and rate 22, and its dates and discount must be parsed.
            mHotel.Promotions["9003"] = XElement.Parse(@"<promotion id='9003' name='Extranet deal' type='basic' active='1' target_channel='public' no_cc_promotion='1'>
                <book_date start='2030-01-01' end='2030-01-31'/><stay_date start='2030-02-01' end='2030-02-28'/>
                <rooms><room id='R-101'/></rooms><parent_rates><parent_rate id='P-22'/></parent_rates><discount value='15.00'/></promotion>");

            // Takes a venue id and a channel property id, here venue 1 and property 5.
            List<BDCPromotion> lAll = BookingCom.GetAllPromotions(1, 5);

            Assert.Equal(new[] { "Extranet deal/9003", "Last minute/9001", "Winter/9002" }, lAll.Select(P => P.Name + "/" + P.BDCPromoNumber).OrderBy(N => N));
            BDCPromotion lDeal = lAll.Single(P => P.Name == "Extranet deal");
            // The discount text "15.00" is parsed to the decimal 15.
            Assert.Equal(15m, lDeal.Discount);
            Assert.False(lDeal.RequireCC);      // no_cc_promotion: Booking.com takes it without a card
            Assert.Equal(new[] { 101 }, lDeal.Rooms);
            Assert.Equal(new[] { 22 }, lDeal.Rates);
            // StayTo comes from the stay_date end attribute, 2030-02-28.
            Assert.Equal(new DateTime(2030, 2, 28), lDeal.StayTo);
            // The merged list is also written back, so the database now holds the same three names
            // and numbers.
            Assert.Equal(new[] { "Extranet deal/9003", "Last minute/9001", "Winter/9002" },
                new BDCPromotion().Load("WHERE VenueID = 1 AND ChannelPropertyID = 5").Select(P => P.Name + "/" + P.BDCPromoNumber).OrderBy(N => N));
        }
    }

    // GetOpportunities, ImplementDismissOpportunity
    public class OpportunityTests
    {
        /// <summary>
        /// Reseeds before every fact, because xUnit constructs the class anew for each one.
        /// </summary>
        public OpportunityTests()
        {
            UploadedVenue.Seed();
        }

        [Fact]
        public void OpportunitiesComeWithTheirImagesAndADismissedOneIsNoLongerListed()
        {
            // op-1 carries every field plus four image bytes. Its description contains "<br>".
            UploadedVenue.BookingCom.AddOpportunity(UploadedVenue.HotelCode, JObject.Parse(@"{ opportunity_id: 'op-1', title: 'Add photos', category: 'content_quality', description: 'Guests book<br>what they see',
                cta: 'Upload photos', implementation: 'manual', instructions: 'Add twenty photos', url: 'https://admin.booking.example/photos' }"), new byte[] { 137, 80, 78, 71 });
            // op-2 has no image and no call-to-action fields, and uses the self-closing form
            // "<br/>".
            UploadedVenue.BookingCom.AddOpportunity(UploadedVenue.HotelCode, JObject.Parse("{ opportunity_id: 'op-2', title: 'Open more dates', category: 'availability', description: 'Open dates<br/>for next year' }"));

            List<BDCOpportunity> lOpportunities = BookingCom.GetOpportunities(1, 5);

            // Opportunities come back in the order they were added.
            Assert.Equal(new[] { "op-1", "op-2" }, lOpportunities.Select(O => O.OpportunityID));
            // "content_quality" becomes "Content Quality": the underscore turns into a space and
            // each word gets a capital.
            Assert.Equal("Content Quality", lOpportunities[0].Category);
            Assert.Equal("Add photos", lOpportunities[0].Title);
            // Both "<br>" here and "<br/>" in op-2 become a single "\r".
            Assert.Equal("Guests book\rwhat they see", lOpportunities[0].Description);
            Assert.Equal(new[] { "Upload photos", "manual", "Add twenty photos", "https://admin.booking.example/photos" },
                new[] { lOpportunities[0].CTA, lOpportunities[0].Implementation, lOpportunities[0].Instructions, lOpportunities[0].URL });
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, lOpportunities[0].Image);
            Assert.Equal("Open dates\rfor next year", lOpportunities[1].Description);
            // With no image, Image is null, not an empty array.
            Assert.Null(lOpportunities[1].Image);

            // The channel property is set before acting, because the hotel code is found from it.
            // Property 6, which has no code, is refused in the next test.
            lOpportunities[0].ChannelPropertyID = 5;
            lOpportunities[0].Action = "dismiss";
            Assert.True(BookingCom.ImplementDismissOpportunity(lOpportunities[0], out string lMessage), lMessage);
            // After the dismissal only op-2 is listed.
            Assert.Equal(new[] { "op-2" }, BookingCom.GetOpportunities(1, 5).Select(O => O.OpportunityID));
        }

        [Fact]
        public void ActingWithoutHotelCodeOrOnAnUnknownOpportunityIsRefused()
        {
            // Property 6 has a NULL hotel code, so the call fails locally with the "No Hotel code"
            // message.
            BDCOpportunity lOpportunity = new BDCOpportunity { VenueID = 1, ChannelPropertyID = 6, OpportunityID = "op-9", Action = "implement" };
            Assert.False(BookingCom.ImplementDismissOpportunity(lOpportunity, out string lMessage));
            Assert.Equal("Internal error: No Hotel code", lMessage);

            lOpportunity.ChannelPropertyID = 5;
            // With property 5 the request reaches Booking.com. Contains is used because the
            // message holds Booking.com's text for the unknown id.
            Assert.False(BookingCom.ImplementDismissOpportunity(lOpportunity, out lMessage));
            Assert.Contains("Unknown opportunity_id: 'op-9'", lMessage);
        }
    }

    // GetGuestReviews, ReplyToReview, GetPropertyScores
    public class GuestReviewTests
    {
        public GuestReviewTests()
        {
            UploadedVenue.Seed();
        }

        /// <summary>
        /// Adds a review dated 10:00 on the day pDaysAgo before today, with headline "Stay " plus
        /// the id. The added JObject is returned, so a caller can edit it afterwards.
        /// </summary>
        private static JObject Review(string pReviewID, int pDaysAgo, double pScore)
        {
            return UploadedVenue.BookingCom.AddReview(UploadedVenue.HotelCode, DateTime.Now.AddDays(-pDaysAgo).Date.AddHours(10), new JObject { ["review_id"] = pReviewID, ["score"] = pScore, ["headline"] = "Stay " + pReviewID });
        }

        [Fact]
        public void ReviewsAreReadOverEveryPageAndScoresAreTheAverages()
        {
            // rv-1 is the oldest review, three days back, and fills every content and reviewer
            // field checked below.
            JObject lFirst = UploadedVenue.BookingCom.AddReview(UploadedVenue.HotelCode, DateTime.Now.AddDays(-3).Date.AddHours(10), JObject.Parse(@"{ review_id: 'rv-1', score: 8, headline: 'Lovely stay',
                reservation_id: 'BK-1', positive: 'The breakfast', negative: 'Street noise', language_code: 'de', reviewer: { name: 'Ann', country_code: 'gb', is_genius: true } }"));
            // Lowers only rv-1's clean mark, to 6. The average of 6, 9 and 10 is 25 / 3 ≈ 8.33,
            // which is checked as 8.3.
            lFirst["scoring"]["clean"] = 6;
            Review("rv-2", 2, 9);
            Review("rv-3", 1, 10);      // three reviews: two pages of two

            // Reviews are fetched by venue id alone. The message is empty on success.
            List<BDCGuestReviews> lReviews = BookingCom.GetGuestReviews(1, out string lMessage);

            Assert.Equal(string.Empty, lMessage);
            Assert.Equal(new[] { "rv-1", "rv-2", "rv-3" }, lReviews.Select(R => R.ReviewID));
            BDCGuestReviews lReview = lReviews[0];
            // HotelCode is the hotel's code, WebResNumber is reservation_id, and CreatedDate is
            // the time given to AddReview.
            Assert.Equal(new object[] { "7001", "BK-1", DateTime.Now.AddDays(-3).Date.AddHours(10) }, new object[] { lReview.HotelCode, lReview.WebResNumber, lReview.CreatedDate });
            // Staff was never set, yet it reads 8, the same as the overall score, while Clean
            // reads the 6 written above.
            Assert.Equal(new[] { 8f, 6f, 8f }, new[] { lReview.Scoring.Score, lReview.Scoring.Clean, lReview.Scoring.Staff });
            Assert.Equal(new object[] { "Ann", "gb", true }, new object[] { lReview.Reviewer.Name, lReview.Reviewer.CountryCode, lReview.Reviewer.IsGenius });
            Assert.Equal(new[] { "de", "Lovely stay", "The breakfast", "Street noise" }, new[] { lReview.Content.LanguageCode, lReview.Content.Headline, lReview.Content.Positive, lReview.Content.Negative });

            BDCGuestReviews.BDCOvarallScore lScores = BookingCom.GetPropertyScores(1, out lMessage);
            Assert.Equal(string.Empty, lMessage);
            // The overall score is the mean of 8, 9 and 10, which is 9, taken over all 3 reviews.
            Assert.Equal(9f, lScores.ReviewScore.Score);
            Assert.Equal(3, lScores.ReviewScore.ReviewCount);
            Assert.Equal(8.3f, lScores.Clean.Score);
        }

        [Fact]
        public void ReplyIsStoredAndReadBackButNotSentWithoutText()
        {
            Review("rv-1", 1, 9);
            // Single also confirms that only one review is listed.
            BDCGuestReviews lReview = BookingCom.GetGuestReviews(1, out string lMessage).Single();

            lReview.Reply.Text = "Thank you, Ann!";
            Assert.True(BookingCom.ReplyToReview(lReview, out lMessage), lMessage);
            // The reply is read back by fetching the reviews again, not from the object that was
            // sent.
            Assert.Equal("Thank you, Ann!", BookingCom.GetGuestReviews(1, out lMessage).Single().Reply.Text);

            // An empty reply makes ReplyToReview return false.
            lReview.Reply.Text = string.Empty;
            Assert.False(BookingCom.ReplyToReview(lReview, out lMessage));
            Assert.Equal(string.Empty, lMessage);   // refused before sending: the review API would answer that a reply must not be empty
            lReview.Reply.Text = "Hello";
            lReview.ReviewID = "rv-9";
            // For an unknown review the message is Booking.com's text alone, with no prefix added.
            Assert.False(BookingCom.ReplyToReview(lReview, out lMessage));
            Assert.Equal("Unknown review_id: 'rv-9'", lMessage);
        }

        [Fact]
        public void WrongIntegratorPasswordGivesBookingComsMessage()
        {
            Review("rv-1", 1, 9);
            // Changes only the ChannelID 84 account, which is the one the review calls use.
            SdlDB.Execute("UPDATE IntegratorAccount SET Password = 'an-old-password' WHERE ChannelID = 84");

            // On failure an empty list comes back, not null, and the message is Booking.com's text
            // unchanged.
            Assert.Empty(BookingCom.GetGuestReviews(1, out string lMessage));
            Assert.Equal("Authentication failed: wrong username or password", lMessage);
        }
    }

    // UploadBookingComReports
    public class ReservationReportTests
    {
        /// <summary>
        /// The number of reports BookingComStandIn held when the test began. Sent skips these, so
        /// only this test's uploads are compared.
        /// </summary>
        private int mReports;

        public ReservationReportTests()
        {
            UploadedVenue.Seed();
            mReports = UploadedVenue.BookingCom.Reports.Count;
        }

        /// <summary>
        /// Every report carries NewTotal 1500. pNewDepart stays default(DateTime) unless a stay
        /// change is reported.
        /// </summary>
        private static bool Report(string pWebResNumber, BDCReportingAPI.BookingComReportType pType, DateTime pNewDepart = default(DateTime))
        {
            return BookingCom.UploadBookingComReports(new BDCReportingAPI.BComReports { VenueID = 1, WebResNumber = pWebResNumber, ReportType = pType, NewDateDepart = pNewDepart, NewTotal = 1500 });
        }

        /// <summary>The reports the stand-in accepted since the test began, as "reservation report".</summary>
        private string[] Sent()
        {
            // Formats each report as its reservation_id followed by the report element's text, for
            // example "BK-TODAY is_no_show". Without a report element it uses "stay_change" and
            // the checkout date.
            return UploadedVenue.BookingCom.Reports.Skip(mReports).Select(R => (string)R.Element("reservation_id") + " " + (R.Element("report")?.Value ?? "stay_change " + (string)R.Element("stay_change").Element("checkout"))).ToArray();
        }

        [Fact]
        public void NoShowIsReportedOnceFromTheDayOfArrival()
        {
            UploadedVenue.Reservation("BK-TOMORROW", DateTime.Today.AddDays(1), DateTime.Today.AddDays(3), DateTime.Today.AddDays(-10));
            int lRow = UploadedVenue.Reservation("BK-TODAY", DateTime.Today, DateTime.Today.AddDays(2), DateTime.Today.AddDays(-10));

            // Arrival is tomorrow, so a no-show cannot be reported yet.
            Assert.False(Report("BK-TOMORROW", BDCReportingAPI.BookingComReportType.NoShow));
            Assert.True(Report("BK-TODAY", BDCReportingAPI.BookingComReportType.NoShow));
            // A second no-show for the same reservation is refused. Sent shows that nothing went
            // out for it.
            Assert.False(Report("BK-TODAY", BDCReportingAPI.BookingComReportType.NoShow));

            Assert.Equal(new[] { "BK-TODAY is_no_show" }, Sent());
            // The successful report also set NoShow on the database row.
            Assert.True(SdlDB.Load<bool>("SELECT NoShow FROM Reservation WHERE Row_ReservationID = @p0", lRow)[0]);
        }

        [Fact]
        public void InvalidCardIsReportedBeforeArrivalAndTheCancellationWaitsForItsTime()
        {
            UploadedVenue.Reservation("BK-ARRIVED", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2), DateTime.Today.AddDays(-10));
            int lRow = UploadedVenue.Reservation("BK-COMING", DateTime.Today.AddDays(5), DateTime.Today.AddDays(7), DateTime.Today.AddDays(-10));

            // The guest arrived yesterday, so an invalid card is no longer reported.
            Assert.False(Report("BK-ARRIVED", BDCReportingAPI.BookingComReportType.InvalidCC));
            Assert.True(Report("BK-COMING", BDCReportingAPI.BookingComReportType.InvalidCC));
            // booked long before arrival: the cancellation comes at least 24 hours after the report
            Assert.False(Report("BK-COMING", BDCReportingAPI.BookingComReportType.CancelDueToInvalidCC));
            // BDCReportedCC is the time the card was reported. At 13 hours ago the cancellation is
            // still refused; at 25 hours, on the next step, it goes through.
            SdlDB.Execute("UPDATE Reservation SET BDCReportedCC = @p1 WHERE Row_ReservationID = @p0", lRow, DateTime.Now.AddHours(-13));
            Assert.False(Report("BK-COMING", BDCReportingAPI.BookingComReportType.CancelDueToInvalidCC));
            SdlDB.Execute("UPDATE Reservation SET BDCReportedCC = @p1 WHERE Row_ReservationID = @p0", lRow, DateTime.Now.AddHours(-25));
            Assert.True(Report("BK-COMING", BDCReportingAPI.BookingComReportType.CancelDueToInvalidCC));
            // a card never reported invalid: no cancellation
            UploadedVenue.Reservation("BK-UNREPORTED", DateTime.Today.AddDays(5), DateTime.Today.AddDays(7), DateTime.Today.AddDays(-10));
            // BDCReportedCC was never set on this reservation, so there is no report time to wait
            // from.
            Assert.False(Report("BK-UNREPORTED", BDCReportingAPI.BookingComReportType.CancelDueToInvalidCC));

            // Only the two accepted calls reached Booking.com, in order. None of the refused calls
            // sent anything.
            Assert.Equal(new[] { "BK-COMING cc_is_invalid", "BK-COMING cancel_reservation_invalid_cc" }, Sent());
        }

        [Fact]
        public void StayChangeIsReportedDuringTheStayAndNotTwiceInADay()
        {
            UploadedVenue.Reservation("BK-COMING", DateTime.Today.AddDays(1), DateTime.Today.AddDays(3), DateTime.Today.AddDays(-10));
            UploadedVenue.Reservation("BK-STAYING", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2), DateTime.Today.AddDays(-10));
            DateTime lNewDepart = DateTime.Today.AddDays(4);

            // Arrival is tomorrow, so the stay has not begun and no change is reported.
            Assert.False(Report("BK-COMING", BDCReportingAPI.BookingComReportType.StayChange, lNewDepart));
            Assert.False(Report("BK-STAYING", BDCReportingAPI.BookingComReportType.StayChange, DateTime.Today.AddDays(2)));    // no change
            // Departure moves from today+2 to today+4 during the stay, so the change is sent.
            Assert.True(Report("BK-STAYING", BDCReportingAPI.BookingComReportType.StayChange, lNewDepart));
            // A further change the same day, to today+5, is refused.
            Assert.False(Report("BK-STAYING", BDCReportingAPI.BookingComReportType.StayChange, DateTime.Today.AddDays(5)));

            // The one accepted change is reported with checkout in yyyy-MM-dd form.
            Assert.Equal(new[] { "BK-STAYING stay_change " + lNewDepart.ToString("yyyy-MM-dd") }, Sent());
        }
    }
}
