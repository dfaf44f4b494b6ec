// =====================================================================================
// gaps-surface.cs.txt — the shapes the callers in src/ need from the missing data layer: a map, NOT code to commit.
// Bodies are meaningless (`throw null;`). Kinds (class/struct/enum), member kinds,
// signatures and enum values mirror what the call sites need; see GAPS.md for the
// evidence, callers and which choices are forced vs. free.
// Compiles (0 errors) together with src/ and the mends listed in GAPS.md section 7.
// =====================================================================================
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;

namespace SPMS2CRS
{
    public class SdlDB
    {
        public enum LogType { None, Warning, BookingCom, Booking_Com, Inventory, ERROR, Sicser2bdc, SDLG_API_CAPI, EXCEPTION, PMS, Agoda, eRes, GranTurismo, SalesForce, TST, NextPax, Despegar, GiataHotelCodeGetter, BOOKINGDOTCOM, AGODA, MYALLOCATOR, ePayFind, PayGatePayment, Inserted, FreeSell }
        // The 9 members used as case labels in WEB2API.getAuthentication/GetServiceURL/GetLogType must be pairwise distinct.
        // BookingCom must be 84 (literal 84 is passed wherever Booking.com auth is needed); BookingComLTG must equal BookingCom.
        // Values other than BookingCom=84 are placeholders (only distinctness is required).
        public enum ChannelID { eRes = 1, eps = 2, GranTurismoHotelReservations = 3, SalesForce = 4, TST = 5, NextPax = 6, Despegar = 7, GiataHotelCodeGetter = 8, MYAllocator = 9, BookingCom = 84, BookingComLTG = 84, BOOKINGDOTCOM = 84, AGODA = 2 }
        // Member names must equal Booking.com OTA RoomTypeName strings (ToString() is compared); values = BCRT codes.
        public enum BDCRoomTypeCodes { Apartment = 1, Quadruple = 4, Suite = 5, Triple = 7, Twin = 8, Double = 9, Single = 10, Studio = 12, Family = 13, Bungalow = 27, Chalet = 28, Villa = 31, Tent = 33 }
        public struct BDCUploadStruct
        {
            public int VenueID;
            public ChannelProperty ChannelProperty;          // MUST be a field (passed by ref)
            public List<SdlRoomType.PolicySetup> RoomTypeRateSetup;
            public string GeneralFirstname;
            public string GeneralLastname;
            public List<string> PaymentTypes;
        }
        public struct PropertyInfoStruct
        {
            public ChannelProperty ChannelProperty;
            public SdlRestaurant Restaurant;
            public List<SdlRoomType> Rooms;
            public List<SdlRoomType.PolicySetup> RoomRateSetups;
            public List<SdlFeePolicies> FeePolicies;
        }
        public const string VCSLordaliaTerminal = "";
        public const string VCSLordaliaTestTerminal = "";
        public const string ePayLive = "";
        public const string EpayLordaliaQueryURL = "";
        public static void WriteLog(string pMessage, int pVenueID, LogType pLogType) { throw null; }
        public static void WriteLog(string pMessage, int pVenueID, LogType pLogType, bool pFlag) { throw null; }
        public static void WriteLog(Exception pException, int pVenueID, LogType pLogType) { throw null; }
        public static string APIWriteLog(int pVenueID, Exception pException, LogType pLogType) { throw null; }
        public static bool ListIsNullOrEmpty<T>(List<T> pList) { throw null; }
        public static T DeepCopy<T>(T pObject) { throw null; }
    }

