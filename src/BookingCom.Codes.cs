/*
 * Converts property data between readable labels and numeric or short string codes, and groups
 * restaurant opening hours into one entry per shared schedule. Every method is static and reads
 * only its arguments, so there is no shared state and no required call order. Most label-to-code
 * methods have a reverse method that turns the code back into the label. When a label is added or
 * its code changed, both methods of the pair need the same edit, or round trips stop matching.
 * Unmatched input usually yields an empty string, but the charge frequency lookup yields -1 and
 * two lookups return the input unchanged.
 */
using SPMS2CRS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WEB2API
{
    public partial class BookingCom
    {
        /// <summary>
        /// Builds one entry per distinct opening schedule; each entry lists the days that share it
        /// as Day='1' flags, followed by Start and End values. A day whose from and to values are
        /// equal, including both null or both empty, counts as having no hours and produces no
        /// entry. Example: Mon and Tue 09:00 to 17:00, Wed 10:00 to 14:00, and equal from and to on
        /// the other days give two entries: Mon='1' Tue='1' Start='09:00' End='17:00' and Weds='1'
        /// Start='10:00' End='14:00'.
        /// </summary>
        private static List<string> getOperationTimes(SdlRestaurant restaurant)
        {
            // Entries are added in the order of the earliest day in each schedule, starting from
            // Monday.
            var operationTimes = new List<string>();
            // A flag becomes true once its day has either been skipped as having no hours or been
            // folded into an entry; the loop runs until all seven are true.
            var mon = false;
            var tue = false;
            var wed = false;
            var thu = false;
            var fri = false;
            var sat = false;
            var sun = false;
            // These three values hold the schedule being built in the current pass and are cleared
            // after every entry.
            var time = string.Empty;
            var handledFrom = string.Empty;
            var handledTo = string.Empty;
            // Each pass works on the earliest day whose flag is still false. The loop always ends:
            // a pass either sets that day's flag and continues, breaks, or reaches the matching
            // block below, where the chosen day matches its own hours and so gets flagged.
            while (!mon || !tue || !wed || !thu || !fri || !sat || !sun)
            {
                if (!mon)
                {
                    // Equal from and to values mean Monday has no opening period, so it is marked
                    // handled and the loop restarts without adding an entry; each later day
                    // follows the same rule.
                    if (restaurant.MonHoursFrom == restaurant.MonHoursTo)
                    {
                        mon = true;
                        continue;
                    }
                    // The chosen day's hours become the schedule that every still-unhandled day is
                    // compared against below.
                    handledFrom = restaurant.MonHoursFrom;
                    handledTo = restaurant.MonHoursTo;
                    // The Start and End part is built first, and the day flags are prepended to
                    // its front below.
                    time = "Start='" + restaurant.MonHoursFrom + "' End='" + restaurant.MonHoursTo + "'";
                }
                else if (!tue)
                {
                    if (restaurant.TueHoursFrom == restaurant.TueHoursTo)
                    {
                        tue = true;
                        continue;
                    }
                    handledFrom = restaurant.TueHoursFrom;
                    handledTo = restaurant.TueHoursTo;
                    time = "Start='" + restaurant.TueHoursFrom + "' End='" + restaurant.TueHoursTo + "'";
                }
                else if (!wed)
                {
                    if (restaurant.WedHoursFrom == restaurant.WedHoursTo)
                    {
                        wed = true;
                        continue;
                    }
                    handledFrom = restaurant.WedHoursFrom;
                    handledTo = restaurant.WedHoursTo;
                    time = "Start='" + restaurant.WedHoursFrom + "' End='" + restaurant.WedHoursTo + "'";
                }
                else if (!thu)
                {
                    if (restaurant.ThurHoursFrom == restaurant.ThurHoursTo)
                    {
                        thu = true;
                        continue;
                    }
                    handledFrom = restaurant.ThurHoursFrom;
                    handledTo = restaurant.ThurHoursTo;
                    time = "Start='" + restaurant.ThurHoursFrom + "' End='" + restaurant.ThurHoursTo + "'";
                }
                else if (!fri)
                {
                    if (restaurant.FriHoursFrom == restaurant.FriHoursTo)
                    {
                        fri = true;
                        continue;
                    }
                    handledFrom = restaurant.FriHoursFrom;
                    handledTo = restaurant.FriHoursTo;
                    time = "Start='" + restaurant.FriHoursFrom + "' End='" + restaurant.FriHoursTo + "'";
                }
                else if (!sat)
                {
                    if (restaurant.SatHoursFrom == restaurant.SatHoursTo)
                    {
                        sat = true;
                        continue;
                    }
                    handledFrom = restaurant.SatHoursFrom;
                    handledTo = restaurant.SatHoursTo;
                    time = "Start='" + restaurant.SatHoursFrom + "' End='" + restaurant.SatHoursTo + "'";
                }
                else if (!sun)
                {
                    if (restaurant.SunHoursFrom == restaurant.SunHoursTo)
                    {
                        sun = true;
                        continue;
                    }
                    handledFrom = restaurant.SunHoursFrom;
                    handledTo = restaurant.SunHoursTo;
                    time = "Start='" + restaurant.SunHoursFrom + "' End='" + restaurant.SunHoursTo + "'";
                }
                // A schedule with only one side empty or null ends the whole loop, not just this
                // day. Entries already added are returned and all later days are dropped. For
                // example, Mon from '09:00' with an empty to value returns an empty list even if
                // Tuesday has hours.
                if (string.IsNullOrEmpty(handledFrom) || string.IsNullOrEmpty(handledTo))
                {
                    break;
                }
                // Days are tested from Sunday back to Monday and each match is prepended, so the
                // flags read Monday to Sunday in the finished string. The day chosen above matches
                // itself and gets flagged here. Only days still unflagged are tested, so a day
                // never appears in two entries.
                if (!sun && restaurant.SunHoursFrom == handledFrom && restaurant.SunHoursTo == handledTo)
                {
                    time = "Sun='1' " + time;
                    sun = true;
                }
                if (!sat && restaurant.SatHoursFrom == handledFrom && restaurant.SatHoursTo == handledTo)
                {
                    time = "Sat='1' " + time;
                    sat = true;
                }
                if (!fri && restaurant.FriHoursFrom == handledFrom && restaurant.FriHoursTo == handledTo)
                {
                    time = "Fri='1' " + time;
                    fri = true;
                }
                if (!thu && restaurant.ThurHoursFrom == handledFrom && restaurant.ThurHoursTo == handledTo)
                {
                    // Thursday and Wednesday are written as Thur='1' and Weds='1', unlike the
                    // three-letter names used for the other days.
                    time = "Thur='1' " + time;
                    thu = true;
                }
                if (!wed && restaurant.WedHoursFrom == handledFrom && restaurant.WedHoursTo == handledTo)
                {
                    time = "Weds='1' " + time;
                    wed = true;
                }
                if (!tue && restaurant.TueHoursFrom == handledFrom && restaurant.TueHoursTo == handledTo)
                {
                    time = "Tue='1' " + time;
                    tue = true;
                }
                if (!mon && restaurant.MonHoursFrom == handledFrom && restaurant.MonHoursTo == handledTo)
                {
                    time = "Mon='1' " + time;
                    mon = true;
                }
                // Only schedules with both sides non-empty and different reach this point, so
                // every entry carries at least one day flag.
                operationTimes.Add(time);
                // Resets the working values so nothing from this entry carries into the next pass.
                handledTo = handledFrom = time = string.Empty;
            }
            // The list is empty when every day has equal from and to values, or when the first day
            // with hours has one side empty.
            return operationTimes;
        }

        #region code generator

        /// <summary>
        /// Maps a charge frequency label to its numeric code by exact, case-sensitive match. Any
        /// other text, including null or 'per day' in lower case, returns -1. Example: 'Per person
        /// per night' gives 21.
        /// </summary>
        public static int getChargeFrequencyCode(string chargeFrequency)
        {
            switch (chargeFrequency)
            {
                case "Per day":
                    return 1;
                case "Per hour":
                    return 2;
                case "Per minute":
                    return 10;
                case "Per stay":
                    return 12;
                case "Per week":
                    return 17;
                case "Per room per night":
                    return 19;
                case "Per person per stay":
                    return 20;
                case "Per person per night":
                    return 21;
                // The codes from 5000 up belong to the three general 'charges' labels, while the
                // lower codes are specific time or per-person units.
                case "Applicable, charges may vary":
                    return 5000;
                case "Charges are applicable":
                    return 5001;
                case "Charges may apply":
                    return 5002;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reverse of getChargeFrequencyCode, but it takes the code as a string, so an int code
        /// must be converted first: 12 is passed as "12" to get 'Per stay'. Unknown codes and null
        /// give an empty string rather than -1.
        /// </summary>
        public static string getChargeFrequency(string pCode)
        {
            switch (pCode)
            {
                case "1":
                    return "Per day";
                case "2":
                    return "Per hour";
                case "10":
                    return "Per minute";
                case "12":
                    return "Per stay";
                case "17":
                    return "Per week";
                case "19":
                    return "Per room per night";
                case "20":
                    return "Per person per stay";
                case "21":
                    return "Per person per night";
                case "5000":
                    return "Applicable, charges may vary";
                case "5001":
                    return "Charges are applicable";
                case "5002":
                    return "Charges may apply";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps a cuisine label to its code as a string. Labels must match exactly, including
        /// lower-case second words as in 'Middle eastern' and 'Latin american'. The code numbers
        /// have gaps (7, 16 and 20 are unused, for example), so a code cannot be worked out from a
        /// label's position. Unmatched labels give an empty string.
        /// </summary>
        private static string getCuisineCode(string cuisine)
        {
            switch (cuisine)
            {
                case "American":
                    return "1";
                case "French":
                    return "2";
                case "Italian":
                    return "3";
                case "Seafood":
                    return "4";
                case "Indian":
                    return "5";
                case "Asian":
                    return "6";
                case "Mexican":
                    return "8";
                case "Greek":
                    return "9";
                case "Thai":
                    return "10";
                case "Chinese":
                    return "11";
                case "Vietnamese":
                    return "12";
                case "Middle eastern":
                    return "13";
                case "Japanese":
                    return "14";
                case "Moroccan":
                    return "15";
                case "European":
                    return "17";
                case "Ethiopian":
                    return "18";
                case "Spanish":
                    return "19";
                case "Turkish":
                    return "22";
                case "Russian":
                    return "23";
                case "German":
                    return "24";
                case "Texmex":
                    return "26";
                case "Irish":
                    return "29";
                case "Scottish":
                    return "30";
                case "Argentinian":
                    return "33";
                case "Brazilian":
                    return "34";
                case "Creole":
                    return "41";
                case "Korean":
                    return "42";
                case "Latin american":
                    return "43";
                case "Steakhouse":
                    return "44";
                case "International":
                    return "49";
                case "Mediterranean":
                    return "51";
                case "Pizza":
                    return "53";
                case "Austrian":
                    return "66";
                case "Australian":
                    return "67";
                case "Indonesian":
                    return "73";
                case "Grill bbq":
                    return "74";
                case "Polish":
                    return "76";
                case "African":
                    return "78";
                case "Belgian":
                    return "79";
                case "Portuguese":
                    return "80";
                case "British":
                    return "5000";
                case "Cambodian":
                    return "5001";
                case "Cantonese":
                    return "5002";
                case "Croation":
                    return "5003";
                case "Dutch":
                    return "5004";
                case "Hungarian":
                    return "5005";
                case "Local":
                    return "5006";
                case "Malaysian":
                    return "5007";
                case "Nepalese":
                    return "5008";
                case "Peruvian":
                    return "5009";
                case "Sichuan":
                    return "5010";
                case "Singaporean":
                    return "5011";
                case "South African":
                    return "5012";
                case "Sushi":
                    return "5013";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Exact inverse of getCuisineCode: every label listed there is returned here for the same
        /// code, so a round trip through both methods gives back the original label. Codes not in
        /// the table give an empty string.
        /// </summary>
        private static string getCuisine(string pCode)
        {
            switch (pCode)
            {
                case "1":
                    return "American";
                case "2":
                    return "French";
                case "3":
                    return "Italian";
                case "4":
                    return "Seafood";
                case "5":
                    return "Indian";
                case "6":
                    return "Asian";
                case "8":
                    return "Mexican";
                case "9":
                    return "Greek";
                case "10":
                    return "Thai";
                case "11":
                    return "Chinese";
                case "12":
                    return "Vietnamese";
                case "13":
                    return "Middle eastern";
                case "14":
                    return "Japanese";
                case "15":
                    return "Moroccan";
                case "17":
                    return "European";
                case "18":
                    return "Ethiopian";
                case "19":
                    return "Spanish";
                case "22":
                    return "Turkish";
                case "23":
                    return "Russian";
                case "24":
                    return "German";
                case "26":
                    return "Texmex";
                case "29":
                    return "Irish";
                case "30":
                    return "Scottish";
                case "33":
                    return "Argentinian";
                case "34":
                    return "Brazilian";
                case "41":
                    return "Creole";
                case "42":
                    return "Korean";
                case "43":
                    return "Latin american";
                case "44":
                    return "Steakhouse";
                case "49":
                    return "International";
                case "51":
                    return "Mediterranean";
                case "53":
                    return "Pizza";
                case "66":
                    return "Austrian";
                case "67":
                    return "Australian";
                case "73":
                    return "Indonesian";
                case "74":
                    return "Grill bbq";
                case "76":
                    return "Polish";
                case "78":
                    return "African";
                case "79":
                    return "Belgian";
                case "80":
                    return "Portuguese";
                case "5000":
                    return "British";
                case "5001":
                    return "Cambodian";
                case "5002":
                    return "Cantonese";
                case "5003":
                    return "Croation";
                case "5004":
                    return "Dutch";
                case "5005":
                    return "Hungarian";
                case "5006":
                    return "Local";
                case "5007":
                    return "Malaysian";
                case "5008":
                    return "Nepalese";
                case "5009":
                    return "Peruvian";
                case "5010":
                    return "Sichuan";
                case "5011":
                    return "Singaporean";
                case "5012":
                    return "South African";
                case "5013":
                    return "Sushi";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps a transport type label to its code. The two shuttle labels use codes from 5000 up,
        /// and the rest use small numbers. 'Trolley(Tram)' must match with no space before the
        /// parenthesis. Unknown labels give an empty string.
        /// </summary>
        private static string getTransportTypeCode(string pTransportType)
        {
            switch (pTransportType)
            {
                case "Shuttle arranged by property":
                    return "5000";
                case "Public shuttle":
                    return "5001";
                case "Bus":
                    return "3";
                case "Car":
                    return "5";
                case "Metro":
                    return "10";
                case "Subway":
                    return "18";
                case "Taxi":
                    return "20";
                case "Train":
                    return "21";
                case "Trolley(Tram)":
                    return "22";
                case "Walk":
                    return "24";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of getTransportTypeCode for the same ten codes; any other input gives an empty
        /// string.
        /// </summary>
        private static string getTransportType(string pCode)
        {
            switch (pCode)
            {
                case "5000":
                    return "Shuttle arranged by property";
                case "5001":
                    return "Public shuttle";
                case "3":
                    return "Bus";
                case "5":
                    return "Car";
                case "10":
                    return "Metro";
                case "18":
                    return "Subway";
                case "20":
                    return "Taxi";
                case "21":
                    return "Train";
                case "22":
                    return "Trolley(Tram)";
                case "24":
                    return "Walk";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps an attraction category label to a code. Unlike most label lookups here, it returns
        /// the input itself when no case matches, so an unmapped label such as 'Museum' comes back
        /// as 'Museum'.
        /// </summary>
        private static string getAttractionCategoryCode(string type)
        {
            switch (type)
            {
                case "Market":
                    return "29";
                case "Restaurant":
                    return "41";
                case "Mountain":
                    return "31";
                case "Lake":
                    return "25";
                case "River":
                    return "42";
                case "Beach":
                    return "5";
                case "Sea/Ocean":
                    return "33";
                case "Ski-lift":
                    return "45";
                case "General Supplies":
                    return "47";
                case "Cafe/Bar":
                    return "73";
                default:
                    // Because the label is passed through, the result is empty only when the input
                    // was empty, and null input returns null.
                    return type;
            }
        }

        /// <summary>
        /// Room-level amenity codes, with only two labels mapped; everything else gives an empty
        /// string. getHotelAmenityCode gives 'Air Conditioning in Room' the code 5 instead of 5011,
        /// so the method that is called decides the code.
        /// </summary>
        private static string getRoomAmenityCode(string pFacility)
        {
            switch (pFacility)
            {
                case "Air Conditioning in Room":
                    return "5011";
                case "Wifi - In Room":
                    return "5046";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of getRoomAmenityCode. Here 5011 means room air conditioning, while
        /// getHotelAmenity turns 5011 into 'Trouser press', so a code must be decoded with the
        /// method that matches how it was produced.
        /// </summary>
        private static string getRoomAmenity(string pCode)
        {
            switch (pCode)
            {
                case "5011":
                    return "Air Conditioning in Room";
                case "5046":
                    return "Wifi - In Room";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns "true" or "false" as text, not as a bool. The first entry that is either
        /// breakfast label decides the answer, so a list holding 'Breakfast Not Included' before
        /// 'Breakfast Included' gives "false". With neither label present, or with an empty list,
        /// the answer is "true".
        /// </summary>
        private static string isBreakfastIncluded(List<string> pFacilitiesProvided)
        {
            // A null list throws here, because foreach needs an enumerator from it.
            foreach (var facility in pFacilitiesProvided)
            {
                if (facility == "Breakfast Included")
                {
                    return "true";
                }
                if (facility == "Breakfast Not Included")
                {
                    return "false";
                }
            }
            return "true";
        }

        /// <summary>
        /// Turns five breakfast dietary labels into option names by dropping the 'Breakfast - '
        /// prefix. Other breakfast labels, such as Continental or Asian, and all non-breakfast text
        /// give an empty string.
        /// </summary>
        private static string getRestaurantDietaryOptions(string pFacility)
        {
            switch (pFacility)
            {
                case "Breakfast - Vegetarian":
                    return "Vegetarian";
                case "Breakfast - Vegan":
                    return "Vegan";
                case "Breakfast - Halal":
                    return "Halal";
                case "Breakfast - Gluten free":
                    return "Gluten free";
                case "Breakfast - Kosher":
                    return "Kosher";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the à la carte breakfast label yields a feature. Both getBreakfastTypeCode and
        /// getHotelAmenityCode map that label to an empty string, so among these lookups only this
        /// one gives it a non-empty result.
        /// </summary>
        private static string getRestaurantFeature(string pFacility)
        {
            if (pFacility == "Breakfast - A La Carte")
            {
                return "A La Carte";
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps a breakfast style label to a code from 5001 to 5009. The à la carte, included and
        /// not-included labels are listed but return an empty string like the default, so an empty
        /// result means the label has no breakfast type. Five styles overlap with
        /// getRestaurantDietaryOptions, so a label such as 'Breakfast - Vegan' gets both a type
        /// code here and a dietary option there.
        /// </summary>
        private static string getBreakfastTypeCode(string pFacility)
        {
            switch (pFacility)
            {
                case "Breakfast - A La Carte":
                    return string.Empty;
                case "Breakfast - Continental":
                    return "5001";
                case "Breakfast - Italian":
                    return "5002";
                case "Breakfast - Full english":
                    return "5003";
                case "Breakfast - Vegetarian":
                    return "5004";
                case "Breakfast - Vegan":
                    return "5005";
                case "Breakfast - Halal":
                    return "5006";
                case "Breakfast - Gluten free":
                    return "5007";
                case "Breakfast - Kosher":
                    return "5008";
                case "Breakfast - Asian":
                    return "5009";
                case "Breakfast Included":
                    return string.Empty;
                case "Breakfast Not Included":
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps a hotel facility label to its amenity code. Two substring checks run before the
        /// exact-match switch, and their order decides the result: pool labels are tested first,
        /// then any label containing 'Breakfast'. All tests are case-sensitive. A null label throws
        /// on the first Contains call.
        /// </summary>
        private static string getHotelAmenityCode(string pFacility, ChannelProperty pVenue)
        {
            // A label with 'Swimming Pool' but neither 'Indoor' nor 'OutDoor' falls through to the
            // checks below and ends with an empty string. 'Outdoor Swimming Pool', with a
            // lower-case d, is one such label.
            if (pFacility.Contains("Swimming Pool"))
            {
                if (pFacility.Contains("Indoor"))
                {
                    return "54";
                }
                if (pFacility.Contains("OutDoor"))
                {
                    return "66";
                }
            }
            // Every label containing 'Breakfast' returns here and never reaches the switch. À la
            // carte gives an empty string and 'Breakfast in the room' gives 5000. Any other
            // breakfast label, including 'Breakfast - Vegan' or 'Breakfast Not Included', gives
            // 173.
            if (pFacility.Contains("Breakfast"))
            {
                if (pFacility.Contains("A La Carte"))
                {
                    return string.Empty;
                }
                if (pFacility == "Breakfast in the room")
                {
                    return "5000";
                }
                return "173";
            }

            // Labels listed with an empty string are recognised but have no code, which gives the
            // same result as an unlisted label.
            switch (pFacility)
            {
                case "24 Hour Reception":
                    return "1";
                case "24 Hour Security":
                    return "";
                case "Accessible parking":
                    return "116";
                case "Air Conditioning in Room":
                    return "5";
                // This is the only case that reads pVenue, so pVenue can be null for every other
                // label without failing here. When transport is arranged, a price above zero gives
                // 282 and a price of zero or less gives 41. When it is not arranged, no code is
                // returned.
                case "Airport Transfers":
                    if (pVenue.TransportArranged)
                    {
                        if (pVenue.TransportPrice > 0.00m)
                        {
                            return "282";
                        }
                        return "41";
                    }
                    return string.Empty;
                case "All Spaces Non-Smoking (public and private)":
                    return "312";
                case "ATM on site":
                    return "7";
                case "Baby sitting":
                    return "8";
                case "Badminton equipment":
                    return "5031";
                case "Bar on Premises":
                    return "165";
                case "BBQ Area":
                    return "9";
                case "Beach":
                    return "5015";
                case "Beachfront":
                    return "239";
                case "Bicycle Hire":
                    return "202";
                case "Bikes available (free)":
                    return "5002";
                // Billard Table and Bowling share 5025, so getHotelAmenity turns 5025 back into
                // 'Billard Table' for both.
                case "Billard Table":
                    return "5025";
                case "Bowling":
                    return "5025";
                case "Business center":
                    return "228";
                case "Cable TV":
                    return "";
                case "Café":
                    return "";
                case "Canoeing":
                    return "5027";
                case "Car Hire":
                    return "15";
                case "Card Phones":
                    return "";
                case "Casino":
                    return "16";
                case "Ceiling Fans":
                    return "";
                case "Chapel/shrine":
                    return "5008";
                case "Common Room":
                    return "";
                case "Concierge desk":
                    return "22";
                case "Currency Exchange":
                    return "26";
                case "Cycling":
                    return "5032";
                case "Darts":
                    return "5017";
                case "Designated smoking area":
                    return "5012";
                case "Diving":
                    return "5029";
                case "Dry cleaning":
                    return "96";
                case "DVD`s":
                    return "";
                case "Elevator":
                    return "33";
                case "Evening Entertainment":
                    return "60";
                case "Fishing":
                    return "5018";
                case "Fitness Center":
                    return "35";
                case "Electric vehicle charging station":
                    return "316";
                case "Events ticket service":
                    return "327";
                case "Express Check-in/Check-out":
                    return "36";
                case "Game room":
                    return "44";
                case "Garden":
                    return "5005";
                case "Golf Course (within 2 miles)":
                    return "236";
                case "Grocery shopping service available":
                    return "149";
                case "Heated pool":
                    return "49";
                case "Heating":
                    return "242";
                case "Hiking":
                    return "5020";
                case "Horseback riding":
                    return "237";
                case "Housekeeping - daily":
                    return "50";
                case "Hypoallergenic room available":
                    return "310";
                case "Indoor parking":
                    return "53";
                case "Internet Access -Charged":
                    return "";
                case "Internet Access -Free":
                    return "";
                case "Iron / Ironing Board":
                    return "";
                case "Ironing service":
                    return "5010";
                case "Laundry":
                    return "168";
                case "Library":
                    return "14";
                case "Linen Included":
                    return "";
                case "Luggage Storage":
                    return "283";
                case "Massage":
                    return "61";
                case "Meeting/Banquet Facilities":
                    return "269";
                case "Minigolf":
                    return "5021";
                case "Newspaper":
                    return "292";
                case "Nightclub/DJ":
                    return "62";
                case "Non-smoking rooms":
                    return "198";
                case "Outdoor furniture":
                    return "5003";
                case "Outdoor fireplace":
                    return "5004";
                case "Outdoor Terraced Area":
                    return "5006";
                case "Pet basket":
                    return "5013";
                case "Pet bowls":
                    return "5014";
                case "Pool Table":
                    return "";
                case "Playground":
                    return "193";
                case "Postal Service":
                    return "";
                case "Private beach area":
                    return "5037";
                case "Public transport tickets":
                    return "5001";
                case "Reading Light":
                    return "";
                case "Restaurant":
                    return "76";
                case "Room service":
                    return "77";
                case "Safe":
                    return "78";
                case "Sauna":
                    return "79";
                case "Secure Parking":
                    return "230";
                case "Security Lockers":
                    return "197";
                case "Shoeshine":
                    return "81";
                case "Shared Kitchen":
                    return "262";
                case "Shared lounge/TV area":
                    return "5009";
                case "Shops (on site)":
                    return "122";
                case "Skiing":
                    return "272";
                case "Ski-to-door access":
                    return "5028";
                case "Ski storage":
                    return "5033";
                case "Ski school":
                    return "5034";
                case "Ski equipment hire(on site)":
                    return "5035";
                case "Ski pass vendor":
                    return "5036";
                case "Snack bar":
                    return "342";
                case "Snorkeling":
                    return "5022";
                // Solarium and Souvenir/Gift Shop share 45, and the reverse lookup gives
                // 'Souvenir/Gift Shop' for both.
                case "Solarium":
                    return "45";
                case "Souvenir/Gift Shop":
                    return "45";
                case "Squash":
                    return "5023";
                case "Sun terrace":
                    return "5007";
                case "Street parking":
                    return "186";
                case "Table tennis":
                    return "5026";
                case "Tax Included in All Prices":
                    return "";
                case "Tennis court":
                    return "233";
                case "Tennis equipment":
                    return "5030";
                case "Tours Desk":
                    return "91";
                case "Towels for Hire":
                    return "";
                case "Trouser press":
                    return "5011";
                case "Turkish/ Steam Bath":
                    return "86";
                case "Valet Parking":
                    return "97";
                case "Vending Machine(snacks)":
                    return "98";
                case "Washing Machine / Dryer":
                    return "";
                case "Water Sport Facilities (on site)":
                    return "234";
                case "Wheelchair Accessible":
                    return "";
                case "Wifi - In Lobby":
                    return "";
                case "Wifi - In Room":
                    return "";
                case "Windsurfing":
                    return "5024";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reverse of getHotelAmenityCode, including the pool and breakfast codes that method
        /// produces before its switch. Unlike most reverse lookups here, an unknown code is
        /// returned unchanged instead of as an empty string.
        /// </summary>
        private static string getHotelAmenity(string pCode)
        {
            switch (pCode)
            {
                case "54":
                    return "Indoor Swimming Pool";
                case "66":
                    return "OutDoor Swimming Pool";
                case "173":
                    return "Breakfast";
                case "5000":
                    return "Breakfast in the room";
                case "1":
                    return "24 Hour Reception";
                case "116":
                    return "Accessible parking";
                case "5":
                    return "Air Conditioning in Room";
                // The charged code 282 and the uncharged code 41 both come back as 'Airport
                // Transfers', so the price distinction is lost on the way back.
                case "282":
                    return "Airport Transfers";
                case "41":
                    return "Airport Transfers";
                case "312":
                    return "All Spaces Non-Smoking (public and private)";
                case "7":
                    return "ATM on site";
                case "8":
                    return "Baby sitting";
                case "5031":
                    return "Badminton equipment";
                case "165":
                    return "Bar on Premises";
                case "9":
                    return "BBQ Area";
                case "5015":
                    return "Beach";
                case "239":
                    return "Beachfront";
                case "202":
                    return "Bicycle Hire";
                case "5002":
                    return "Bikes available (free)";
                case "5025":
                    return "Billard Table";
                case "228":
                    return "Business center";
                case "5027":
                    return "Canoeing";
                case "15":
                    return "Car Hire";
                case "16":
                    return "Casino";
                case "5008":
                    return "Chapel/shrine";
                case "22":
                    return "Concierge desk";
                case "26":
                    return "Currency Exchange";
                case "5032":
                    return "Cycling";
                case "5017":
                    return "Darts";
                case "5012":
                    return "Designated smoking area";
                case "5029":
                    return "Diving";
                case "96":
                    return "Dry cleaning";
                case "33":
                    return "Elevator";
                case "60":
                    return "Evening Entertainment";
                case "5018":
                    return "Fishing";
                case "35":
                    return "Fitness Center";
                case "316":
                    return "Electric vehicle charging station";
                case "327":
                    return "Events ticket service";
                case "36":
                    return "Express Check-in/Check-out";
                case "44":
                    return "Game room";
                case "5005":
                    return "Garden";
                case "236":
                    return "Golf Course (within 2 miles)";
                case "149":
                    return "Grocery shopping service available";
                case "49":
                    return "Heated pool";
                case "242":
                    return "Heating";
                case "5020":
                    return "Hiking";
                case "237":
                    return "Horseback riding";
                case "50":
                    return "Housekeeping - daily";
                case "310":
                    return "Hypoallergenic room available";
                case "53":
                    return "Indoor parking";
                case "5010":
                    return "Ironing service";
                case "168":
                    return "Laundry";
                case "14":
                    return "Library";
                case "283":
                    return "Luggage Storage";
                case "61":
                    return "Massage";
                case "269":
                    return "Meeting/Banquet Facilities";
                case "5021":
                    return "Minigolf";
                case "292":
                    return "Newspaper";
                case "62":
                    return "Nightclub/DJ";
                case "198":
                    return "Non-smoking rooms";
                case "5003":
                    return "Outdoor furniture";
                case "5004":
                    return "Outdoor fireplace";
                case "5006":
                    return "Outdoor Terraced Area";
                case "5013":
                    return "Pet basket";
                case "5014":
                    return "Pet bowls";
                case "193":
                    return "Playground";
                case "5037":
                    return "Private beach area";
                case "5001":
                    return "Public transport tickets";
                case "76":
                    return "Restaurant";
                case "77":
                    return "Room service";
                case "78":
                    return "Safe";
                case "79":
                    return "Sauna";
                case "230":
                    return "Secure Parking";
                case "197":
                    return "Security Lockers";
                case "81":
                    return "Shoeshine";
                case "262":
                    return "Shared Kitchen";
                case "5009":
                    return "Shared lounge/TV area";
                case "122":
                    return "Shops (on site)";
                case "272":
                    return "Skiing";
                case "5028":
                    return "Ski-to-door access";
                case "5033":
                    return "Ski storage";
                case "5034":
                    return "Ski school";
                case "5035":
                    return "Ski equipment hire(on site)";
                case "5036":
                    return "Ski pass vendor";
                case "342":
                    return "Snack bar";
                case "5022":
                    return "Snorkeling";
                case "45":
                    return "Souvenir/Gift Shop";
                case "5023":
                    return "Squash";
                case "5007":
                    return "Sun terrace";
                case "186":
                    return "Street parking";
                case "5026":
                    return "Table tennis";
                case "233":
                    return "Tennis court";
                case "5030":
                    return "Tennis equipment";
                case "91":
                    return "Tours Desk";
                case "5011":
                    return "Trouser press";
                case "86":
                    return "Turkish/ Steam Bath";
                case "97":
                    return "Valet Parking";
                case "98":
                    return "Vending Machine(snacks)";
                case "234":
                    return "Water Sport Facilities (on site)";
                case "5024":
                    return "Windsurfing";
                default:
                    return pCode;
            }
        }

        /// <summary>
        /// Maps a bed type label to its code. Only Sofa Bed depends on pIsBedSetup: the default
        /// false gives 102, and true gives 5146. Unlisted types give an empty string.
        /// </summary>
        private static string getBedAmenityCodes(string pBedType, bool pIsBedSetup = false)
        {
            switch (pBedType)
            {
                case "Double":
                    return "33";
                case "Futon Mat":
                    return "200";
                case "Extra large Double":
                    return "58";
                case "Large Double":
                    return "86";
                case "Sofa Bed":
                    if (!pIsBedSetup)
                    {
                        return "102";
                    }
                    else
                    {
                        return "5146";
                    }
                case "Twin":
                    return "113";
                case "Single":
                    return "203";
                case "Bunk bed":
                    return "4001";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reverse of getBedAmenityCodes. Both sofa bed codes give 'Sofa Bed', so the pIsBedSetup
        /// choice cannot be recovered from the label.
        /// </summary>
        private static string getBedAmenities(string pCode)
        {
            switch (pCode)
            {
                case "33":
                    return "Double";
                case "200":
                    return "Futon Mat";
                case "58":
                    return "Extra large Double";
                case "86":
                    return "Large Double";
                case "102":
                    return "Sofa Bed";
                case "5146":
                    return "Sofa Bed";
                case "113":
                    return "Twin";
                case "203":
                    return "Single";
                case "4001":
                    return "Bunk bed";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Number of people each bed type is counted as holding: 2 for the three double sizes, 1
        /// for Twin and Single, and 0 for Futon Mat, Sofa Bed, Bunk bed and any unlisted type. A
        /// zero result does not tell a listed bed apart from an unknown one.
        /// </summary>
        private static int getBedMaxPax(string pBedType)
        {
            switch (pBedType)
            {
                case "Double":
                    return 2;
                case "Futon Mat":
                    return 0;
                case "Extra large Double":
                    return 2;
                case "Large Double":
                    return 2;
                case "Sofa Bed":
                    return 0;
                case "Twin":
                    return 1;
                case "Single":
                    return 1;
                case "Bunk bed":
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Finds language names anywhere in the text by case-insensitive substring search and
        /// returns their two-letter codes. Codes are added in the order of the checks below, not
        /// the order of the input, and one string can yield several codes. Example: 'English,
        /// French and Brazilian Portuguese' gives en, fr and xb. Null input throws on the first
        /// ToLower call, and unrecognised text gives an empty list.
        /// </summary>
        private static List<string> getBDCLanguageCodes(string pLanguagesSpoken)
        {
            var languageCodes = new List<string>();
            if (pLanguagesSpoken.ToLower().Contains("arabic")) { languageCodes.Add("ar"); }
            if (pLanguagesSpoken.ToLower().Contains("azerbaijani")) { languageCodes.Add("az"); }
            if (pLanguagesSpoken.ToLower().Contains("bulgarian")) { languageCodes.Add("bg"); }
            if (pLanguagesSpoken.ToLower().Contains("catalan")) { languageCodes.Add("ca"); }
            if (pLanguagesSpoken.ToLower().Contains("czech")) { languageCodes.Add("cs"); }
            if (pLanguagesSpoken.ToLower().Contains("danish")) { languageCodes.Add("da"); }
            if (pLanguagesSpoken.ToLower().Contains("german")) { languageCodes.Add("de"); }
            if (pLanguagesSpoken.ToLower().Contains("greek")) { languageCodes.Add("el"); }
            // When 'english (american)' appears anywhere, only xu is added and en is not, even if
            // plain English is also named in the same text.
            if (pLanguagesSpoken.ToLower().Contains("english"))
            {
                if (pLanguagesSpoken.ToLower().Contains("english (american)")) { languageCodes.Add("xu"); } else { languageCodes.Add("en"); }
            }
            // The Spanish variant is chosen by 'south american' anywhere in the text, not
            // necessarily next to 'spanish'. 'english (american)' alone does not trigger it,
            // because it lacks the word 'south'.
            if (pLanguagesSpoken.ToLower().Contains("spanish"))
            {
                if (pLanguagesSpoken.ToLower().Contains("south american")) { languageCodes.Add("xs"); } else { languageCodes.Add("es"); }
            }
            if (pLanguagesSpoken.ToLower().Contains("estonian")) { languageCodes.Add("et"); }
            if (pLanguagesSpoken.ToLower().Contains("french")) { languageCodes.Add("fr"); }
            if (pLanguagesSpoken.ToLower().Contains("finnish")) { languageCodes.Add("fi"); }
            if (pLanguagesSpoken.ToLower().Contains("hebrew")) { languageCodes.Add("he"); }
            if (pLanguagesSpoken.ToLower().Contains("hindi")) { languageCodes.Add("hi"); }
            if (pLanguagesSpoken.ToLower().Contains("croatian")) { languageCodes.Add("hr"); }
            if (pLanguagesSpoken.ToLower().Contains("hungarian")) { languageCodes.Add("hu"); }
            if (pLanguagesSpoken.ToLower().Contains("indonesian")) { languageCodes.Add("id"); }
            if (pLanguagesSpoken.ToLower().Contains("icelandic")) { languageCodes.Add("is"); }
            if (pLanguagesSpoken.ToLower().Contains("italian")) { languageCodes.Add("it"); }
            if (pLanguagesSpoken.ToLower().Contains("japanese")) { languageCodes.Add("ja"); }
            if (pLanguagesSpoken.ToLower().Contains("khmer")) { languageCodes.Add("km"); }
            if (pLanguagesSpoken.ToLower().Contains("korean")) { languageCodes.Add("ko"); }
            // Matching is by substring, so 'lao' is found inside any longer word containing those
            // three letters, and the same holds for 'malay'.
            if (pLanguagesSpoken.ToLower().Contains("lao")) { languageCodes.Add("lo"); }
            if (pLanguagesSpoken.ToLower().Contains("lithuanian")) { languageCodes.Add("lt"); }
            if (pLanguagesSpoken.ToLower().Contains("latvian")) { languageCodes.Add("lv"); }
            if (pLanguagesSpoken.ToLower().Contains("malay")) { languageCodes.Add("ms"); }
            if (pLanguagesSpoken.ToLower().Contains("dutch")) { languageCodes.Add("nl"); }
            if (pLanguagesSpoken.ToLower().Contains("norwegian")) { languageCodes.Add("no"); }
            if (pLanguagesSpoken.ToLower().Contains("polish")) { languageCodes.Add("pl"); }
            // Any 'brazilian' in the text switches the Portuguese code to xb; plain pt is added
            // only when 'brazilian' is absent.
            if (pLanguagesSpoken.ToLower().Contains("portuguese"))
            {
                if (pLanguagesSpoken.ToLower().Contains("brazilian")) { languageCodes.Add("xb"); } else { languageCodes.Add("pt"); }
            }
            if (pLanguagesSpoken.ToLower().Contains("romanian")) { languageCodes.Add("ro"); }
            if (pLanguagesSpoken.ToLower().Contains("russian")) { languageCodes.Add("ru"); }
            if (pLanguagesSpoken.ToLower().Contains("slovak")) { languageCodes.Add("sk"); }
            if (pLanguagesSpoken.ToLower().Contains("slovenian")) { languageCodes.Add("sl"); }
            if (pLanguagesSpoken.ToLower().Contains("serbian")) { languageCodes.Add("sr"); }
            if (pLanguagesSpoken.ToLower().Contains("swedish")) { languageCodes.Add("sv"); }
            if (pLanguagesSpoken.ToLower().Contains("tagalog")) { languageCodes.Add("tl"); }
            if (pLanguagesSpoken.ToLower().Contains("thai")) { languageCodes.Add("th"); }
            if (pLanguagesSpoken.ToLower().Contains("turkish")) { languageCodes.Add("tr"); }
            if (pLanguagesSpoken.ToLower().Contains("ukrainian")) { languageCodes.Add("uk"); }
            if (pLanguagesSpoken.ToLower().Contains("vietnamese")) { languageCodes.Add("vi"); }
            // 'chinese' on its own adds nothing. A code is added only when 'cantonese' (xt) or
            // 'mandarin' (zh) also appears, and both codes are added when both words appear.
            if (pLanguagesSpoken.ToLower().Contains("chinese"))
            {
                if (pLanguagesSpoken.ToLower().Contains("cantonese")) { languageCodes.Add("xt"); }
                if (pLanguagesSpoken.ToLower().Contains("mandarin")) { languageCodes.Add("zh"); }
            }
            return languageCodes;
        }
        #endregion code generator
    }
}
