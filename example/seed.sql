-- One venue with Booking.com enabled, its rooms and rates, and the CRS's Booking.com account (the stand-in's seed.json knows it).
INSERT INTO IntegratorAccount (ChannelID, UserName, Password) VALUES (84, 'crs-integrator', 'integrator-secret');
INSERT INTO Country (CountryID, Name, Alpha2Code, Alpha3Code) VALUES (1, 'South Africa', 'ZA', 'ZAF');
INSERT INTO Venue (VenueID, Name, VenueType, CurrencyCode, BookingComCAPIAuthorised, BookingComLegalEntityID,
    PhysicalAddress, PhysicalCity, PhysicalCode, PhysicalCountryID, PostalAddress, PostalCity, PostalCode, PostalCountryID,
    AdminFirstname, AdminLastname, AdminEmail, AdminTell, Latitude, Longitude, WebDescriptionShort, Rooms, StarGrading)
    VALUES (1, 'Seaside Lodge', 'Hotel', 'ZAR', 1, 'LE-1', '1 Beach Road', 'Cape Town', '8001', 1, 'PO Box 1', 'Cape Town', '8000', 1,
    'Anna', 'Admin', 'anna@lodge.example', '+27210000000', -33.9249, 18.4241, 'A lodge by the sea.', 2, 3);
INSERT INTO RoomType (RoomTypeID, VenueID, ProductTypeID, ProductTypeName, RoomCount, MaxPax, FloorSize, BookingComRoomTypeID, BookingComName, Facilities, BedSetups)
    VALUES (11, 1, 101, 'Double Room', 5, 2, 20, 9, 'Double Room', '[]', '[]'), (12, 1, 102, 'Twin Room', 3, 2, 18, 8, 'Twin Room', '[]', '[]');
INSERT INTO RateName (RateNameID, VenueID, RateName) VALUES (21, 1, 'Standard Rate'), (22, 1, 'Breakfast Rate');
INSERT INTO RateCode (VenueID, ProductTypeID, RateNameID, MealPlan, CancelChargeBefore, CancelChargeAfter, CancelUntil)
    VALUES (1, 101, 21, '', '', '', ''), (1, 101, 22, '', '', '', ''), (1, 102, 21, '', '', '', ''), (1, 102, 22, '', '', '', '');
