// CRS data layer: a venue's listing on a channel (table ChannelProperty); its rates are the venue's rates (table RateName).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPMS2CRS
{
    /// <summary>
    /// Fields are matched to columns by name when SdlDB loads or saves a row.
    /// ConvertVenueToChannelProp depends on this: it reads a Venue row into this same type and
    /// copies every public field except four.
    /// </summary>
    public class ChannelProperty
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
        public List<VenueChannelRatesStruct> Rates;

        /// <summary>Inserts the channel property (giving it its id) or updates it.</summary>
        public bool Save()
        {
            // The id is replaced by whatever SdlDB.Save returns. A result of 0 or less overwrites
            // the old id and also makes Save answer false.
            ChannelPropertyID = SdlDB.Save("ChannelProperty", this);
            return ChannelPropertyID > 0;
        }

        public static ChannelProperty Load(int pChannelPropertyID)
        {
            // When no row matches, the result is null and the rate look-up is skipped.
            ChannelProperty lProperty = SdlDB.Load<ChannelProperty>("SELECT * FROM ChannelProperty WHERE ChannelPropertyID = @p0", pChannelPropertyID).FirstOrDefault();
            if (lProperty != null)
            {
                SdlVenueChannel lVenueChannel = new SdlVenueChannel();
                // Rates are read by venue alone from table RateName, and the property's ChannelID
                // is only written into each rate. Two properties of one venue therefore get the
                // same list.
                lVenueChannel.load(lProperty.ChannelID, lProperty.VenueID);
                lProperty.Rates = lVenueChannel.Rates;
            }
            return lProperty;
        }

        public static string GetChannelPropHotelCode(int pChannelPropertyID)
        {
            return SdlDB.Load<string>("SELECT HotelCode FROM ChannelProperty WHERE ChannelPropertyID = @p0", pChannelPropertyID).FirstOrDefault();
        }

        /// <summary>Fills the channel property from the venue's own details (table Venue, same column names); its id, channel, hotel code and rates stay.</summary>
        public static void ConvertVenueToChannelProp(SdlVenue pVenue, ref ChannelProperty pChannelProperty)
        {
            // Name and BookingComCAPIAuthorised are aliased so they fill PropertyName and
            // CAPIAuthorised. A missing venue leaves pChannelProperty untouched.
            ChannelProperty lVenue = SdlDB.Load<ChannelProperty>("SELECT *, Name AS PropertyName, BookingComCAPIAuthorised AS CAPIAuthorised FROM Venue WHERE VenueID = @p0", pVenue.VenueID).FirstOrDefault();
            // Every other public field is overwritten. A field the Venue query does not fill is
            // copied as lVenue's default (0, null or false), not kept.
            if (lVenue != null)
                foreach (var lField in typeof(ChannelProperty).GetFields())
                    if (!new[] { "ChannelPropertyID", "ChannelID", "HotelCode", "Rates" }.Contains(lField.Name))
                        lField.SetValue(pChannelProperty, lField.GetValue(lVenue));
        }
    }
}
