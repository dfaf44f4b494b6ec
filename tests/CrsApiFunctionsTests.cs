// Functions: calls to the CRS's own REST API (stand-in under /crsapi, named by API.config beside the binaries).
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using Xunit;

namespace WEB2API.Tests
{
    /// <summary>
    /// Each test gets a fresh database and an API.config that points Functions at the in-process
    /// server's /crsapi path. Some tests then rewrite or delete that file to see how Functions
    /// behaves with a wrong address or with none.
    /// </summary>
    public class CrsApiFunctionsTests
    {
        /// <summary>
        /// The file lives beside the running binaries, so every test shares it. This is workable
        /// only because the assembly turns off parallel test runs.
        /// </summary>
        private static readonly string mAPIConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "API.config");

        public CrsApiFunctionsTests()
        {
            TestHost.NewDatabase();
            // This runs in the constructor, and xUnit builds a new instance for each test. A test
            // that breaks the address therefore never affects the next test.
            File.WriteAllText(mAPIConfig, "SERVER=" + TestHost.Server.BaseURL + "/crsapi");
        }

        [Fact]
        public void AddedNoteIsGivenBack()
        {
            JObject lNote = JObject.FromObject(new NoteModel { Description = "Guest arrives after midnight", ReservationID = 1001, UserID = 7, DueDate = new DateTime(2030, 3, 1) });

            Assert.True(Functions.AddNote(lNote, 1, 7, SdlDB.LogType.None));

            // The server assigns the note ID, so the test finds the note by its unique
            // description. Single throws if the note was stored zero times or twice.
            int lNoteID = TestHost.Server.CrsApi.Notes.Values.Single(N => (string)N.Note["Description"] == "Guest arrives after midnight").NoteID;
            NoteModel lRead = Functions.GetNote(lNoteID, 1, SdlDB.LogType.None).ToObject<NoteModel>();
            Assert.Equal(new object[] { lNoteID, "Guest arrives after midnight", 1001, new DateTime(2030, 3, 1) },
                new object[] { lRead.NoteID, lRead.Description, lRead.ReservationID, lRead.DueDate });

            // A second note sets only Description and ReservationID, to check that AddNote still
            // succeeds when the other fields are left at their defaults.
            Assert.True(Functions.AddNote(JObject.FromObject(new NoteModel { Description = "Correct the error in the invoice", ReservationID = 1001 }), 1, 7, SdlDB.LogType.None));
            lNoteID = TestHost.Server.CrsApi.Notes.Values.Single(N => (string)N.Note["Description"] == "Correct the error in the invoice").NoteID;
            Assert.Equal("Correct the error in the invoice", (string)Functions.GetNote(lNoteID, 1, SdlDB.LogType.None)["Description"]);
            // Appending /v0 sends the call to a path where adding the note fails, and AddNote is
            // expected to report false rather than throw.
            File.WriteAllText(mAPIConfig, "SERVER=" + TestHost.Server.BaseURL + "/crsapi/v0");
            Assert.False(Functions.AddNote(lNote, 1, 7, SdlDB.LogType.None));
        }

        [Fact]
        public void CancellingFollowsTheApiUnlessTheReservationIsPastIt()
        {
            // Both reservations are cancellable at the API, so a false result can only come from
            // CanCancelBooking's own check.
            TestHost.Server.CrsApi.Cancellable[1001] = true;
            TestHost.Server.CrsApi.Cancellable[1003] = true;

            Assert.True(Functions.CanCancelBooking(new SdlReservation { VenueID = 1, ReservationID = 1001, ReservationStatusID = 1 }, SdlDB.LogType.None));
            // Status 2 gets false without any API call. The log check proves this: each logged
            // request URL is split at "pReservationID=" and then at '&', so
            // "...pReservationID=1001&x=y" yields 1001, and only that ID appears.
            Assert.False(Functions.CanCancelBooking(new SdlReservation { VenueID = 1, ReservationID = 1003, ReservationStatusID = 2 }, SdlDB.LogType.None));
            // the API was asked about 1001 only
            Assert.Equal(new[] { 1001 }, SdlDB.Load<string>("SELECT Message FROM Log WHERE Message LIKE 'Request URL - %CanCancelBooking%'")
                .Select(M => int.Parse(M.Split(new[] { "pReservationID=" }, StringSplitOptions.None)[1].Split('&')[0])));
        }

        [Fact]
        public void ActivityIsLogged()
        {
            JObject lActivity = new JObject { ["Description"] = "Reservation 1001 sent to Booking.com", ["ReservationID"] = 1001 };

            Assert.True(Functions.AddActivityLog(lActivity, 1, SdlDB.LogType.None));

            // The server appends each posted activity to its log, so Last is the one just sent.
            // DeepEquals checks that the JSON arrived unchanged and that the venue ID was carried
            // separately.
            var lLogged = TestHost.Server.CrsApi.ActivityLog.Last();
            Assert.Equal(1, lLogged.VenueID);
            Assert.True(JToken.DeepEquals(lActivity, lLogged.Activity));
        }

        [Fact]
        public void InterfaceUserComesFromTheApiAndNotWithoutApiConfig()
        {
            // The server answers 42 for venue 1, so a match proves the value came from the API.
            TestHost.Server.CrsApi.InterfaceUserIDs[1] = 42;

            Assert.True(Functions.GetInterfaceUserID(1, SdlDB.LogType.None, out int lUserID));
            Assert.Equal(42, lUserID);
            // With API.config gone there is no address to call, and GetInterfaceUserID must return
            // false instead of throwing.
            File.Delete(mAPIConfig);
            Assert.False(Functions.GetInterfaceUserID(1, SdlDB.LogType.None, out lUserID));
        }
    }
}
