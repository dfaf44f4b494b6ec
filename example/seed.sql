-- One venue with Booking.com enabled, its rooms and rates, and the CRS's Booking.com account (the stand-in's seed.json knows it and legal entity 5501).
INSERT OR REPLACE INTO IntegratorAccount (ChannelID, UserName, Password) VALUES (84, 'crs-integrator', 'integrator-secret');
INSERT INTO Country (CountryID, Name, Alpha2Code, Alpha3Code) VALUES (1, 'South Africa', 'ZA', 'ZAF');
INSERT INTO Venue (VenueID, Name, VenueType, CurrencyCode, BookingComCAPIAuthorised, BookingComLegalEntityID,
    PhysicalAddress, PhysicalCity, PhysicalCode, PhysicalCountryID, PostalAddress, PostalCity, PostalCode, PostalCountryID,
    AdminFirstname, AdminLastname, AdminEmail, AdminTell, Latitude, Longitude, WebDescriptionShort, Rooms, StarGrading,
    LanguagesSpoken, ChildPolicy2, PetsPolicy, TimeArrive, TimeDepart, BreakfastPrice, FacilitiesProvided)
    VALUES (1, 'Seaside Lodge', 'Hotel', 'ZAR', 1, '5501', '1 Beach Road', 'Cape Town', '8001', 1, 'PO Box 1', 'Cape Town', '8000', 1,
    'Anna', 'Admin', 'anna@lodge.example', '+27210000000', -33.9249, 18.4241, 'A lodge by the sea.', 8, 3,
    'English, German', '2 Children max_age_11@150', 'Pets By Arrangements@free', '14:00', '10:00', 120,
    '["24 Hour Reception","Restaurant","Garden","Breakfast Included","Breakfast - Continental","Air Conditioning in Room"]');
INSERT INTO RoomType (RoomTypeID, VenueID, ProductTypeID, ProductTypeName, RoomCount, MaxPax, FloorSize, BookingComRoomTypeID, BookingComName, Facilities, BedSetups)
    VALUES (11, 1, 101, 'Double Room', 5, 2, 20, 9, 'Double Room', '[{"BookingComFacilityID":11,"Description":"Air conditioning"}]', '[{"Description":"Double","Quantity":1,"Pax":2}]'),
    (12, 1, 102, 'Twin Room', 3, 2, 18, 8, 'Twin Room', '[]', '[{"Description":"Twin","Quantity":2,"Pax":1}]');
INSERT INTO RateName (RateNameID, VenueID, RateName) VALUES (21, 1, 'Standard Rate'), (22, 1, 'Breakfast Rate');
-- meal plans as getMealPlanCode and cancel policies as getCancelPolicy know them (Free until 2 days before, then 1 night: code 34)
INSERT INTO RateCode (VenueID, ProductTypeID, RateNameID, MealPlan, CancelChargeBefore, CancelChargeAfter, CancelUntil)
    VALUES (1, 101, 21, 'Room only', 'Free', '1 night', '2 Days before arrival'), (1, 101, 22, 'Bed & breakfast', 'Free', '1 night', '2 Days before arrival'),
    (1, 102, 21, 'Room only', 'Free', 'Total price', '7 Days before arrival'), (1, 102, 22, 'Bed & breakfast', 'Free', 'Total price', '7 Days before arrival');
