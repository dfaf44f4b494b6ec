/*
 * Wraps calls to an internal API through WEB2API.DoAPIWebRequest for a venue: checking whether a
 * reservation can be cancelled, saving activity logs and notes, reading a note and fetching the
 * interface user ID. Each method builds a relative URL with query parameters and sends a GET or
 * POST. An empty reply, a "could not connect to lordalia" message or any text containing "error"
 * counts as failure, and exceptions are logged through SdlDB.APIWriteLog and swallowed. Failure
 * gives false, null or -1, except in CanCancelBooking, which falls back to true. NoteModel maps
 * note JSON fields by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using System;

namespace WEB2API
{
    public class Functions
    {
        /// <summary>
        /// A status ID of 2 or higher returns false without calling the API. Otherwise any failure,
        /// whether no reply, an error text or an exception, returns true. Only a reply other than
        /// "true" blocks cancellation.
        /// </summary>
        public static bool CanCancelBooking(SdlReservation pRes, SdlDB.LogType pLogType)
        {
            if (pRes.ReservationStatusID >= 2)
                return false;
            try
            {
                // The confirmation reservation ID is always sent as -1, while the group folio
                // comes from the reservation.
                string result = WEB2API.DoAPIWebRequest(new WEB2API.RequestStruct { VenueID = pRes.VenueID, LogType = pLogType, URL = "/reservations/CanCancelBooking?pReservationID=" + pRes.ReservationID.ToString() + "&pGroupFolio=" + pRes.GroupFolio.ToString() + "&pConfResID=" + (-1).ToString() + "&pVenueID=" + pRes.VenueID.ToString(), Method = "GET", ContentType = "application/json" });
                // Checks are done on the lowercased reply, so "True" is also accepted.
                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(@"could not connect to lordalia") || result.ToLower().Contains("error"))
                    return true;
                else
                    return result.ToLower() == "true";
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pRes.VenueID, ex, pLogType);
            }
            return true;
        }

        /// <summary>
        /// Serializes the activity through ConvertJsonToString and returns true only when the reply
        /// equals "true", ignoring case.
        /// </summary>
        public static bool AddActivityLog(JObject pActivityLog, int pVenueID, SdlDB.LogType pLogType)
        {
            try
            {
                string jsonObject = WEB2API.ConvertJsonToString(pActivityLog);
                string result = WEB2API.DoAPIWebRequest(new WEB2API.RequestStruct { VenueID = pVenueID, LogType = pLogType, URL = "/activitylog/AddActivity1?pVenueID=" + pVenueID.ToString(), Method = "POST", ContentType = "application/json", Data = jsonObject });
                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(@"could not connect to lordalia") || result.ToLower().Contains("error"))
                    return false;
                else
                    return result.ToLower() == "true";
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenueID, ex, pLogType);
            }
            return false;

        }

        /// <summary>
        /// Serializes the note with Json.NET and passes both the venue and the acting user in the
        /// query string.
        /// </summary>
        public static bool AddNote(JObject pNote, int pVenueID, int pActiveUserID, SdlDB.LogType pLogType)
        {
            try
            {
                string jsonObject = Newtonsoft.Json.JsonConvert.SerializeObject(pNote);
                string result = WEB2API.DoAPIWebRequest(new WEB2API.RequestStruct { VenueID = pVenueID, LogType = pLogType, URL = "/notes/SaveNote?pVenueID=" + pVenueID.ToString() + "&pActiveUserID=" + pActiveUserID.ToString(), Method = "POST", ContentType = "application/json", Data = jsonObject });
                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(@"could not connect to lordalia") || result.ToLower().Contains("error"))
                    return false;
                else
                    return result.ToLower() == "true";
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenueID, ex, pLogType);
            }
            return false;
        }

        public static JObject GetNote(int pNoteID, int pVenueID, SdlDB.LogType pLogType)
        {
            try
            {
                string result = WEB2API.DoAPIWebRequest(new WEB2API.RequestStruct { VenueID = pVenueID, LogType = pLogType, URL = "/notes/GetNote?pVenueID=" + pVenueID.ToString() + "&pNoteID=" + pNoteID.ToString(), Method = "GET", ContentType = "application/json" });
                // The error-text check applies only when the reply does not start with "{", so a
                // note whose text contains "error" is still parsed. Invalid JSON makes
                // JObject.Parse throw, which is logged, and null is returned.
                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(@"could not connect to lordalia") || (!result.StartsWith("{") && result.ToLower().Contains("error")))
                    return null;
                else
                    return JObject.Parse(result);
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenueID, ex, pLogType);
            }
            return null;
        }

        public static bool GetInterfaceUserID(int pVenueID, SdlDB.LogType pLogType, out int pInterfaceUserID)
        {
            // Set before the call so callers see -1 on every early failure. However, int.TryParse
            // sets it to 0 when the reply is not a number.
            pInterfaceUserID = -1;
            try
            {
                string result = WEB2API.DoAPIWebRequest(new WEB2API.RequestStruct { VenueID = pVenueID, LogType = pLogType, URL = "/venue/GetInterfaceUserID?pVenueID=" + pVenueID.ToString(), Method = "GET" });
                if (string.IsNullOrEmpty(result) || result.ToLower().Contains(@"could not connect to lordalia") || result.ToLower().Contains("error"))
                    return false;
                else
                    return int.TryParse(result, out pInterfaceUserID);
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenueID, ex, pLogType);
            }
            return false;
        }

    }

    /// <summary>
    /// Each JSON name matches its property name, including the lowercase n in Lastname, so renaming
    /// a property leaves the wire format unchanged.
    /// </summary>
    public class NoteModel
    {

        [JsonProperty("MasterNoteID")]
        public int MasterNoteID { get; set; }

        [JsonProperty("FirstEmployeeCompletes")]
        public bool FirstEmployeeCompletes { get; set; }

        [JsonProperty("EmployeeGroupName")]
        public string EmployeeGroupName { get; set; }

        [JsonProperty("EmployeeGroupID")]
        public int EmployeeGroupID { get; set; }

        [JsonProperty("UserCreatedID")]
        public int UserCreatedID { get; set; }

        [JsonProperty("EntityText")]
        public string EntityText { get; set; }

        [JsonProperty("NoteEntityID")]
        public int NoteEntityID { get; set; }

        [JsonProperty("AccountID")]
        public int AccountID { get; set; }

        [JsonProperty("QuoteID")]
        public int QuoteID { get; set; }

        [JsonProperty("ContactID")]
        public int ContactID { get; set; }

        [JsonProperty("IsReminded")]
        public bool IsReminded { get; set; }

        [JsonProperty("NoteID")]
        public int NoteID { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("UserID")]
        public int UserID { get; set; }

        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime, so a missing or null due date in the JSON cannot be
        /// represented as absent.
        /// </summary>
        [JsonProperty("DueDate")]
        public DateTime DueDate { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("Lastname")]
        public string Lastname { get; set; }

        [JsonProperty("CreatedByName")]
        public string CreatedByName { get; set; }
    }
}
