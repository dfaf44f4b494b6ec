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
            // Each test starts from the schema alone; File.Delete does not throw when the file is
            // absent.
            File.Delete("crs-tests.db");
            SdlDB.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            // Channel 84's account is the one WebHelperTests authenticates with.
            SdlDB.Execute("INSERT INTO IntegratorAccount (ChannelID, UserName, Password) VALUES (84, 'crs-integrator', 'integrator-secret')");
            // settings (and the web request classes' settings) are read once; on Mono a web request in progress makes ConfigurationManager read the (absent) web.config
            foreach (Type lType in new[] { typeof(BookingCom), typeof(SRS), typeof(VCSEpayAPI), typeof(ServicePointManager) })
                RuntimeHelpers.RunClassConstructor(lType.TypeHandle);
            // This must come before HttpContext.Current is set, so the web request settings are
            // read while no request is in progress.
            WebRequest.Create(Server.BaseURL);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/crsdev/", ""), new HttpResponse(TextWriter.Null));
        }

        /// <summary>The example's venue (example/seed.sql): venue 1 with Booking.com enabled and complete details (legal entity 5501),
        /// two room types and two rates sold on both, with meal plans and cancel policies as the CRS holds them.</summary>
        public static void SeedVenue()
        {
            // This needs the tables from NewDatabase, so call it after that.
            SdlDB.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")));
        }
    }
}
