// CRS data layer: card transactions whose reservations were not saved (table UnsavedReservation) and the channels' code tables.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;

namespace SPMS2CRS
{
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

        /// <summary>The unsaved transactions, all ("") or those with the VCS reference.</summary>
        public static List<UnsavedReservations> GetUnSavedReservations(string pVCSRefNum)
        {
            return SdlDB.Load<UnsavedReservations>("SELECT UnsavedReservation.*, Venue.Name AS VenueName FROM UnsavedReservation LEFT JOIN Venue ON Venue.VenueID = UnsavedReservation.VenueID WHERE @p0 = '' OR VCSRefNum = @p0", pVCSRefNum ?? string.Empty);
        }

        /// <summary>Asks VCS (setting VCSQueryURL) whether the terminal's transaction with this reference was approved; pResponseText gets its status text.</summary>
        public static bool GetVCSTransaction(UnsavedReservations pUnsavedRes, ref string pResponseText)
        {
            try
            {
                string lAnswer;
                using (WebClient lClient = new WebClient())
                    lAnswer = Encoding.UTF8.GetString(lClient.UploadValues(SdlDB.VCSQueryURL, new NameValueCollection { { "p1", pUnsavedRes.TerminalID }, { "p2", pUnsavedRes.VCSRefNum } }));
                SdlDB.WriteLog(lAnswer, pUnsavedRes.VenueID, SdlDB.LogType.ePayFind);
                XmlDocument lXml = new XmlDocument { XmlResolver = null };
                lXml.LoadXml(lAnswer);
                pResponseText = lXml.SelectSingleNode("/vcs/Description").InnerText;
                return lXml.SelectSingleNode("/vcs/Status").InnerText == "Approved";
            }
            catch (Exception ex)
            {
                pResponseText = SdlDB.APIWriteLog(pUnsavedRes.VenueID, ex, SdlDB.LogType.ePayFind);
                return false;
            }
        }

        //SRS-SNIPPET
    }
}
