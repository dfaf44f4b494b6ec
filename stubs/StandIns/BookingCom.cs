// Booking.com stand-in: replaces Booking.com's supply-xml service (the OTA and xml endpoints under /hotels/...),
// its review API (/review-api/...), its opportunity API (/opportunity-api/...) and the opportunity images
// (served here under /opportunity-images/...). Written from what WEB2API sends and reads.
// State in memory: accounts, legal entities, hotels (content, status, rooms, rate plans, products, promotions,
// reviews, opportunities) and reservations. Codes are generated; lists are computed from the state.
// Every answer is HTTP 200; errors are in the body: OTA <Errors><Error ShortText/>, xml/* <fault code string/>
// (reporting also <error>), JSON {"errors":[{"message"}]}. XML answers put a newline after the declaration,
// because retrieveErrorMessage skips 39 characters after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class BookingComStandIn : StandIn
    {
        public class Room { public string Code, RoomID, Name; public bool Active = true; public XElement GuestRoom; }
        public class Product { public string RoomCode, RateCode; public XElement Detail; }
        public class LegalEntity { public string ID, CompanyName, Email, City, Country; }
        public class Reservation { public string WebResNumber, HotelCode; public List<string> RoomReservationIDs = new List<string>(); }

        public class Hotel
        {
            public string Code, Name, LegalEntityID, Status = "Open";
            /// <summary>The HotelDescriptiveContent last uploaded (OTA_HotelDescriptiveContentNotif), namespaces removed; null for a seeded hotel.</summary>
            public XElement Content;
            public readonly Dictionary<string, Room> Rooms = new Dictionary<string, Room>();
            public readonly Dictionary<string, string> RatePlans = new Dictionary<string, string>();
            public readonly List<Product> Products = new List<Product>();
            public readonly Dictionary<string, XElement> Promotions = new Dictionary<string, XElement>();
            public readonly List<JObject> Reviews = new List<JObject>();
            public readonly List<JObject> Opportunities = new List<JObject>();
            public readonly Dictionary<string, byte[]> OpportunityImages = new Dictionary<string, byte[]>();
        }

        private class Fault : Exception
        {
            public readonly string Code;
            /// <summary>A further error of the same request; OTA answers list each one.</summary>
            public readonly Fault Next;
            public Fault(string pMessage, string pCode = "400", Fault pNext = null) : base(pMessage) { Code = pCode; Next = pNext; }
        }

        public string BaseURL;
        public int ReviewPageSize = 2;
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        public readonly Dictionary<string, LegalEntity> LegalEntities = new Dictionary<string, LegalEntity>();
        public readonly Dictionary<string, Hotel> Hotels = new Dictionary<string, Hotel>();
        public readonly Dictionary<string, Reservation> Reservations = new Dictionary<string, Reservation>();
        /// <summary>Every accepted reporting request (/hotels/xml/reporting), credentials removed.</summary>
        public readonly List<XElement> Reports = new List<XElement>();

        private const string mDeclaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
        private const string mStampFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly CultureInfo mInvariant = CultureInfo.InvariantCulture;
        private static readonly string[] mScoreKeys = { "review_score", "clean", "comfort", "facilities", "location", "services", "staff", "value" };
        private static readonly string[] mOpportunityKeys = { "opportunity_id", "title", "category", "description", "cta", "destination_api", "implementation", "instructions", "url" };
        private static readonly string[] mReports = { "is_no_show", "cc_is_invalid", "cancel_reservation_invalid_cc" };
        // Booking.com room-type codes (Room/@RoomType in OTA_HotelInvNotif) and the names OTA_HotelDescriptiveInfo gives back in GuestRoom/@RoomTypeName.
        private static readonly Dictionary<string, string> mRoomTypeNames = new Dictionary<string, string>
        {
            { "1", "Apartment" }, { "4", "Quadruple" }, { "5", "Suite" }, { "7", "Triple" }, { "8", "Twin" }, { "9", "Double" },
            { "10", "Single" }, { "12", "Studio" }, { "13", "Family" }, { "25", "Dormitory room" }, { "26", "Bed in Dormitory" },
            { "27", "Bungalow" }, { "28", "Chalet" }, { "29", "Holiday home" }, { "31", "Villa" }, { "32", "Mobile home" }, { "33", "Tent" }
        };
        /// <summary>
        /// Codes for hotels, rooms, rate plans and promotions all come from this one counter. They
        /// run 100001, 100002 and so on across all kinds and start over on each run, unlike
        /// Booking.com's codes, which do not restart.
        /// </summary>
        private int mNextCode = 100000;

        #region Seeding (seed.json section or a test's own calls)

        public void AddAccount(string pUser, string pPassword) { Accounts[pUser] = pPassword; }

        public LegalEntity AddLegalEntity(string pID, string pCompanyName, string pEmail, string pCity, string pCountry)
        {
            return LegalEntities[pID] = new LegalEntity { ID = pID, CompanyName = pCompanyName, Email = pEmail, City = pCity, Country = pCountry };
        }

        public Hotel AddHotel(string pHotelCode, string pName, string pLegalEntityID = null)
        {
            return Hotels[pHotelCode] = new Hotel { Code = pHotelCode, Name = pName, LegalEntityID = pLegalEntityID };
        }

        /// <summary>Adds a guest review in the review API's shape, its fields from pItem (review_id, score, headline, reservation_id, positive,
        /// negative, language_code, reviewer {name, country_code, is_genius}); sub-scores equal the score (change them on the returned object).</summary>
        public JObject AddReview(string pHotelCode, DateTime pCreated, JToken pItem)
        {
            JObject scoring = new JObject();
            foreach (string key in mScoreKeys)
                scoring[key] = pItem["score"];
            JObject review = new JObject
            {
                ["review_id"] = pItem["review_id"],
                ["created_timestamp"] = pCreated.ToString(mStampFormat, mInvariant),
                ["last_change_timestamp"] = pCreated.ToString(mStampFormat, mInvariant),
                ["reservation_id"] = pItem["reservation_id"] ?? "",
                ["scoring"] = scoring,
                ["reviewer"] = pItem["reviewer"],
                ["content"] = new JObject { ["language_code"] = pItem["language_code"], ["headline"] = pItem["headline"], ["positive"] = pItem["positive"] ?? "", ["negative"] = pItem["negative"] ?? "" },
                ["reply"] = null
            };
            HotelOrNew(pHotelCode).Reviews.Add(review);
            return review;
        }

        /// <summary>Adds an opportunity, its fields from pItem (the opportunity API's keys); its image (if any) is served at BaseURL/opportunity-images/{hotel}/{id}.</summary>
        public JObject AddOpportunity(string pHotelCode, JToken pItem, byte[] pImage = null)
        {
            Hotel hotel = HotelOrNew(pHotelCode);
            JObject opportunity = new JObject();
            foreach (string key in mOpportunityKeys)
                opportunity[key] = pItem[key] ?? "";
            hotel.Opportunities.Add(opportunity);
            if (pImage != null)
                hotel.OpportunityImages[(string)pItem["opportunity_id"]] = pImage;
            return opportunity;
        }

        public Reservation AddReservation(string pWebResNumber, string pHotelCode, params string[] pRoomReservationIDs)
        {
            HotelOrNew(pHotelCode);
            Reservation reservation = new Reservation { WebResNumber = pWebResNumber, HotelCode = pHotelCode };
            reservation.RoomReservationIDs.AddRange(pRoomReservationIDs);
            return Reservations[pWebResNumber] = reservation;
        }

        public override void Seed(JToken pSeed)
        {
            foreach (JToken item in Items(pSeed, "accounts"))
                AddAccount((string)item["username"], (string)item["password"]);
            foreach (JToken item in Items(pSeed, "legal_entities"))
                AddLegalEntity((string)item["id"], (string)item["company_name"], (string)item["email"], (string)item["city"], (string)item["country"]);
            foreach (JToken item in Items(pSeed, "hotels"))
                AddHotel((string)item["hotel_code"], (string)item["name"], (string)item["legal_entity_id"]);
            foreach (JToken item in Items(pSeed, "reviews"))
                AddReview((string)item["hotel_code"], DateTime.Now.AddDays(-(int)item["days_ago"]), item);
            foreach (JToken item in Items(pSeed, "opportunities"))
                AddOpportunity((string)item["hotel_code"], item, item["image_base64"] == null ? null : Convert.FromBase64String((string)item["image_base64"]));
            foreach (JToken item in Items(pSeed, "reservations"))
                AddReservation((string)item["reservation_id"], (string)item["hotel_code"], Items(item, "room_reservation_ids").Select(x => (string)x).ToArray());
        }

        private static IEnumerable<JToken> Items(JToken pSeed, string pKey) { return pSeed[pKey] ?? new JArray(); }

        private Hotel HotelOrNew(string pHotelCode)
        {
            Hotel hotel;
            return Hotels.TryGetValue(pHotelCode, out hotel) ? hotel : AddHotel(pHotelCode, "Hotel " + pHotelCode);
        }

        #endregion

        #region Dispatch, credentials, answers

        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody)
        {
            if (pPath.StartsWith("/opportunity-images/"))
            {
                string[] parts = pPath.Split('/');
                Hotel hotel;
                byte[] image;
                if (parts.Length == 4 && Hotels.TryGetValue(parts[2], out hotel) && hotel.OpportunityImages.TryGetValue(parts[3], out image))
                    StandInServer.Reply(pContext, image, "image/png");
                else
                    StandInServer.Reply(pContext, "Not found: " + pPath, "text/plain", 404);
                return true;
            }
            bool json = pPath.StartsWith("/review-api/") || pPath.StartsWith("/opportunity-api/");
            if (!json && !pPath.StartsWith("/hotels/"))
                return false;
            string answer;
            try
            {
                if (Authenticate(pContext, pBody) == null)
                    throw new Fault("Authentication failed: wrong username or password", "401");
                answer = json ? HandleJson(pContext, pPath, pBody) : HandleXml(pContext, pPath, pBody);
                if (answer == null)
                    return false;
            }
            catch (Fault fault) { answer = ErrorAnswer(pPath, fault.Code, fault.Message, fault.Next); }
            catch (XmlException ex) { answer = ErrorAnswer(pPath, "400", "Malformed XML: " + ex.Message); }
            catch (JsonException ex) { answer = ErrorAnswer(pPath, "400", "Malformed JSON: " + ex.Message); }
            StandInServer.Reply(pContext, answer, json ? "application/json" : "text/xml");
            return true;
        }

        /// <summary>The user name when the Basic header, or else the body's username/password, names a known account.</summary>
        private string Authenticate(HttpListenerContext pContext, string pBody)
        {
            string header = (pContext.Request.Headers["Authorization"] ?? string.Empty).Trim();
            string user = Field(pBody, "username"), password = Field(pBody, "password"), known;
            if (header.StartsWith("Basic ") && header.Length > 6)
            {
                string pair = string.Empty;
                try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
                catch (FormatException) { }
                int colon = pair.IndexOf(':');
                user = colon < 0 ? null : pair.Substring(0, colon);
                password = colon < 0 ? null : pair.Substring(colon + 1);
            }
            return user != null && Accounts.TryGetValue(user, out known) && known == password ? user : null;
        }

        /// <summary>A credential field of the body, read by pattern and unescaped.</summary>
        private static string Field(string pBody, string pTag)
        {
            Match match = Regex.Match(pBody ?? string.Empty, "<" + pTag + ">(.*?)</" + pTag + ">", RegexOptions.Singleline);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>The body as XML without credentials and namespaces (a request wrapper or an OTA document).</summary>
        private static XElement Parse(string pBody)
        {
            return Strip(XElement.Parse(Regex.Replace(pBody ?? string.Empty, "<(username|password)>.*?</\\1>", string.Empty, RegexOptions.Singleline)));
        }

        private static XElement Strip(XElement pElement)
        {
            return new XElement(pElement.Name.LocalName,
                pElement.Attributes().Where(a => !a.IsNamespaceDeclaration).GroupBy(a => a.Name.LocalName).Select(g => new XAttribute(g.Key, g.First().Value)),
                pElement.Nodes().Select(n => n is XElement ? Strip((XElement)n) : n));
        }

        /// <summary>The OTA document: the body itself, or the OTA element inside a request wrapper.</summary>
        private static XElement Ota(XElement pDoc)
        {
            return pDoc.Name == "request" ? pDoc.Elements().FirstOrDefault(e => e.Name.LocalName.StartsWith("OTA_")) ?? pDoc : pDoc;
        }

        private static T Need<T>(T pValue, string pWhat) where T : class
        {
            if (pValue == null)
                throw new Fault("Missing " + pWhat);
            return pValue;
        }

        private Hotel FindHotel(string pHotelCode)
        {
            Hotel hotel;
            if (string.IsNullOrEmpty(pHotelCode) || !Hotels.TryGetValue(pHotelCode, out hotel))
                throw new Fault("Unknown hotel code: '" + pHotelCode + "'", "392");
            return hotel;
        }

        private string NewCode() { return (++mNextCode).ToString(mInvariant); }

        private static string Xml(XElement pElement) { return mDeclaration + "\n" + pElement.ToString(SaveOptions.DisableFormatting); }

        private static string Success(string pName, params object[] pContent)
        {
            return Xml(new XElement(pName + "RS", new XAttribute("TimeStamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", mInvariant)), new XElement("Success"), pContent));
        }

        private static string Json(JObject pData, JObject pMeta = null)
        {
            JObject answer = new JObject { ["data"] = pData, ["errors"] = new JArray() };
            if (pMeta != null)
                answer["meta"] = pMeta;
            return answer.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string ErrorAnswer(string pPath, string pCode, string pMessage, Fault pNext = null)
        {
            if (pPath.StartsWith("/hotels/ota/"))
            {
                XElement errors = new XElement("Errors", new XElement("Error", new XAttribute("Type", "3"), new XAttribute("Code", pCode), new XAttribute("ShortText", pMessage)));
                for (; pNext != null; pNext = pNext.Next)
                    errors.Add(new XElement("Error", new XAttribute("Type", "3"), new XAttribute("Code", pNext.Code), new XAttribute("ShortText", pNext.Message)));
                return Xml(new XElement(pPath.Substring(12) + "RS", new XAttribute("TimeStamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", mInvariant)), errors));
            }
            if (pPath.StartsWith("/hotels/"))
                return Xml(new XElement("response", new XElement("fault", new XAttribute("code", pCode), new XAttribute("string", pMessage)),
                    pPath.EndsWith("/reporting") ? new XElement("error", pMessage) : null));
            return new JObject { ["errors"] = new JArray(new JObject { ["code"] = pCode, ["message"] = pMessage }) }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private string HandleXml(HttpListenerContext pContext, string pPath, string pBody)
        {
            string name = pPath.Substring(pPath.LastIndexOf('/') + 1);
            if (name == "promotions" && pContext.Request.HttpMethod.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
                return DeletePromotion(pContext.Request.QueryString["id"], pContext.Request.QueryString["hotel_id"]);
            if (name == "legalentities")
                return Xml(new XElement("legalentities", LegalEntities.Values.Select(e => new XElement("legalentity",
                    new XAttribute("hotelpartnerid", e.ID), new XAttribute("legalcontactemail", e.Email ?? ""), new XAttribute("companyname", e.CompanyName ?? ""),
                    new XAttribute("city", e.City ?? ""), new XAttribute("country", e.Country ?? ""),
                    new XAttribute("numberofproperties", Hotels.Values.Count(h => h.LegalEntityID == e.ID))))));
            XElement doc = Parse(pBody);
            switch (pPath)
            {
                case "/hotels/ota/OTA_HotelRatePlanNotif": return RatePlanNotif(Ota(doc));
                case "/hotels/ota/OTA_HotelInvNotif": return InvNotif(doc);
                case "/hotels/ota/OTA_HotelProductNotif": return ProductNotif(Ota(doc));
                case "/hotels/ota/OTA_HotelDescriptiveContentNotif": return DescriptiveContentNotif(Ota(doc));
                case "/hotels/ota/OTA_HotelDescriptiveInfo": return DescriptiveInfo(Ota(doc));
                case "/hotels/ota/OTA_HotelSummaryNotif": return SummaryNotif(Ota(doc));
                case "/hotels/xml/promotions": return UploadPromotion(doc);
                case "/hotels/xml/reporting": return Report(doc);
            }
            if (pPath != "/hotels/xml/rates" && pPath != "/hotels/xml/rooms" && pPath != "/hotels/xml/roomrates" && pPath != "/hotels/xml/getpromotions")
                return null;
            Hotel hotel = FindHotel((string)doc.Element("hotel_id"));
            switch (pPath)
            {
                case "/hotels/xml/rates":
                    return Xml(new XElement("rates", hotel.RatePlans.Select(r => new XElement("rate", new XAttribute("id", r.Key), r.Value))));
                case "/hotels/xml/rooms":
                    return Xml(new XElement("rooms", hotel.Rooms.Values.Where(r => r.Active).Select(r => new XElement("room", new XAttribute("id", r.Code), r.Name))));
                case "/hotels/xml/roomrates":
                    return Xml(new XElement("rooms", hotel.Rooms.Values.Where(r => r.Active).Select(r => new XElement("room",
                        new XAttribute("id", r.Code), new XAttribute("name", r.Name ?? ""), new XElement("rates", hotel.Products.Where(p => p.RoomCode == r.Code)
                            .Select(p => new XElement("rate", new XAttribute("id", p.RateCode), new XAttribute("name", hotel.RatePlans[p.RateCode]))))))));
                default:    // getpromotions: the library looks for the exact literal <promotions> ... </promotions>
                    return mDeclaration + "\n<promotions>" + string.Concat(hotel.Promotions.Values.Select(p => p.ToString(SaveOptions.DisableFormatting))) + "</promotions>";
            }
        }

        #endregion

        #region supply-xml OTA endpoints (/hotels/ota/...)

        // OTA_HotelRatePlanNotif: New allocates a code (echoed in RatePlanCrossRef), Overlay renames, Remove deletes the plan and its products.
        private string RatePlanNotif(XElement pDoc)
        {
            XElement plans = Need(pDoc.Element("RatePlans"), "RatePlans");
            Hotel hotel = FindHotel((string)plans.Attribute("HotelCode"));
            XElement crossRefs = new XElement("RatePlanCrossRefs");
            for (int pass = 0; pass < 2; pass++)        // first validate everything, then apply
                foreach (XElement plan in plans.Elements("RatePlan"))
                {
                    string type = (string)plan.Attribute("RatePlanNotifType"), code = (string)plan.Attribute("RatePlanCode");
                    string requestID = (string)plan.Attribute("RatePlanID"), name = (string)plan.Element("Description")?.Attribute("Name");
                    if (type == "New" && (string.IsNullOrEmpty(requestID) || string.IsNullOrEmpty(name)))
                        throw new Fault("A new rate plan needs RatePlanID and Description/@Name", "321");
                    if (type != "New" && type != "Overlay" && type != "Remove")
                        throw new Fault("Unknown RatePlanNotifType: '" + type + "'", "320");
                    if (type != "New" && (code == null || !hotel.RatePlans.ContainsKey(code)))
                        throw new Fault("Unknown RatePlanCode: '" + code + "'", "402");
                    if (pass == 0)
                        continue;
                    if (type == "New")
                    {
                        hotel.RatePlans[code = NewCode()] = name;
                        crossRefs.Add(new XElement("RatePlanCrossRef", new XAttribute("RequestRatePlanCode", requestID), new XAttribute("ResponseRatePlanCode", code)));
                    }
                    else if (type == "Overlay" && !string.IsNullOrEmpty(name))
                        hotel.RatePlans[code] = name;
                    else if (type == "Remove")
                    {
                        hotel.RatePlans.Remove(code);
                        hotel.Products.RemoveAll(p => p.RateCode == code);
                    }
                }
            return Success("OTA_HotelRatePlanNotif", crossRefs.HasElements ? crossRefs : null);
        }

        // OTA_HotelInvNotif: Initial creates a room (code echoed in InventoryCrossRef), Overlay/Active updates and reactivates, Overlay/Deactivated deactivates.
        private string InvNotif(XElement pDoc)
        {
            XElement products = Need(Ota(pDoc).Element("SellableProducts"), "SellableProducts");
            Hotel hotel = FindHotel((string)products.Attribute("HotelCode") ?? (string)pDoc.Element("hotel_id"));
            XElement crossRefs = new XElement("InventoryCrossRefs");
            for (int pass = 0; pass < 2; pass++)
                foreach (XElement product in products.Elements("SellableProduct"))
                {
                    string status = (string)product.Attribute("InvStatusType"), code = (string)product.Attribute("InvCode");
                    XElement guestRoom = product.Element("GuestRoom");
                    string roomID = (string)guestRoom?.Element("Room")?.Attribute("RoomID");
                    if (status == "Initial" && (string.IsNullOrEmpty(roomID) || guestRoom.Element("Description")?.Element("Text") == null))
                        throw new Fault("A new room needs GuestRoom/Room/@RoomID and Description/Text", "321");
                    if (status != "Initial" && status != "Active" && status != "Deactivated")
                        throw new Fault("Unknown InvStatusType: '" + status + "'", "320");
                    if (status != "Initial" && (code == null || !hotel.Rooms.ContainsKey(code)))
                        throw new Fault("Unknown InvCode: '" + code + "' for hotel " + hotel.Code, "402");
                    if (pass == 0)
                        continue;
                    if (status == "Initial")
                    {
                        hotel.Rooms[code = NewCode()] = new Room { Code = code, RoomID = roomID };
                        crossRefs.Add(new XElement("InventoryCrossRef", new XAttribute("RequestInvCode", roomID), new XAttribute("ResponseInvCode", code)));
                    }
                    Room room = hotel.Rooms[code];
                    room.Active = status != "Deactivated";
                    if (room.Active && guestRoom != null && guestRoom.HasElements)
                    {
                        room.GuestRoom = guestRoom;
                        room.Name = (string)guestRoom.Element("Description")?.Element("Text") ?? room.Name;
                    }
                }
            return Success("OTA_HotelInvNotif", crossRefs.HasElements ? crossRefs : null);
        }

        // OTA_HotelProductNotif: New/Overlay upsert the product (room x rate plan, with its meal plan and policies), Remove deletes it.
        private string ProductNotif(XElement pDoc)
        {
            XElement products = Need(pDoc.Element("HotelProducts"), "HotelProducts");
            Hotel hotel = FindHotel((string)products.Attribute("HotelCode"));
            for (int pass = 0; pass < 2; pass++)
                foreach (XElement product in products.Elements("HotelProduct"))
                {
                    string type = (string)product.Attribute("ProductNotifType");
                    string roomCode = (string)product.Element("RoomTypes")?.Element("RoomType")?.Attribute("RoomTypeCode") ?? "";
                    string rateCode = (string)product.Element("RatePlans")?.Element("RatePlan")?.Attribute("RatePlanCode") ?? "";
                    Product existing = hotel.Products.Find(p => p.RoomCode == roomCode && p.RateCode == rateCode);
                    if (type != "New" && type != "Overlay" && type != "Remove")
                        throw new Fault("Unknown ProductNotifType: '" + type + "'", "320");
                    if (!hotel.Rooms.ContainsKey(roomCode) || (type != "Remove" && !hotel.Rooms[roomCode].Active))
                        throw new Fault("Unknown or inactive RoomTypeCode: '" + roomCode + "'", "402");
                    if (!hotel.RatePlans.ContainsKey(rateCode))
                        throw new Fault("Unknown RatePlanCode: '" + rateCode + "'", "402");
                    if (type == "Remove" && existing == null)
                        throw new Fault("No product for room " + roomCode + " and rate plan " + rateCode, "402");
                    if (pass == 0)
                        continue;
                    if (type == "Remove")
                        hotel.Products.Remove(existing);
                    else if (existing != null)
                        existing.Detail = product;
                    else
                        hotel.Products.Add(new Product { RoomCode = roomCode, RateCode = rateCode, Detail = product });
                }
            return Success("OTA_HotelProductNotif");
        }

        // OTA_HotelDescriptiveContentNotif: New creates a hotel with a generated code (first UniqueID/@ID), Overlay replaces the stored content.
        private string DescriptiveContentNotif(XElement pDoc)
        {
            XElement content = Need(pDoc.Element("HotelDescriptiveContents")?.Element("HotelDescriptiveContent"), "HotelDescriptiveContent");
            string type = (string)content.Attribute("HotelDescriptiveContentNotifType"), name = (string)content.Attribute("HotelName");
            string legalEntity = (string)content.Element("HotelInfo")?.Element("OwnershipManagementInfos")?.Element("OwnershipManagementInfo")?.Element("CompanyName")?.Attribute("Code");
            if (string.IsNullOrEmpty(name))
                throw new Fault("HotelName is required", "321");
            if (legalEntity != null && !LegalEntities.ContainsKey(legalEntity))
                throw new Fault("Unknown legal entity: '" + legalEntity + "'", "402");
            Hotel hotel;
            if (type == "New")
                hotel = AddHotel(NewCode(), name, legalEntity);
            else if (type == "Overlay")
            {
                hotel = FindHotel((string)content.Attribute("HotelCode"));
                hotel.Name = name;
                hotel.LegalEntityID = legalEntity ?? hotel.LegalEntityID;
            }
            else
                throw new Fault("Unknown HotelDescriptiveContentNotifType: '" + type + "'", "320");
            content.SetAttributeValue("HotelCode", hotel.Code);
            content.SetAttributeValue("HotelDescriptiveContentNotifType", null);
            hotel.Content = content;
            return Success("OTA_HotelDescriptiveContentNotif", new XElement("UniqueID", new XAttribute("Type", "10"), new XAttribute("ID", hotel.Code)));
        }

        // OTA_HotelDescriptiveInfo: the stored content, with FacilityInfo/GuestRooms listing the hotel's active rooms (from OTA_HotelInvNotif) as PullBDCHotel reads them.
        // A request without a HotelCode is answered with both its errors (required field missing, unknown hotel).
        private string DescriptiveInfo(XElement pDoc)
        {
            string code = (string)pDoc.Element("HotelDescriptiveInfos")?.Element("HotelDescriptiveInfo")?.Attribute("HotelCode");
            if (string.IsNullOrEmpty(code))
                throw new Fault("HotelCode is required", "321", new Fault("Unknown hotel code: '" + code + "'", "392"));
            Hotel hotel = FindHotel(code);
            XElement content = hotel.Content != null ? new XElement(hotel.Content)
                : new XElement("HotelDescriptiveContent", new XAttribute("HotelName", hotel.Name), new XAttribute("HotelCode", hotel.Code));
            XElement facilities = content.Element("FacilityInfo");
            if (facilities == null)
                content.Add(facilities = new XElement("FacilityInfo"));
            XElement guestRooms = facilities.Element("GuestRooms");
            // OTA_HotelDescriptiveContentNotif sends the hotel's in-room amenities in one GuestRoom without a code; they apply to every room.
            string[] inRoom = guestRooms == null ? new string[0]
                : guestRooms.Descendants("Amenity").Select(a => (string)a.Attribute("RoomAmenityCode")).Where(c => c != null).ToArray();
            guestRooms?.Remove();
            facilities.AddFirst(new XElement("GuestRooms", hotel.Rooms.Values.Where(r => r.Active).Select(r => DescribeRoom(r, inRoom))));
            return Success("OTA_HotelDescriptiveInfo", new XElement("HotelDescriptiveContents", content));
        }

        private static XElement DescribeRoom(Room pRoom, string[] pInRoomAmenities)
        {
            XElement guestRoom = pRoom.GuestRoom ?? new XElement("GuestRoom"), room = guestRoom.Element("Room");
            string typeName;
            mRoomTypeNames.TryGetValue((string)room?.Attribute("RoomType") ?? "", out typeName);
            return new XElement("GuestRoom", new XAttribute("ID", pRoom.Code), new XAttribute("Active", "1"),
                typeName == null ? null : new XAttribute("RoomTypeName", typeName),
                new XAttribute("MaxOccupancy", (string)guestRoom.Element("Occupancy")?.Attribute("MaxOccupancy") ?? "0"),
                new XAttribute("NonSmoking", (string)room?.Attribute("NonSmoking") ?? "1"),
                new XAttribute("SizeMeasurement", (string)room?.Attribute("SizeMeasurement") ?? "0"),
                new XElement("DescriptiveText", pRoom.Name),
                // facilities (bed amenities carry a Quantity) plus the hotel's in-room amenities
                guestRoom.Elements("Amenities").Elements("Amenity").Where(a => a.Attribute("Quantity") == null).Select(a => (string)a.Attribute("AmenityCode"))
                    .Concat(pInRoomAmenities).Distinct().Select(c => new XElement("Amenity", new XAttribute("RoomAmenityCode", c))),
                guestRoom.Element("TPA_Extensions"));
        }

        // OTA_HotelSummaryNotif: Open and Closed set the status, Check only reads it.
        private string SummaryNotif(XElement pDoc)
        {
            Hotel hotel = FindHotel((string)pDoc.Attribute("HotelCode"));
            string status = (string)pDoc.Element("HotelSummaryMessages")?.Element("HotelSummaryMessage")?.Attribute("StatusType");
            if (status == "Open" || status == "Closed")
                hotel.Status = status;
            else if (status != "Check")
                throw new Fault("Unknown StatusType: '" + status + "'", "320");
            return Success("OTA_HotelSummaryNotif", new XElement("HotelSummaryMessages", new XElement("HotelSummaryMessage", new XAttribute("StatusType", hotel.Status))));
        }

        #endregion

        #region supply-xml xml endpoints (promotions, reporting; the lists are in HandleXml)

        // /hotels/xml/promotions: without id a promotion is created (new id), with id it is replaced; either way it is active.
        private string UploadPromotion(XElement pDoc)
        {
            Hotel hotel = FindHotel((string)pDoc.Element("hotel_id"));
            XElement promotion = Need(pDoc.Element("promotion"), "promotion");
            string id = (string)promotion.Attribute("id");
            if (string.IsNullOrEmpty((string)promotion.Attribute("name")) || string.IsNullOrEmpty((string)promotion.Attribute("type")))
                throw new Fault("A promotion needs a name and a type");
            if (id != null && !hotel.Promotions.ContainsKey(id))
                throw new Fault("Unknown promotion id: '" + id + "'", "404");
            foreach (string room in promotion.Descendants("room").Select(r => (string)r.Attribute("id") ?? ""))
                if (!hotel.Rooms.ContainsKey(room))
                    throw new Fault("Unknown room id: '" + room + "'", "402");
            foreach (string rate in promotion.Descendants("parent_rate").Select(r => (string)r.Attribute("id") ?? ""))
                if (!hotel.RatePlans.ContainsKey(rate))
                    throw new Fault("Unknown parent rate id: '" + rate + "'", "402");
            id = id ?? NewCode();
            promotion.SetAttributeValue("id", id);
            promotion.SetAttributeValue("active", "1");
            hotel.Promotions[id] = promotion;
            return Xml(new XElement("ok", new XElement("id", id)));
        }

        // DELETE /hotels/xml/promotions: a deleted promotion stays listed, inactive.
        private string DeletePromotion(string pID, string pHotelCode)
        {
            Hotel hotel = FindHotel(pHotelCode);
            XElement promotion;
            if (pID == null || !hotel.Promotions.TryGetValue(pID, out promotion))
                throw new Fault("Unknown promotion id: '" + pID + "'", "404");
            promotion.SetAttributeValue("active", "0");
            return Xml(new XElement("ok", new XElement("id", pID)));
        }

        // /hotels/xml/reporting: stay changes and reports (no-show, invalid card, cancellation for an invalid card) on a known reservation are enqueued.
        private string Report(XElement pDoc)
        {
            string id = (string)pDoc.Element("reservation_id"), hotel = (string)pDoc.Element("hotel_id");
            Reservation reservation;
            if (id == null || !Reservations.TryGetValue(id, out reservation))
                throw new Fault("Unknown reservation_id: '" + id + "'", "404");
            if (!string.IsNullOrEmpty(hotel) && hotel != reservation.HotelCode)
                throw new Fault("Reservation " + id + " does not belong to hotel " + hotel, "402");
            XElement stayChange = pDoc.Element("stay_change"), report = pDoc.Element("report");
            string roomReservation = stayChange != null ? (string)stayChange.Element("roomreservation_id") : (string)report?.Element("is_no_show")?.Attribute("roomreservation_id");
            if (roomReservation != null && !reservation.RoomReservationIDs.Contains(roomReservation))
                throw new Fault("Unknown roomreservation_id: '" + roomReservation + "'", "404");
            if (stayChange != null)
            {
                DateTime checkin, checkout;
                decimal price;
                if (!DateTime.TryParseExact((string)stayChange.Element("checkin") ?? "", "yyyy-MM-dd", mInvariant, DateTimeStyles.None, out checkin)
                    || !DateTime.TryParseExact((string)stayChange.Element("checkout") ?? "", "yyyy-MM-dd", mInvariant, DateTimeStyles.None, out checkout)
                    || checkout <= checkin || !decimal.TryParse((string)stayChange.Element("price") ?? "", NumberStyles.Number, mInvariant, out price) || price <= 0)
                    throw new Fault("stay_change needs checkin before checkout (yyyy-MM-dd) and a positive price");
            }
            else if (report == null || !(mReports.Contains(report.Value) || report.Element("is_no_show") != null))
                throw new Fault("Unknown report; expected stay_change or report with " + string.Join(", ", mReports));
            // A report is only recorded in Reports and the stored reservation is left unchanged.
            // Booking.com, by contrast, acts on a reported no-show, invalid card or stay change.
            Reports.Add(pDoc);
            return Xml(new XElement("ok", new XElement("status", "enqueued"), new XElement("reservation_id", id)));
        }

        #endregion

        #region review-api and opportunity-api

        private string HandleJson(HttpListenerContext pContext, string pPath, string pBody)
        {
            string[] parts = pPath.Trim('/').Split('/');       // {api}/properties/{hotel}/{resource}[/{id}]
            if (parts.Length < 4 || parts[1] != "properties")
                return null;
            Hotel hotel = FindHotel(parts[2]);
            bool post = pContext.Request.HttpMethod == "POST";
            if (parts[0] == "opportunity-api" && parts.Length == 4 && parts[3] == "opportunities")
                return post ? ActOnOpportunities(hotel, pBody) : ListOpportunities(hotel);
            if (parts[0] == "review-api" && parts.Length == 4 && parts[3] == "score" && !post)
                return Scores(hotel);
            if (parts[0] == "review-api" && parts.Length == 4 && parts[3] == "reviews" && !post)
                return ListReviews(hotel, pContext.Request.QueryString["from_date"], pContext.Request.QueryString["page"]);
            if (parts[0] == "review-api" && parts.Length == 5 && parts[3] == "reviews" && post)
                return ReplyToReview(hotel, parts[4], pBody);
            return null;
        }

        // GET review-api/properties/{hotel}/reviews: reviews changed since from_date, ReviewPageSize per page; meta.next_page is an absolute URL, null on the last page.
        private string ListReviews(Hotel pHotel, string pFromDate, string pPage)
        {
            DateTime from;
            int page;
            if (!DateTime.TryParseExact(pFromDate ?? "", "yyyy-MM-dd", mInvariant, DateTimeStyles.None, out from))
                throw new Fault("from_date must be a date yyyy-MM-dd");
            if (!int.TryParse(pPage ?? "1", out page) || page < 1)
                throw new Fault("page must be a positive number");
            List<JObject> reviews = pHotel.Reviews
                .Where(r => DateTime.ParseExact((string)r["last_change_timestamp"], mStampFormat, mInvariant) >= from)
                .OrderBy(r => (string)r["created_timestamp"]).ToList();
            bool more = reviews.Count > page * ReviewPageSize;
            return Json(new JObject { ["reviews"] = new JArray(reviews.Skip((page - 1) * ReviewPageSize).Take(ReviewPageSize)) }, new JObject
            {
                ["next_page"] = more ? BaseURL + "/review-api/properties/" + pHotel.Code + "/reviews?from_date=" + pFromDate + "&page=" + (page + 1) : null
            });
        }

        // POST review-api/properties/{hotel}/reviews/{review_id}: the reply is stored on the review as {text, last_change_timestamp}.
        private string ReplyToReview(Hotel pHotel, string pReviewID, string pBody)
        {
            JObject review = pHotel.Reviews.Find(r => (string)r["review_id"] == pReviewID);
            if (review == null)
                throw new Fault("Unknown review_id: '" + pReviewID + "'", "404");
            string text = (string)JObject.Parse(pBody)["reply"];
            if (string.IsNullOrWhiteSpace(text))
                throw new Fault("reply must not be empty");
            string now = DateTime.Now.ToString(mStampFormat, mInvariant);
            review["reply"] = new JObject { ["text"] = text, ["last_change_timestamp"] = now };
            review["last_change_timestamp"] = now;
            return Json(new JObject { ["review_id"] = pReviewID, ["reply"] = review["reply"].DeepClone() });
        }

        // GET review-api/properties/{hotel}/score: each score is the average over the hotel's reviews.
        private static string Scores(Hotel pHotel)
        {
            JObject scores = new JObject();
            foreach (string key in mScoreKeys)
            {
                List<double> values = pHotel.Reviews.Select(r => r["scoring"]?[key]).Where(v => v != null && v.Type != JTokenType.Null).Select(v => (double)v).ToList();
                scores[key] = new JObject { ["score"] = values.Count == 0 ? 0 : Math.Round(values.Average(), 1), ["review_count"] = values.Count };
            }
            return Json(new JObject { ["scores"] = scores });
        }

        // GET opportunity-api/properties/{hotel}/opportunities: the image URL points at this stand-in.
        private string ListOpportunities(Hotel pHotel)
        {
            return Json(new JObject
            {
                ["opportunities"] = new JArray(pHotel.Opportunities.Select(o =>
                {
                    JObject copy = (JObject)o.DeepClone();
                    copy["image"] = pHotel.OpportunityImages.ContainsKey((string)o["opportunity_id"])
                        ? BaseURL + "/opportunity-images/" + pHotel.Code + "/" + (string)o["opportunity_id"] : "";
                    return copy;
                }))
            });
        }

        // POST opportunity-api/properties/{hotel}/opportunities: implementing or dismissing an opportunity removes it.
        private string ActOnOpportunities(Hotel pHotel, string pBody)
        {
            JArray actions = JObject.Parse(pBody)["actions"] as JArray;
            if (actions == null || actions.Count == 0)
                throw new Fault("actions must be a non-empty array");
            for (int pass = 0; pass < 2; pass++)
                foreach (JToken action in actions)
                {
                    string id = (string)action["opportunity_id"], verb = ((string)action["action"] ?? "").ToLowerInvariant();
                    JObject opportunity = pHotel.Opportunities.Find(o => (string)o["opportunity_id"] == id);
                    if (opportunity == null)
                        throw new Fault("Unknown opportunity_id: '" + id + "'", "404");
                    if (verb != "implement" && verb != "dismiss")
                        throw new Fault("action must be implement or dismiss, not '" + verb + "'");
                    if (pass == 0)
                        continue;
                    pHotel.Opportunities.Remove(opportunity);
                    pHotel.OpportunityImages.Remove(id);
                }
            return Json(new JObject { ["processed"] = actions.Count });
        }

        #endregion
    }
}
