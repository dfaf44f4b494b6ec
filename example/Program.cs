// Example: the CRS host's part around the Booking.com upload of one venue (property, rooms, rates, products).
// Start the stand-ins first: mono stubs/StandIns/bin/Debug/net48/StandIns.exe 18780 stubs/StandIns/seed.json
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using SPMS2CRS;
using WEB2API;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // the CRS's database, created from the data layer's schema and the example's venue
            File.Delete("example.db");
            SdlDB.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            SdlDB.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")));
            // settings are read once, before the web request (on Mono, a request in progress hides App.config)
            foreach (Type lType in new[] { typeof(BookingCom), typeof(ServicePointManager) })
                RuntimeHelpers.RunClassConstructor(lType.TypeHandle);
            WebRequest.Create("http://127.0.0.1/");     // reads its prefix list from the config once
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/crsdev/", ""), new HttpResponse(TextWriter.Null));

            SdlDB.BDCUploadStruct lDetails = new SdlDB.BDCUploadStruct { VenueID = 1, GeneralFirstname = "Anna", GeneralLastname = "Admin" };
            bool lOk = BookingCom.BDCHotel(ref lDetails, out string lMessage);
            Console.WriteLine("BDCHotel: " + lOk + " " + lMessage);
            Console.WriteLine("  hotel code saved: " + ChannelProperty.GetChannelPropHotelCode(lDetails.ChannelProperty.ChannelPropertyID));

            lDetails.ChannelProperty = null;
            lMessage = string.Empty;
            lOk = BookingCom.BDCRooms(lDetails, ref lMessage);
            Console.WriteLine("BDCRooms: " + lOk + " " + lMessage);
            foreach (SdlRoomType lRoom in SdlRoomType.LoadAll(1, 84))
                Console.WriteLine("  " + lRoom.ProductTypeName + ": room code " + lRoom.BookingComRoomCode + " in hotel " + lRoom.BookingComHotelCode);

            lOk = BookingCom.BDCRates(1, out lMessage);
            Console.WriteLine("BDCRates: " + lOk + " " + lMessage);
            SdlVenueChannel lVenueChannel = new SdlVenueChannel();
            lVenueChannel.load(84, 1);
            foreach (VenueChannelRatesStruct lRate in lVenueChannel.Rates)
                Console.WriteLine("  " + lRate.RateName + ": rate plan code " + lRate.RateCode);

            lDetails.RoomTypeRateSetup = SdlRoomType.GetPolicySetups(1, -1);
            lOk = BookingCom.UploadProducts(lDetails, out lMessage, -1);
            Console.WriteLine("UploadProducts: " + lOk + " " + lMessage);
            foreach (SdlRoomType.PolicySetup lSetup in lDetails.RoomTypeRateSetup)
                Console.WriteLine("  room type " + lSetup.ProductTypeID + " x rate " + lSetup.RateNameID + ": " + lSetup.MealPlan + ", "
                    + lSetup.CancelChargeBefore + " until " + lSetup.CancelUntil + ", then " + lSetup.CancelChargeAfter);
        }
    }
}
