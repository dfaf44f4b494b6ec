-- CRS database (SQLite): one table per stored class, columns named like the fields.
-- Booleans are INTEGER 0/1, dates TEXT 'yyyy-MM-dd HH:mm:ss', lists and nested records TEXT (JSON).

-- A venue, with its credentials and codes per channel and its own details (the columns ChannelProperty shares).
CREATE TABLE Venue (
    VenueID INTEGER PRIMARY KEY, Name TEXT, VenueType TEXT, CurrencyCode TEXT, SiteMinderServiceURL TEXT,
    eResUserName TEXT, eResPassword TEXT,
    BookingComUserName TEXT, BookingComPassword TEXT, BookingComCAPIAuthorised INTEGER, BookingComLegalEntityID TEXT, BookingComHotelCode TEXT,
    AgodaHotelCode TEXT, AgodaServiceURL TEXT, MyAllocatorHotelCode TEXT, MyAllocatorUserToken TEXT,
    PayGateID INTEGER, PayGatePassword TEXT, ePayActive INTEGER, ePayID TEXT, UseTax INTEGER, TaxPercentage DOUBLE,
    PhysicalCountryID INTEGER, PostalCountryID INTEGER, Rooms INTEGER, StarGrading INTEGER, SecurityDepositCollectNumDays INTEGER,
    PhysicalAddress TEXT, PhysicalCity TEXT, PhysicalCode TEXT, PostalAddress TEXT, PostalCity TEXT, PostalCode TEXT, AdminFirstname TEXT, AdminLastname TEXT, AdminEmail TEXT, AdminTell TEXT, AdminCell TEXT, WebDescriptionShort TEXT, SecurityDepositReturnWhen TEXT, SecurityDepositReturnMethod TEXT, SecurityDepositCollectWhen TEXT, SecurityDepositCollectMethod TEXT, LanguagesSpoken TEXT, ChildPolicy2 TEXT, TransportType TEXT, AirportCode TEXT, JourneyTime TEXT, EventsActivities TEXT, Attractions TEXT, TimeArrive TEXT, TimeDepart TEXT, PetsPolicy TEXT,
    Latitude DOUBLE, Longitude DOUBLE, TransportPrice DOUBLE, BreakfastPrice DOUBLE, SecurityDepositAmount DOUBLE,
    TransportArranged INTEGER, SecurityDeposit INTEGER, HasRestaurant INTEGER, GuestIdentification INTEGER, InformArrivalTime INTEGER, PayBeforeStay INTEGER, Renovation INTEGER, TattooRestriction INTEGER,
    RenovationFrom TEXT, RenovationTo TEXT,
    FacilitiesProvided TEXT
);

-- A venue's listing on a channel.
CREATE TABLE ChannelProperty (
    ChannelPropertyID INTEGER PRIMARY KEY, VenueID INTEGER, ChannelID INTEGER, HotelCode TEXT, VenueType TEXT, PropertyName TEXT, CAPIAuthorised INTEGER,
    PhysicalCountryID INTEGER, PostalCountryID INTEGER, Rooms INTEGER, StarGrading INTEGER, SecurityDepositCollectNumDays INTEGER,
    PhysicalAddress TEXT, PhysicalCity TEXT, PhysicalCode TEXT, PostalAddress TEXT, PostalCity TEXT, PostalCode TEXT, AdminFirstname TEXT, AdminLastname TEXT, AdminEmail TEXT, AdminTell TEXT, AdminCell TEXT, WebDescriptionShort TEXT, SecurityDepositReturnWhen TEXT, SecurityDepositReturnMethod TEXT, SecurityDepositCollectWhen TEXT, SecurityDepositCollectMethod TEXT, LanguagesSpoken TEXT, ChildPolicy2 TEXT, TransportType TEXT, AirportCode TEXT, JourneyTime TEXT, EventsActivities TEXT, Attractions TEXT, TimeArrive TEXT, TimeDepart TEXT, PetsPolicy TEXT,
    Latitude DOUBLE, Longitude DOUBLE, TransportPrice DOUBLE, BreakfastPrice DOUBLE, SecurityDepositAmount DOUBLE,
    TransportArranged INTEGER, SecurityDeposit INTEGER, HasRestaurant INTEGER, GuestIdentification INTEGER, InformArrivalTime INTEGER, PayBeforeStay INTEGER, Renovation INTEGER, TattooRestriction INTEGER,
    RenovationFrom TEXT, RenovationTo TEXT,
    FacilitiesProvided TEXT
);

