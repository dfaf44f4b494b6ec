// CRS data layer: a Booking.com guest review and the property's scores.
using System;

namespace SPMS2CRS
{
    /// <summary>
    /// One guest review of a venue held as public fields with no behaviour: the review's identity
    /// and dates, then four nested parts for its scores, reviewer, written content and the
    /// property's reply.
    /// </summary>
    public class BDCGuestReviews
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
        /// <summary>
        /// Overall scores for a property rather than for one review; each category pairs a float
        /// score with the count of reviews it rests on (BDCScore).
        /// </summary>
        public class BDCOvarallScore { public BDCScore ReviewScore, Clean, Location, Comfort, Value; }
        public class BDCScore { public float Score; public int ReviewCount; }
    }
}