    public class SdlVenues
    {
        public struct APIVenue   // MUST be a struct (null is passed to overloads taking SdlVenue vs APIVenue)
        {
            public int VenueID;
            public bool BookingComCAPIAuthorised;
            public string VenueType, eResUserName, eResPassword, BookingComUserName, BookingComPassword, MyAllocatorUserToken, Name;
        }
        public static APIVenue getAPIVenue(int pVenueID) { throw null; }
        public static SdlVenue getVenue(int pVenueID) { throw null; }
        public static bool SetHotelCode(int pVenueID, string pHotelCode, SdlReservation.SyncType pSyncType) { throw null; }
        public static string getSiteMinderServiceURL(int pVenueID) { throw null; }
        public static string GetCurrencyCode(int pVenueID, int pChannelID) { throw null; }
        public static string getUserName(int pVenueID, SdlReservation.SyncType pSyncType) { throw null; }
        public static string getPassword(int pVenueID, SdlReservation.SyncType pSyncType) { throw null; }
        public static string GetServiceURL(int pVenueID, SdlReservation.SyncType pSyncType) { throw null; }
        public static long GetPayGateCompanyID(int pVenueID, int pChannelID, ref string pHeraldScript) { throw null; }
    }

    public class SdlVenue   // MUST be a class (compared to null; null passed)
    {
        public int VenueID;
        public string eResUserName, eResPassword, BookingComUserName, BookingComPassword, BookingComLegalEntityID;
        public bool BookingComCAPIAuthorised, UseTax;
        public decimal TaxPercentage;
        public static string GetVenueName(int pVenueID) { throw null; }
    }

    public class SdlReservation   // MUST be a class (compared to null)
    {
        public enum SyncType { BookingCom, Inventory, BDC, LordaliaBDC, Booking_Com, Future, BookingComCAPI, ByPropertyChannelID, Agoda, MyAllocator, Inserted }
        public int Row_ReservationID, VenueID, ProductTypeID, ReservationStatusID, ReservationID, GroupFolio, CRS_GroupID;
        public string WebResNumber, RoomReservationID;
        public DateTime DateArrival, DateDeparture, CreatedOn;
        public bool IsActive, NoShow;
        public List<SdlReservation> load(string pWhereClause, List<SqlParameter> pParameters) { throw null; }
        public static DateTime BDCReported(int pRowReservationID, bool pFlag) { throw null; }
        public static void SetDateBDCReported(int pRowReservationID, int pVenueID, bool pFlag) { throw null; }
        public static void SetResNoShow(int pRowReservationID, int pVenueID) { throw null; }
        public static List<SdlReservation> GetReservationsByWebResNum(int pVenueID, SdlDB.ChannelID pChannelID, string pWebResNumber, bool pFlag) { throw null; }
        public static int CountRoomNights(string pWebResNumber) { throw null; }
    }

    public class SdlRoomType
    {
        public int VenueID, ProductTypeID, RoomTypeID, RoomCount, ChannelPropertyID, BookingComRoomTypeID, MaxPax;
        public string ProductTypeName, BookingComRoomCode, BookingComName, BookingComHotelCode;
        public double FloorSize;
        public bool Smoking;
        public List<int> ImagesLoaded;
        public List<RoomTypeFacility> Facilities;      // runtime: new SdlRoomType() must initialise (Add without null check)
        public List<RoomTypeBedSetup> BedSetups;       // runtime: new SdlRoomType() must initialise (Add without null check)