-- A venue's room types (product types) with their codes per channel; ChannelPropertyID -1 = not linked to a channel property.
CREATE TABLE RoomType (
    RoomTypeID INTEGER PRIMARY KEY, VenueID INTEGER, ProductTypeID INTEGER, ProductTypeName TEXT, RoomCount INTEGER, ChannelPropertyID INTEGER DEFAULT -1,
    MaxPax INTEGER, FloorSize DOUBLE, Smoking INTEGER, ImagesLoaded TEXT, Facilities TEXT, BedSetups TEXT,
    BookingComRoomTypeID INTEGER, BookingComName TEXT, BookingComHotelCode TEXT, BookingComRoomCode TEXT,
    AgodaHotelCode TEXT, AgodaRoomCode TEXT, MyAllocatorHotelCode TEXT, MyAllocatorRoomCode TEXT,
    Image1TagID INTEGER, Image2TagID INTEGER, Image3TagID INTEGER, Image4TagID INTEGER, IsMain1 INTEGER, IsMain2 INTEGER, IsMain3 INTEGER, IsMain4 INTEGER
);

-- A venue's rates, with their Booking.com rate plan codes.
CREATE TABLE RateName (RateNameID INTEGER PRIMARY KEY, VenueID INTEGER, RateName TEXT, BookingComRateCode TEXT);

-- A rate sold on a room type, with its meal plan and cancel policy.
CREATE TABLE RateCode (
    RateCodeID INTEGER PRIMARY KEY, VenueID INTEGER, ProductTypeID INTEGER, RateNameID INTEGER,
    MealPlan TEXT, CancelChargeBefore TEXT, CancelChargeAfter TEXT, CancelUntil TEXT
);

CREATE TABLE RateRule (VenueID INTEGER, RuleCategory INTEGER, RuleType INTEGER, ProductTypeID INTEGER, RuleValue INTEGER, OffsetType TEXT, IsActive INTEGER);

-- The CRS's own account with a channel.
CREATE TABLE IntegratorAccount (ChannelID INTEGER PRIMARY KEY, UserName TEXT, Password TEXT);

CREATE TABLE Restaurant (
    VenueID INTEGER PRIMARY KEY, Name TEXT, OffersBreakfast INTEGER, OffersDinner INTEGER, CuisinesProvided TEXT,
    MonHoursFrom TEXT, MonHoursTo TEXT, TueHoursFrom TEXT, TueHoursTo TEXT, WedHoursFrom TEXT, WedHoursTo TEXT, ThurHoursFrom TEXT, ThurHoursTo TEXT,
    FriHoursFrom TEXT, FriHoursTo TEXT, SatHoursFrom TEXT, SatHoursTo TEXT, SunHoursFrom TEXT, SunHoursTo TEXT
);

CREATE TABLE Attraction (VenueID INTEGER, IsActive INTEGER, Name TEXT, Type TEXT, Distance TEXT, DistanceUnit TEXT);

CREATE TABLE FeePolicy (VenueID INTEGER, Code INTEGER, Amount DOUBLE, Type TEXT, Condition TEXT, ChargeFrequency TEXT, PolicyType TEXT, Coverage TEXT, Reserve TEXT);

CREATE TABLE GalleryImage (VenueID INTEGER, ImageID INTEGER, BDCTagID INTEGER, IsMain INTEGER);

CREATE TABLE Country (CountryID INTEGER PRIMARY KEY, Name TEXT, Alpha2Code TEXT, Alpha3Code TEXT);

CREATE TABLE Reservation (
    Row_ReservationID INTEGER PRIMARY KEY, VenueID INTEGER, ChannelID INTEGER, ProductTypeID INTEGER, ReservationStatusID INTEGER,
    ReservationID INTEGER, GroupFolio INTEGER, CRS_GroupID INTEGER, WebResNumber TEXT, RoomReservationID TEXT,
    DateArrival TEXT, DateDeparture TEXT, CreatedOn TEXT, IsActive INTEGER, NoShow INTEGER, BDCReported TEXT, BDCReportedCC TEXT
);

CREATE TABLE BDCPromotion (
    VenueID INTEGER, ChannelPropertyID INTEGER, Name TEXT, BDCPromoNumber TEXT, Changed INTEGER, IsActive INTEGER, IsNonRefundable INTEGER, RequireCC INTEGER,
    PromoType TEXT, PromoTypeValue INTEGER, Channel TEXT, LastMinuteUnit TEXT, BookFromTime TEXT, BookToTime TEXT, MinStayThrough INTEGER, Discount DOUBLE,
    BookableFrom TEXT, BookableTo TEXT, StayFrom TEXT, StayTo TEXT, Rooms TEXT, Rates TEXT, ActiveWeekdays TEXT, ExcludedDates TEXT, AddedDates TEXT
);

-- A booking being paid for, and card transactions whose reservations were not saved.
CREATE TABLE TempBooking (BookID INTEGER PRIMARY KEY, VCSRefNum TEXT, Title TEXT, FirstName TEXT, LastName TEXT, Email TEXT, Country TEXT);
CREATE TABLE UnsavedReservation (VenueID INTEGER, BookID INTEGER, VCSRefNum TEXT, TerminalID TEXT, GuestName TEXT, Arrival TEXT, Departure TEXT, Created TEXT, IsActivity INTEGER);
CREATE TABLE Payment (VenueID INTEGER, Reference TEXT, Created TEXT);

CREATE TABLE Log (LogID INTEGER PRIMARY KEY, VenueID INTEGER, LogType TEXT, Message TEXT, Created TEXT);
