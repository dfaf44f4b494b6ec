// Stand-in for the CRS's own REST API (replaces the server named by SERVER= in API.config, here BaseURL + "/crsapi"),
// called through WEB2API.DoAPIWebRequest by the Functions class: reservation cancellability, activity log, notes and
// the venue's interface user. Requests must carry the x-api-key header. Errors are answered HTTP 200 with "Error: ..." text.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class CrsApiStandIn : StandIn
    {
        public class ActivityEntry
        {
            public int VenueID;
            public JObject Activity;
        }

        public class SavedNote
        {
            public int NoteID;
            public int VenueID;
            public JObject Note;
        }

        /// <summary>Seeded: reservation id -> whether it may be cancelled (unknown reservations cannot).</summary>
        public readonly Dictionary<int, bool> Cancellable = new Dictionary<int, bool>();
        /// <summary>Seeded: venue id -> the venue's interface user id.</summary>
        public readonly Dictionary<int, int> InterfaceUserIDs = new Dictionary<int, int>();
        /// <summary>What AddActivity1 stored, in order.</summary>
        public readonly List<ActivityEntry> ActivityLog = new List<ActivityEntry>();
        /// <summary>What SaveNote stored, by NoteID.</summary>
        public readonly Dictionary<int, SavedNote> Notes = new Dictionary<int, SavedNote>();
        private int mNextNoteID = 1;

        /// <summary>Seed: { "Cancellable": { "1001": true }, "InterfaceUserIDs": { "1": 42 } }</summary>
        public override void Seed(JToken pSeed)
        {
            foreach (JProperty reservation in (pSeed["Cancellable"] as JObject ?? new JObject()).Properties())
                Cancellable[int.Parse(reservation.Name)] = (bool)reservation.Value;
            foreach (JProperty venue in (pSeed["InterfaceUserIDs"] as JObject ?? new JObject()).Properties())
                InterfaceUserIDs[int.Parse(venue.Name)] = (int)venue.Value;
        }

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (!pPath.StartsWith("/crsapi/", StringComparison.OrdinalIgnoreCase))
                return false;
            StandInServer.Reply(pContext, Answer(pContext.Request, pPath.Substring("/crsapi".Length).ToLowerInvariant(), pBody), "text/plain");
            return true;
        }

        private string Answer(HttpListenerRequest pRequest, string pPath, string pBody)
        {
            if (string.IsNullOrEmpty(pRequest.Headers["x-api-key"]))
                return "Error: missing x-api-key header";
            int venueID = Number(pRequest, "pVenueID");
            string method = pRequest.HttpMethod.ToUpperInvariant();

            if (pPath == "/reservations/cancancelbooking" && method == "GET")
            {
                bool canCancel;
                return Cancellable.TryGetValue(Number(pRequest, "pReservationID"), out canCancel) && canCancel ? "true" : "false";
            }
            if (pPath == "/activitylog/addactivity1" && method == "POST")
            {
                JObject activity = ParseObject(pBody);
                if (activity == null)
                    return "Error: the body is not a JSON object";
                ActivityLog.Add(new ActivityEntry { VenueID = venueID, Activity = activity });
                return "true";
            }
            if (pPath == "/notes/savenote" && method == "POST")
            {
                JObject note = ParseObject(pBody);
                if (note == null)
                    return "Error: the body is not a JSON object";
                // An existing NoteID of the same venue updates that note; anything else creates a new one.
                int noteID = note["NoteID"] != null && note["NoteID"].Type == JTokenType.Integer ? (int)note["NoteID"] : 0;
                if (!Notes.ContainsKey(noteID) || Notes[noteID].VenueID != venueID)
                    noteID = mNextNoteID++;
                note["NoteID"] = noteID;
                Notes[noteID] = new SavedNote { NoteID = noteID, VenueID = venueID, Note = note };
                return "true";
            }
            if (pPath == "/notes/getnote" && method == "GET")
            {
                SavedNote note;
                if (!Notes.TryGetValue(Number(pRequest, "pNoteID"), out note) || note.VenueID != venueID)
                    return "Error: note not found";
                return note.Note.ToString(Formatting.None);
            }
            if (pPath == "/venue/getinterfaceuserid" && method == "GET")
            {
                int userID;
                return InterfaceUserIDs.TryGetValue(venueID, out userID) ? userID.ToString() : "Error: venue " + venueID + " has no interface user";
            }
            return "Error: unknown call " + method + " " + pPath;
        }

        private static int Number(HttpListenerRequest pRequest, string pName)
        {
            int value;
            return int.TryParse(pRequest.QueryString[pName], out value) ? value : 0;
        }

        private static JObject ParseObject(string pBody)
        {
            try { return JObject.Parse(pBody); }
            catch (JsonException) { return null; }
        }
    }
}