        public struct RoomInfo { public string HotelCode, RoomCode, ProductTypeName; public int ProductTypeID, RateCodeID; }
        public struct PolicySetup { public string CancelChargeBefore, CancelChargeAfter, CancelUntil, MealPlan; public int ProductTypeID, RateNameID; }
        public class RoomTypeFacility { public int BookingComFacilityID; public string Description; }
        public class RoomTypeBedSetup { public string SubRoomType, SubRoomNo, Description; public int Quantity, Pax; public bool PrivateBathroom; }
        public struct BDCImageTags { public int Image1TagID, Image2TagID, Image3TagID, Image4TagID; public bool IsMain1, IsMain2, IsMain3, IsMain4; }
        public class BookingCom
        {
            // all 17 must be distinct (one switch); values = Booking.com BCRT room type codes
            public enum RoomTypeNames { Apartment = 1, Quadruple = 4, Suite = 5, Triple = 7, Twin = 8, Double = 9, Single = 10, Studio = 12, Family = 13, Dormitory_Room = 25, Bed = 26, Bungalow = 27, Chalet = 28, Holiday_Home = 29, Villa = 31, Mobile_Home = 32, Tent = 33 }
        }
        public static SdlRoomType[] LoadAll(int pVenueID, int pChannelID) { throw null; }
        public static void SetHotelCode(int pVenueID, string pHotelCode, SdlReservation.SyncType pSyncType, int pProductTypeID) { throw null; }
        public static List<RoomInfo> GetRoomInfos(SdlReservation.SyncType pSyncType, int pVenueID) { throw null; }
        public static List<RoomInfo> GetRoomInfos(SdlReservation.SyncType pSyncType, int pVenueID, bool pFlag) { throw null; }
        public static List<RoomInfo> GetRoomInfos(SdlReservation.SyncType pSyncType, int pVenueID, int pProductTypeID, bool pFlag) { throw null; }
        public static BDCImageTags GetBookingComImageTagIDs(int pVenueID, int pProductTypeID) { throw null; }
        public static List<PolicySetup> GetPolicySetups(int pVenueID, int pChannelPropertyID) { throw null; }
        public static List<int> GetChannelPropertyRoomTypes(int pChannelPropertyID) { throw null; }
        public static bool setBookingComRoomCodes(int pVenueID, int pRoomTypeID, string pRoomCode) { throw null; }
    }

    public class SdhRate
    {
        public struct RateCodeInfo { public string HotelCode, RateCode; public int RateNameID, RateCodeID, ProductTypeID; }
        public static List<RateCodeInfo> getRateCodeInfos(int pVenueID, SdlReservation.SyncType sync) { throw null; }   // 2nd param MUST be named `sync`
        public static bool saveBookingComRateCodes(int pVenueID, int pChannelPropertyID, int pRateNameID, string pRateCode) { throw null; }
    }

    public class RateRule
    {
        public class Rule { public int RuleType, ProductTypeID, RuleValue; public string OffsetType; public bool IsActive; }
        public struct IntegratorCodes { public string UserName, Password; }   // type name not visible at call sites (var)
        public static List<Rule> getRateRules(int pVenueID, int pRuleCategory, bool pFlag) { throw null; }
        public static IntegratorCodes GetIntegratorCodes(SdlDB.ChannelID pChannelID, int pVenueID = -1) { throw null; }
    }

    public class Miscellaneous
    {
        public class RateRuleSetups
        {
            public enum RuleCategory { API }
            public enum RuleType { CanBookXDaysBefore, CanBookUpToXDaysBefore }
        }
    }

    public class SdlChannel
    {
        // both must be 84 (= SdlDB.ChannelID.BookingCom) for getAuthentication/GetLogType to take the Booking.com branch
        public enum Channels { Booking_Com = 84, BookingCom_NEW = 84 }
    }

