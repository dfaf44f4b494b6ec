// Test helpers: the host's part (settings in App.config, database, HttpContext) and the stand-ins started in-process.
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using SPMS2CRS;
using StandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WEB2API.Tests
{
    public static class TestHost
    {
        public static readonly StandInServer Server = new StandInServer(18790).Start();

        /// <summary>A new database from schema.sql, a web request in progress, and the CRS's Booking.com integrator account.</summary>
        public static void NewDatabase()
        {
            File.Delete("crs-tests.db");
            SdlDB.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            SdlDB.Execute("INSERT INTO IntegratorAccount (ChannelID, UserName, Password) VALUES (84, 'crs-integrator', 'integrator-secret')");
            // settings (and the web request classes' settings) are read once; on Mono a web request in progress makes ConfigurationManager read the (absent) web.config
            foreach (Type lType in new[] { typeof(BookingCom), typeof(SRS), typeof(VCSEpayAPI), typeof(ServicePointManager) })
                RuntimeHelpers.RunClassConstructor(lType.TypeHandle);
            WebRequest.Create(Server.BaseURL);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/crsdev/", ""), new HttpResponse(TextWriter.Null));
        }

        /// <summary>Venue 1 with Booking.com enabled and complete details (legal entity 5501), two room types and two rates sold on both,
        /// with meal plans and cancel policies as the CRS holds them.</summary>
        public static void SeedVenue()
        {
            SdlDB.Execute(@"INSERT INTO Venue (VenueID, Name, VenueType, CurrencyCode, BookingComCAPIAuthorised, BookingComLegalEntityID,
                PhysicalAddress, PhysicalCity, PhysicalCode, PhysicalCountryID, PostalAddress, PostalCity, PostalCode, PostalCountryID,
                AdminFirstname, AdminLastname, AdminEmail, AdminTell, Latitude, Longitude, WebDescriptionShort, Rooms, StarGrading,
                LanguagesSpoken, ChildPolicy2, PetsPolicy, TimeArrive, TimeDepart, BreakfastPrice, FacilitiesProvided)
                VALUES (1, 'Seaside Lodge', 'Hotel', 'ZAR', 1, '5501', '1 Beach Road', 'Cape Town', '8001', 1, 'PO Box 1', 'Cape Town', '8000', 1,
                'Anna', 'Admin', 'anna@lodge.example', '+27210000000', -33.9249, 18.4241, 'A lodge by the sea.', 8, 3,
                'English, German', '2 Children max_age_11@150', 'Pets By Arrangements@free', '14:00', '10:00', 120,
                '[""24 Hour Reception"",""Restaurant"",""Garden"",""Breakfast Included"",""Breakfast - Continental"",""Air Conditioning in Room""]')");
            SdlDB.Execute("INSERT INTO Country (CountryID, Name, Alpha2Code, Alpha3Code) VALUES (1, 'South Africa', 'ZA', 'ZAF')");
            SdlDB.Execute(@"INSERT INTO RoomType (RoomTypeID, VenueID, ProductTypeID, ProductTypeName, RoomCount, MaxPax, FloorSize, BookingComRoomTypeID, BookingComName, Facilities, BedSetups)
                VALUES (11, 1, 101, 'Double Room', 5, 2, 20, 9, 'Double Room', '[{""BookingComFacilityID"":11}]', '[{""Description"":""Double"",""Quantity"":1,""Pax"":2}]'),
                (12, 1, 102, 'Twin Room', 3, 2, 18, 8, 'Twin Room', '[]', '[{""Description"":""Twin"",""Quantity"":2,""Pax"":1}]')");
            SdlDB.Execute("INSERT INTO RateName (RateNameID, VenueID, RateName) VALUES (21, 1, 'Standard Rate'), (22, 1, 'Breakfast Rate')");
            SdlDB.Execute(@"INSERT INTO RateCode (VenueID, ProductTypeID, RateNameID, MealPlan, CancelChargeBefore, CancelChargeAfter, CancelUntil)
                VALUES (1, 101, 21, 'Room only', 'Free', '1 night', '2 Days before arrival'), (1, 101, 22, 'Bed & breakfast', 'Free', '1 night', '2 Days before arrival'),
                (1, 102, 21, 'Room only', 'Free', 'Total price', '7 Days before arrival'), (1, 102, 22, 'Bed & breakfast', 'Free', 'Total price', '7 Days before arrival')");
        }
    }
}
