// Stand-in for MyAllocator's PMS JSON API (replaces https://api.myallocator.com, setting MyAllocatorURL = BaseURL):
// RoomList and PropertyList (WEB2API.SRS.GetRoomCodes options 40/41) and VendorSet (WEB2API.SRS.SetMyAllocatorURL).
// Every call carries the CRS's vendor account (checked against the seeded one); the listings are per user token and
// originate at MyAllocator, so they are seeded (seed.json "MyAllocatorStandIn" or AddProperty in a test).
// Request and answer shapes: see SPMS2CRS.SRS.GetMyAllocatorRequest / ParseMyAllocatorResponse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class MyAllocatorStandIn : StandIn
    {
        public class Room { public string RoomId, Label; }

        public class Property
        {
            public string PropertyId, Name;
            public readonly List<Room> Rooms = new List<Room>();
            public Property AddRoom(string pRoomId, string pLabel) { Rooms.Add(new Room { RoomId = pRoomId, Label = pLabel }); return this; }
        }

        /// <summary>The CRS's vendor account with MyAllocator (seeded).</summary>
        public string VendorId, VendorPassword;
        /// <summary>Callback URL and password stored by VendorSet (null until set).</summary>
        public string VendorURL, VendorCallbackPassword;
        /// <summary>Properties per user token.</summary>
        public readonly Dictionary<string, List<Property>> Users = new Dictionary<string, List<Property>>();

        /// <summary>
        /// Everything here is kept only in memory, so properties, rooms and the stored callback are
        /// lost when the server stops, while MyAllocator keeps its account data.
        /// </summary>
        public Property AddProperty(string pUserToken, string pPropertyId, string pName)
        {
            if (!Users.ContainsKey(pUserToken))
                Users[pUserToken] = new List<Property>();
            Property property = new Property { PropertyId = pPropertyId, Name = pName };
            Users[pUserToken].Add(property);
            return property;
        }

        // {"Vendor":{"Id":"..","Password":".."},"Users":{"token":[{"PropertyId":"..","Name":"..","Rooms":[{"RoomId":"..","Label":".."}]}]}}
        public override void Seed(JToken pSeed)
        {
            if (pSeed["Vendor"] != null)
            {
                VendorId = (string)pSeed["Vendor"]["Id"];
                VendorPassword = (string)pSeed["Vendor"]["Password"];
            }
            foreach (JProperty user in (pSeed["Users"] as JObject ?? new JObject()).Properties())
                foreach (JToken item in user.Value)
                {
                    Property property = AddProperty(user.Name, (string)item["PropertyId"], (string)item["Name"]);
                    foreach (JToken room in item["Rooms"] ?? new JArray())
                        property.AddRoom((string)room["RoomId"], (string)room["Label"]);
                }
        }

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (!pPath.StartsWith("/pms/"))
                return false;
            StandInServer.Reply(pContext, Answer(pPath, pBody).ToString(Formatting.None), "application/json");
            return true;
        }

        private JObject Answer(string pPath, string pBody)
        {
            JObject request;
            try { request = JObject.Parse(pBody); }
            catch (Exception) { return Error(400, "Malformed JSON request"); }
            JToken auth = request["Auth"] ?? new JObject();
            if (VendorId == null || (string)auth["VendorId"] != VendorId || (string)auth["VendorPassword"] != VendorPassword)
                return Error(401, "Invalid vendor credentials");

            if (pPath == "/pms/v201408/json/VendorSet")
            {
                string url = (string)(request["Callback"] as JObject)?["URL"];
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                    return Error(400, "Callback URL missing or not absolute");
                // The callback is only stored, and nothing in this stub ever posts to it.
                // MyAllocator itself sends its notifications to the vendor callback.
                VendorURL = url;
                VendorCallbackPassword = (string)request["Callback"]["Password"];
                return new JObject { ["Success"] = true };
            }

            List<Property> properties;
            string token = (string)auth["UserToken"];
            if (pPath != "/pms/v201804/json/RoomList" && pPath != "/pms/v201804/json/PropertyList")
                return Error(404, "Unknown method " + pPath);
            if (string.IsNullOrEmpty(token) || !Users.TryGetValue(token, out properties))
                return Error(401, "Invalid user token");
            if (pPath.EndsWith("/PropertyList"))
                return new JObject
                {
                    ["Success"] = true,
                    ["Properties"] = new JArray(properties.Select(p => new JObject { ["PropertyId"] = p.PropertyId, ["Name"] = p.Name }))
                };

            string propertyId = (string)auth["PropertyId"];
            Property property = properties.FirstOrDefault(p => p.PropertyId == propertyId);
            if (property == null)
                return Error(404, "Property " + propertyId + " not found for this user");
            return new JObject
            {
                ["Success"] = true,
                ["PropertyId"] = property.PropertyId,
                ["RoomTypes"] = new JArray(property.Rooms.Select(r => new JObject { ["RoomId"] = r.RoomId, ["Label"] = r.Label }))
            };
        }

        private static JObject Error(int pId, string pMessage)
        {
            return new JObject { ["Success"] = false, ["errors"] = new JArray(new JObject { ["id"] = pId, ["message"] = pMessage }) };
        }
    }
}