    public class ChannelProperty   // MUST be a class (compared to null)
    {
        public int ChannelPropertyID, VenueID, ChannelID, PhysicalCountryID, PostalCountryID, Rooms, StarGrading, SecurityDepositCollectNumDays;
        public string HotelCode, VenueType, PhysicalAddress, PhysicalCity, PhysicalCode, PostalAddress, PostalCity, PostalCode,
            AdminFirstname, AdminLastname, AdminEmail, AdminTell, AdminCell, WebDescriptionShort, PropertyName,
            SecurityDepositReturnWhen, SecurityDepositReturnMethod, SecurityDepositCollectWhen, SecurityDepositCollectMethod,
            LanguagesSpoken, ChildPolicy2, TransportType, AirportCode, JourneyTime, EventsActivities, Attractions, TimeArrive, TimeDepart, PetsPolicy;
        public double Latitude, Longitude;
        public decimal TransportPrice, BreakfastPrice, SecurityDepositAmount;
        public bool CAPIAuthorised, TransportArranged, SecurityDeposit, HasRestaurant, GuestIdentification, InformArrivalTime, PayBeforeStay, Renovation, TattooRestriction;
        public DateTime RenovationFrom, RenovationTo;
        public List<string> FacilitiesProvided;
        public List<ChannelPropertyRate> Rates;
        public class ChannelPropertyRate { public string RateCode, RateName; public int ChannelID, RateNameID, VenueID; }   // element type name not visible
        public bool Save() { throw null; }
        public static ChannelProperty Load(int pChannelPropertyID) { throw null; }
        public static string GetChannelPropHotelCode(int pChannelPropertyID) { throw null; }
        public static void ConvertVenueToChannelProp(SdlVenue pVenue, ref ChannelProperty pChannelProperty) { throw null; }
    }

    public struct VenueChannelRatesStruct { public string RateCode, RateName; public int ChannelID, RateNameID, VenueID; }

    public class SdlVenueChannel
    {
        public List<VenueChannelRatesStruct> Rates;
        public void load(int pChannelID, int pVenueID) { throw null; }
    }

    public class SdlRestaurant
    {
        public int VenueID;
        public string Name, MonHoursFrom, MonHoursTo, TueHoursFrom, TueHoursTo, WedHoursFrom, WedHoursTo, ThurHoursFrom, ThurHoursTo, FriHoursFrom, FriHoursTo, SatHoursFrom, SatHoursTo, SunHoursFrom, SunHoursTo;
        public bool OffersBreakfast, OffersDinner;
        public ArrayList CuisinesProvided;   // must accept `new ArrayList()`: ArrayList or IList
        public bool load(int pVenueID, int pChannelPropertyID) { throw null; }
    }

    public class SdlAttractions
    {
        public bool IsActive;
        public string Name, Type, Distance, DistanceUnit;
        public static List<SdlAttractions> GetAttractions(int pVenueID, int pChannelPropertyID) { throw null; }
    }

    public class SdlFeePolicies
    {
        public int Code;
        public decimal Amount;
        public string Type, Condition, ChargeFrequency, PolicyType, Coverage, Reserve;
        public static List<SdlFeePolicies> loadAll(int pVenueID, int pChannelPropertyID) { throw null; }
    }

    public class SdlImage
    {
        public class GalleryImage { public int BDCTagID, ImageID; public bool IsMain; }
        public static List<GalleryImage> LoadGalleryImages(int pVenueID, int pChannelPropertyID) { throw null; }
    }

    public class SdlCountries
    {
        public static string GetCountryAlpha2Code(int pCountryID, string pCountryName) { throw null; }
        public static string GetCountryAlpha3Code(int pCountryID, string pCountryName) { throw null; }
        public static int GetCountryByAlpha2Code(string pAlpha2Code) { throw null; }
    }

    public class SdlTempBooking
    {
        public string Title, FirstName, LastName, Email, Country;
        public void load(int pBookID) { throw null; }
        public static List<int> GetBookIDs(string pVcsRefNum) { throw null; }
    }

    public class BDCPromotion   // MUST be a class (compared to null; members of List<BDCPromotion>[i] assigned)
    {
        public int VenueID, ChannelPropertyID, MinStayThrough, PromoTypeValue;
        public bool Changed, IsActive, IsNonRefundable, RequireCC;
        public string BDCPromoNumber, Name, PromoType, Channel, LastMinuteUnit, BookFromTime, BookToTime;
        public DateTime BookableFrom, BookableTo, StayFrom, StayTo;
        public List<int> Rooms, Rates;
        public List<string> ActiveWeekdays;
        public List<DateTime> ExcludedDates, AddedDates;
        public decimal Discount;
        public List<BDCPromotion> Load(string pWhereClause) { throw null; }
        public static bool Save(BDCPromotion pPromotion) { throw null; }
    }

