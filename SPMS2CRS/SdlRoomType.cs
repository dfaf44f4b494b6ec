// CRS data layer: a venue's room types (table RoomType) with their channel codes, and the room x rate policies (table RateCode).
using System.Collections.Generic;
using System.Linq;

namespace SPMS2CRS
{
    /// <summary>
    /// One RoomType row: the room type's sizes and counts plus its Booking.com codes; the static
    /// methods read and update RoomType and RateCode rows through SdlDB.
    /// </summary>
    public class SdlRoomType
    {
        public int VenueID, ProductTypeID, RoomTypeID, RoomCount, ChannelPropertyID, BookingComRoomTypeID, MaxPax;
        public string ProductTypeName, BookingComRoomCode, BookingComName, BookingComHotelCode;
        public double FloorSize;
        public bool Smoking;
        /// <summary>
        /// The image, facility and bed lists start empty rather than null, so a new instance can be
        /// iterated without checks.
        /// </summary>
        public List<int> ImagesLoaded = new List<int>();
        public List<RoomTypeFacility> Facilities = new List<RoomTypeFacility>();
        public List<RoomTypeBedSetup> BedSetups = new List<RoomTypeBedSetup>();

        /// <summary>
        /// Filled by GetRoomInfos, whose AS aliases rename the channel's columns to HotelCode and
        /// RoomCode; RateCodeID is selected only for the Future sync.
        /// </summary>
        public struct RoomInfo { public string HotelCode, RoomCode, ProductTypeName; public int ProductTypeID, RateCodeID; }
        /// <summary>
        /// One RateCode row: a room type and rate name pair with its meal plan and cancellation
        /// terms, as read by GetPolicySetups.
        /// </summary>
        public struct PolicySetup { public string CancelChargeBefore, CancelChargeAfter, CancelUntil, MealPlan; public int ProductTypeID, RateNameID; }
        public class RoomTypeFacility { public int BookingComFacilityID; public string Description; }
        public class RoomTypeBedSetup { public string SubRoomType, SubRoomNo, Description; public int Quantity, Pax; public bool PrivateBathroom; }
        public struct BDCImageTags { public int Image1TagID, Image2TagID, Image3TagID, Image4TagID; public bool IsMain1, IsMain2, IsMain3, IsMain4; }

        public class BookingCom
        {
            // Booking.com room type codes
            public enum RoomTypeNames { Apartment = 1, Quadruple = 4, Suite = 5, Triple = 7, Twin = 8, Double = 9, Single = 10, Studio = 12, Family = 13, Dormitory_Room = 25, Bed = 26, Bungalow = 27, Chalet = 28, Holiday_Home = 29, Villa = 31, Mobile_Home = 32, Tent = 33 }
        }

        public static SdlRoomType[] LoadAll(int pVenueID, int pChannelID)
        {
            return SdlDB.Load<SdlRoomType>("SELECT * FROM RoomType WHERE VenueID = @p0", pVenueID).ToArray();
        }

        /// <summary>
        /// The column name is the channel prefix plus HotelCode, so a prefix of BookingCom writes
        /// BookingComHotelCode; every room type row of the venue with that product type gets the
        /// same code.
        /// </summary>
        public static void SetHotelCode(int pVenueID, string pHotelCode, SdlReservation.SyncType pSyncType, int pProductTypeID)
        {
            SdlDB.Execute("UPDATE RoomType SET " + SdlDB.Channel(pSyncType) + "HotelCode = @p1 WHERE VenueID = @p0 AND ProductTypeID = @p2", pVenueID, pHotelCode, pProductTypeID);
        }

        /// <summary>
        /// Passing -1 as the product type matches every room type of the venue.
        /// </summary>
        public static List<RoomInfo> GetRoomInfos(SdlReservation.SyncType pSyncType, int pVenueID, bool pFlag = true)
        {
            return GetRoomInfos(pSyncType, pVenueID, -1, pFlag);
        }

        /// <summary>The room types' codes with the sync's channel, one row per room; the Future sync (promotions) gives one row per rate sold on the room (RateCodeID). Product type -1 = all.</summary>
        public static List<RoomInfo> GetRoomInfos(SdlReservation.SyncType pSyncType, int pVenueID, int pProductTypeID, bool pFlag)
        {
            string lChannel = SdlDB.Channel(pSyncType);
            // ProductTypeID and VenueID are qualified with RoomType because RateCode has columns
            // of the same names; the LEFT JOIN keeps a room type with no RateCode row as a single
            // row with an empty RateCodeID, while a room type with three rate codes gives three
            // rows.
            return SdlDB.Load<RoomInfo>("SELECT " + lChannel + "HotelCode AS HotelCode, " + lChannel + "RoomCode AS RoomCode, ProductTypeName, RoomType.ProductTypeID" + (pSyncType == SdlReservation.SyncType.Future ? ", RateCodeID FROM RoomType"
                + " LEFT JOIN RateCode ON RateCode.VenueID = RoomType.VenueID AND RateCode.ProductTypeID = RoomType.ProductTypeID" : " FROM RoomType") + " WHERE RoomType.VenueID = @p0 AND (@p1 = -1 OR RoomType.ProductTypeID = @p1)", pVenueID, pProductTypeID);
        }

        public static BDCImageTags GetBookingComImageTagIDs(int pVenueID, int pProductTypeID)
        {
            // When the venue has no room type of that product type, FirstOrDefault returns the
            // default struct, with all tag IDs 0 and no main image.
            return SdlDB.Load<BDCImageTags>("SELECT * FROM RoomType WHERE VenueID = @p0 AND ProductTypeID = @p1", pVenueID, pProductTypeID).FirstOrDefault();
        }

        public static List<PolicySetup> GetPolicySetups(int pVenueID, int pChannelPropertyID)
        {
            return SdlDB.Load<PolicySetup>("SELECT * FROM RateCode WHERE VenueID = @p0", pVenueID);
        }

        public static List<int> GetChannelPropertyRoomTypes(int pChannelPropertyID)
        {
            return SdlDB.Load<int>("SELECT ProductTypeID FROM RoomType WHERE ChannelPropertyID = @p0", pChannelPropertyID);
        }

        public static bool setBookingComRoomCodes(int pVenueID, int pRoomTypeID, string pRoomCode)
        {
            // Matches on RoomTypeID, not ProductTypeID; returns true once at least one row
            // changed, and false when no room type of the venue has that ID.
            return SdlDB.Execute("UPDATE RoomType SET BookingComRoomCode = @p2 WHERE VenueID = @p0 AND RoomTypeID = @p1", pVenueID, pRoomTypeID, pRoomCode) > 0;
        }
    }
}
