// Stand-in for Agoda's supply API (replaces the venue's Agoda service URL, e.g. https://supply.agoda.com/api?apiKey=...):
// the property/room/rate-plan look-up (request type 5) that WEB2API.SRS.GetRoomCodes(venue, 20) sends to BaseURL + "/agoda/api".
// Properties, rooms and rate plans originate at Agoda: they are seeded (seed.json "AgodaStandIn" or AddProperty in a test).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    /// <summary>
    /// Properties live only in this object's memory, filled by Seed or AddProperty, and are gone
    /// when the process stops. Agoda keeps its own.
    /// </summary>
    public class AgodaStandIn : StandIn
    {
        public class Code { public string Id, Name; }

        public class Property
        {
            public string Id, Name;
            public readonly List<Code> Rooms = new List<Code>();
            public readonly List<Code> RatePlans = new List<Code>();
            public Property AddRoom(string pId, string pName) { Rooms.Add(new Code { Id = pId, Name = pName }); return this; }
            public Property AddRatePlan(string pId, string pName) { RatePlans.Add(new Code { Id = pId, Name = pName }); return this; }
        }

        /// <summary>API keys Agoda accepts (the apiKey query parameter of the venue's Agoda URL).</summary>
        public readonly HashSet<string> ApiKeys = new HashSet<string>();
        /// <summary>Properties by Agoda property id.</summary>
        public readonly Dictionary<string, Property> Properties = new Dictionary<string, Property>();

        public Property AddProperty(string pId, string pName)
        {
            Property property = new Property { Id = pId, Name = pName };
            Properties[pId] = property;
            return property;
        }

        // {"ApiKeys":["k"],"Properties":[{"Id":"5001","Name":"..","Rooms":[{"Id":"..","Name":".."}],"RatePlans":[{"Id":"..","Name":".."}]}]}
        public override void Seed(JToken pSeed)
        {
            foreach (JToken key in pSeed["ApiKeys"] ?? new JArray())
                ApiKeys.Add((string)key);
            foreach (JToken item in pSeed["Properties"] ?? new JArray())
            {
                Property property = AddProperty((string)item["Id"], (string)item["Name"]);
                foreach (JToken room in item["Rooms"] ?? new JArray())
                    property.AddRoom((string)room["Id"], (string)room["Name"]);
                foreach (JToken ratePlan in item["RatePlans"] ?? new JArray())
                    property.AddRatePlan((string)ratePlan["Id"], (string)ratePlan["Name"]);
            }
        }

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (!pPath.StartsWith("/agoda/"))
                return false;
            StandInServer.Reply(pContext, Answer(pPath, pContext.Request.HttpMethod, pContext.Request.QueryString["apiKey"], pBody).ToString(SaveOptions.DisableFormatting));
            return true;
        }

        private XElement Answer(string pPath, string pMethod, string pApiKey, string pBody)
        {
            if (pPath != "/agoda/api" || pMethod != "POST")
                return Error("404", "Unknown operation " + pMethod + " " + pPath);
            if (string.IsNullOrEmpty(pApiKey) || !ApiKeys.Contains(pApiKey))
                return Error("401", "Invalid API key");
            XElement request;
            try { request = XElement.Parse(pBody); }
            catch (Exception) { return Error("400", "Malformed request"); }
            // Only request type 5 is answered. Agoda's supply API also takes other request types,
            // which here get a 400 error element instead.
            if ((string)request.Attribute("type") != "5")
                return Error("400", "Unsupported request type " + (string)request.Attribute("type"));
            List<string> ids = request.Elements("criteria").Elements("property").Select(p => (string)p.Attribute("id")).ToList();
            if (ids.Count == 0)
                return Error("400", "No property given");
            XElement result = new XElement("result");
            foreach (string id in ids)
            {
                Property property;
                if (id == null || !Properties.TryGetValue(id, out property))
                    return Error("404", "Property " + id + " not found");
                result.Add(new XElement("property", new XAttribute("id", property.Id), new XAttribute("name", property.Name ?? property.Id),
                    new XElement("rooms", property.Rooms.Select(r => Item("room", r))),
                    new XElement("rateplans", property.RatePlans.Select(r => Item("rateplan", r)))));
            }
            return result;
        }

        private static XElement Item(string pTag, Code pCode)
        {
            return new XElement(pTag, new XAttribute("id", pCode.Id), pCode.Name == null ? null : new XAttribute("name", pCode.Name));
        }

        private static XElement Error(string pCode, string pMessage)
        {
            return new XElement("result", new XElement("errors", new XElement("error", new XAttribute("code", pCode), new XAttribute("message", pMessage))));
        }
    }
}