    public class BDCOpportunity
    {
        public byte[] Image;
        public string Category, CTA, Description, DestinationAPI, Implementation, Instructions, OpportunityID, Title, URL, Action;
        public int VenueID, ChannelPropertyID;
    }

    public class BDCGuestReviews   // MUST be a class (compared to null)
    {
        public int VenueID;
        public string HotelCode, ReviewID, WebResNumber;
        public DateTime CreatedDate, DateLastChanged;
        public BDCScoring Scoring;
        public BDCReviewer Reviewer;
        public BDCContent Content;
        public BDCReply Reply;
        public class BDCScoring { public float Score, Clean, Facilities, Location, Service, Staff, Value, Comfort; }
        public class BDCReviewer { public string CountryCode, Name; public bool IsGenius; }
        public class BDCContent { public string LanguageCode, Headline, Positive, Negative; }
        public class BDCReply { public string Text; public DateTime DateLastChanged; }
        public class BDCOvarallScore { public BDCScore ReviewScore, Clean, Location, Comfort, Value; }
        public class BDCScore { public float Score; public int ReviewCount; }
    }

    public class BDCReportingAPI
    {
        public enum BookingComReportType { NoShow, InvalidCC, StayChange, CancelDueToInvalidCC }   // distinct (one switch)
        public class BComReports
        {
            public int ReservationID, VenueID;
            public string WebResNumber;
            public BookingComReportType ReportType;
            public bool WaiveNoShowFees;
            public DateTime NewDateDepart;
            public decimal NewTotal;
        }
    }

    public class SRS
    {
        public enum MyAllocatorRequests { CODES, HOTELSLIST, SET_VENDORS }
        public class UnsavedReservations
        {
            public int VenueID, BookID;
            public string VCSRefNum, TerminalID, VenueName, GuestName;
            public DateTime Arrival, Departure, Created;
            public bool IsActivity;
        }
        public static List<UnsavedReservations> GetUnSavedReservations(string pVCSRefNum) { throw null; }
        public static bool GetVCSTransaction(UnsavedReservations pUnsavedRes, ref string pResponseText) { throw null; }
        public static string GenerateCodesTable(SdlDB.ChannelID pChannelID, string pVenueName, XmlNodeList pRoomNodes, XmlNodeList pRatePlanNodes, string pHotelCode) { throw null; }
        public static string GenerateCodesTable(SdlDB.ChannelID pChannelID, string pVenueName, bool pIsRoomList, string pJson, string pHotelCode) { throw null; }
        public static string GetMyAllocatorRequest(MyAllocatorRequests pRequest, string pArg1, string pArg2) { throw null; }
        public static bool ParseMyAllocatorResponse(string pJson) { throw null; }
    }
}

// Namespaces named only in `using` directives: must exist, no type needed (see GAPS.md).

// SHDClasses: imported (with SPMS2CRS) by VCSEpayAPI.cs, GalreTec/.../BookingCom.cs, WEB2API/BookingCom/BookingCom.cs.
// Client/BankClient/Banking are only used by VCSEpayAPI.cs → SHDClasses or SPMS2CRS (both compile).
namespace SHDClasses
{
    public class Client { public static bool ePayActive(int pVenueID) { throw null; } }
    public class BankClient { public static string GetePayID(int pVenueID) { throw null; } }
    public class Banking { public static List<object> Search(int pVenueID, int pArg2, string pReference, string pArg4, string pArg5, string pArg6, string pArg7, DateTime pFrom, DateTime pTo) { throw null; } }
}

// SpmsUtils: only imported by SRS/SRSwork.cs, which calls TLSValidator.OverrideValidation() unqualified.
namespace SpmsUtils
{
    public static class TLSValidator { public static void OverrideValidation() { throw null; } }
}
