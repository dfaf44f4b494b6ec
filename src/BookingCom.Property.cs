/*
 * Talks to the hotel channel's API in three ways: it sends property open/close status notices,
 * lists the legal entities on the account, and prepares a venue's content upload. Both
 * CheckProperty overloads build the same OTA_HotelSummaryNotifRQ XML and judge the reply by
 * searching its text. They differ in where the hotel code comes from (the venue's room mappings or
 * a stored ChannelProperty) and in which doWebRequest overload sends it. Both GetLegalEntities
 * overloads send one request and read the attributes of each legalentity node. BDCHotel gathers
 * the venue, its policies and a channel property, checks minimum requirements, then hands off to
 * CreateUpdateProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using SPMS2CRS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Net;

namespace WEB2API
{
    public partial class BookingCom
    {
        static private SdlRoomType[] mWebRoomTypes = null;





        /// <summary>
        /// Returns true without sending anything when the venue is not authorised for the content
        /// API. Otherwise it returns true only if the reply reports success. pType goes verbatim
        /// into the StatusType attribute and is also turned into a verb for the error text.
        /// </summary>
        public static bool CheckProperty(SdlVenues.APIVenue pVenue, string pType, out string pMessage)
        {
            pMessage = string.Empty;

            if (!pVenue.BookingComCAPIAuthorised)
                return true;

            // Hotel Code
            List<SdlRoomType.RoomInfo> GenRoomInfos = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.Booking_Com, pVenue.VenueID, -1, true);
             string HotelCode = string.Empty;
             if (GenRoomInfos != null && GenRoomInfos.Count > 0)
             {
                // The first room mapping with a non-empty HotelCode wins, so mappings with codes
                // "", "123" and "456" give "123".
                for (int rm = 0; rm < GenRoomInfos.Count; rm++)
                 {
                     if (!string.IsNullOrEmpty(GenRoomInfos[rm].HotelCode))
                     {
                         HotelCode = GenRoomInfos[rm].HotelCode;
                         break;
                     }
                 }
             }

             // With no hotel code the method returns false and pMessage stays empty.
             if (string.IsNullOrEmpty(HotelCode))
                return false;
            try
            {
                #region Booking Com Setup
                StringBuilder Request = new StringBuilder();
                // The timestamp is the current UTC time in ISO 8601 form with a Z suffix, as the
                // OTA message header expects.
                Request.Append("<OTA_HotelSummaryNotifRQ Version=\"1.005\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"" + " xmlns=\"http://www.opentravel.org/OTA/2003/05\" HotelCode=\"" + HotelCode + "\">");
                Request.Append("<HotelSummaryMessages><HotelSummaryMessage StatusType = \"" + pType + "\"/></HotelSummaryMessages>"); 
                Request.Append("</OTA_HotelSummaryNotifRQ>");
                #endregion

                string Response = WEB2API.doWebRequest(pVenue,HotelCode,Request.ToString(),(int)SdlChannel.Channels.Booking_Com,mStatusURL, true);
                // The test is case-insensitive. An empty reply fails, and so does a reply that
                // lacks "success" or contains "error" anywhere, even alongside "Success".
                if (string.IsNullOrEmpty(Response) || !Response.ToLower().Contains("success") ||  Response.ToLower().Contains("error"))
                {
                    string Error = retrieveErrorMessage(Response);
                    if (string.IsNullOrEmpty(Error))
                        Error = mContactSupport;

                    // Builds the verb for the message: "Closed" becomes "Closing", and any other
                    // value gets "ing" appended, so "Open" gives "Opening". pType is a by-value
                    // parameter, so the caller's string is unchanged.
                    if(pType == "Closed")
                        pType = "Closing";
                    else
                        pType = pType + "ing";

                    pMessage = "Error " + pType + " Property on Booking.Com." + "\n" + Error;
                    return false;
                }
                else
                    return (string.IsNullOrEmpty(Response) ? false :  Response.Contains("Success"));

            }
            catch (Exception ex)
            {
                // The exception is logged against venue -1, and the message ends with whatever
                // retrieveErrorMessage extracts from the exception text. Control then falls
                // through to the final return false.
                SdlDB.APIWriteLog(-1,ex,SdlDB.LogType.Booking_Com);

                if (pType == "Closed")
                    pType = "Closing";
                else
                    pType = pType + "ing";

                pMessage = "Error " + pType + " Property:";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Same status notice, but the hotel code and the authorisation flag come from the stored
        /// ChannelProperty record. The request goes through the struct-based doWebRequest as a
        /// form-url-encoded POST that carries its own Authorization header.
        /// </summary>
        public static bool CheckProperty(int pChannelPropertyID, string pType, out string pMessage)
        {
            pMessage = string.Empty;

            ChannelProperty Prop = ChannelProperty.Load(pChannelPropertyID);

            if (!Prop.CAPIAuthorised)
                return true;
          
            if (string.IsNullOrEmpty(Prop.HotelCode))
                return false;
            try
            {
                #region Booking Com Setup
                StringBuilder Request = new StringBuilder();
                Request.Append("<OTA_HotelSummaryNotifRQ Version=\"1.005\" TimeStamp=\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"" + " xmlns=\"http://www.opentravel.org/OTA/2003/05\" HotelCode=\"" + Prop.HotelCode + "\">");
                Request.Append("<HotelSummaryMessages><HotelSummaryMessage StatusType = \"" + pType + "\"/></HotelSummaryMessages>");
                Request.Append("</OTA_HotelSummaryNotifRQ>");
                #endregion

                List<ExtraHeader> extraHeaders = new List<ExtraHeader>();
                // The Basic credentials are built from an empty SdlVenue plus the property's hotel
                // code, so they depend on the hotel code rather than on any venue data.
                extraHeaders.Add(new ExtraHeader("Authorization", "Basic " + WEB2API.getAuthentication(new SdlVenue(),(int)SdlChannel.Channels.Booking_Com,true,Prop.HotelCode)));

                // VenueID comes from the channel property, and the log type is derived from the
                // channel ID.
                string Response = WEB2API.doWebRequest(new RequestStruct() { HotelCode = Prop.HotelCode, Data =Request.ToString(),ChannelID = (int)SdlChannel.Channels.Booking_Com, VenueID = Prop.VenueID, URL = mStatusURL, ExtraHeaders = extraHeaders, Method = "POST", ContentType = "application/x-www-form-urlencoded", LogType = WEB2API.GetLogType((int)SdlChannel.Channels.Booking_Com) });
                if (string.IsNullOrEmpty(Response) || !Response.ToLower().Contains("success") || Response.ToLower().Contains("error"))
                {
                    string Error = retrieveErrorMessage(Response);
                    if (string.IsNullOrEmpty(Error))
                        Error = mContactSupport;

                    if (pType == "Closed")
                        pType = "Closing";
                    else
                         pType = pType + "ing";

                    pMessage = "Error " + pType + " Property on Booking.Com." + "\n" + Error;
                    return false;
                }
                else
                    return (string.IsNullOrEmpty(Response) ? false : Response.Contains("Success"));

            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(-1, ex, SdlDB.LogType.Booking_Com);

                if (pType == "Closed")
                    pType = "Closing";
                else
                    pType = pType + "ing";

                pMessage = "Error " + pType + " Property:";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
            }

            return false;
        }



     /// <summary>
     /// Returns a list of anonymous objects. An empty reply gives an empty list. On failure the
     /// list holds a single entry with Error and ErrorMsg plus empty a to d properties in place of
     /// the entity fields.
     /// </summary>
     public static List<object> GetLegalEntities()
        {
            string Response = string.Empty;
            List<object> LegalEntities = new List<object>();
            try
            {
                // The request sends no hotel code and no body, so the listing covers the whole
                // account rather than one venue.
                Response = WEB2API.doWebRequest(new SdlVenue(), string.Empty, string.Empty, (int)SdlChannel.Channels.Booking_Com, mGetLegalEntitiesURL, false);

                if (!string.IsNullOrEmpty(Response))
                {
                    // "fault" counts only when "default" is absent, because "default" contains
                    // "fault". Any "error" in the reply still marks a failure.
                    if ((Response.ToLower().Contains("fault") && !Response.ToLower().Contains("default")) || Response.ToLower().Contains("error"))
                    {
                        SdlDB.APIWriteLog(-1, new Exception(Response), SdlDB.LogType.Booking_Com);

                        LegalEntities.Add(new { Error = "Error getting Legal Entities:", ErrorMsg = retrieveErrorMessage(Response), a= "", b = "", c = "", d = "" });
                        return LegalEntities;
                    }
                    else
                    {
                        var LegalEntityNodes = WEB2API.GetNodes(Response, "legalentity");
                        if (LegalEntityNodes != null && LegalEntityNodes.Count > 0)
                        {
                            foreach (XmlNode LegalEntitiesNode in LegalEntityNodes)
                            {
                                // A missing or empty numberofproperties attribute gives 0. A
                                // non-numeric value throws inside the try, so the catch appends an
                                // error entry after any entities already added.
                                string NoOfProps = WEB2API.GetSingleNode(LegalEntitiesNode, "@numberofproperties");
                                LegalEntities.Add(new { HotelPartnerID = WEB2API.GetSingleNode(LegalEntitiesNode, "@hotelpartnerid"), ContactEmail = WEB2API.GetSingleNode(LegalEntitiesNode, "@legalcontactemail"), CompanyName = WEB2API.GetSingleNode(LegalEntitiesNode, "@companyname"), City = WEB2API.GetSingleNode(LegalEntitiesNode, "@city"), Country = WEB2API.GetSingleNode(LegalEntitiesNode, "@country"), NumberOfProperties = (!string.IsNullOrEmpty(NoOfProps) ? Convert.ToInt32(NoOfProps) : 0) });

                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(-1, ex, SdlDB.LogType.Booking_Com);

                LegalEntities.Add(new { Error = "Error getting Legal Entities:", ErrorMsg = retrieveErrorMessage(ex.Message), a = "", b = "", c = "", d = "" });
            }

            return LegalEntities;

        }




     /// <summary>
     /// Typed variant of the listing above that reports failures through pMessage. The returned
     /// list may be empty, or partly filled if parsing throws midway.
     /// </summary>
     public static List<BookingComLegalEntity> GetLegalEntities(out string pMessage)
     {
         string Response = string.Empty;
         pMessage = string.Empty;

         List < BookingComLegalEntity > LegalEntities = new List<BookingComLegalEntity>();
         try
         {
             Response = WEB2API.doWebRequest(new SdlVenue(), string.Empty, string.Empty, (int)SdlChannel.Channels.Booking_Com, mGetLegalEntitiesURL, false);

             if (!string.IsNullOrEmpty(Response))
             {
                 if ((Response.ToLower().Contains("fault") && !Response.ToLower().Contains("default")) || Response.ToLower().Contains("error"))
                 {
                     SdlDB.APIWriteLog(-1, new Exception(Response), SdlDB.LogType.Booking_Com);

                     pMessage = "Error getting Legal Entities " + "\n";
                     pMessage = pMessage + retrieveErrorMessage(Response);

                     return LegalEntities;
                 }
                 else
                 {
                     var LegalEntityNodes = WEB2API.GetNodes(Response, "legalentity");
                     if (LegalEntityNodes != null && LegalEntityNodes.Count > 0)
                     {
                         foreach (XmlNode LegalEntitiesNode in LegalEntityNodes)
                         {
                             BookingComLegalEntity LegalEntity = new BookingComLegalEntity();

                             LegalEntity.LegalEntityid = WEB2API.GetSingleNode(LegalEntitiesNode,"@hotelpartnerid");
                             LegalEntity.Email = WEB2API.GetSingleNode(LegalEntitiesNode, "@legalcontactemail");
                             LegalEntity.CompanyName = WEB2API.GetSingleNode(LegalEntitiesNode, "@companyname");
                             LegalEntity.City = WEB2API.GetSingleNode(LegalEntitiesNode, "@city");
                             LegalEntity.Country = WEB2API.GetSingleNode(LegalEntitiesNode, "@country");

                             string NoOfProps = WEB2API.GetSingleNode(LegalEntitiesNode, "@numberofproperties");
                             // When the attribute is absent, NumberOfProperties keeps its default
                             // value.
                             if (!string.IsNullOrEmpty(NoOfProps))
                                 LegalEntity.NumberOfProperties = Convert.ToInt32(NoOfProps);

                             LegalEntities.Add(LegalEntity);
                         }
                     }
                 }

             }
         }
         catch (Exception ex)
         {

             SdlDB.APIWriteLog(-1, ex, SdlDB.LogType.Booking_Com);

             pMessage = "Error getting Legal Entities:";
             pMessage = pMessage + retrieveErrorMessage(ex.Message);

         }

         return LegalEntities;

     }

     /// <summary>
     /// pDetails is passed by ref because its ChannelProperty may be replaced by one built from the
     /// venue. Returns true when the venue cannot be loaded, logging that case, or when it is not
     /// authorised, so such venues count as nothing to upload.
     /// </summary>
     public static bool BDCHotel(ref SdlDB.BDCUploadStruct pDetails, out string pMessage)
     {
         pMessage = string.Empty;

         try
         {

             var Venue = SdlVenues.getVenue(pDetails.VenueID);
             if (Venue == null || !Venue.BookingComCAPIAuthorised)
             {

                 if (Venue==null)
                     SdlDB.WriteLog("Error loading venue for Content API Upload"  ,pDetails.VenueID, SdlDB.LogType.Booking_Com,false);

                 return true;
             }

             int ChannelPropertyID = -1;
             // A ChannelPropertyID of -1 stands for no stored property. It is passed as such to
             // GetPolicySetups and decides below whether a property is built from the venue.
             if (pDetails.ChannelProperty != null && pDetails.ChannelProperty.ChannelPropertyID > 0)
             {
                 ChannelPropertyID = pDetails.ChannelProperty.ChannelPropertyID;
             }

             var PolicySetup = SdlRoomType.GetPolicySetups(pDetails.VenueID,ChannelPropertyID);
             // Only policies with a non-empty CancelChargeBefore are kept. The requirement check
             // and the upload both see just this filtered list.
             PolicySetup = PolicySetup.Where(R => !string.IsNullOrEmpty(R.CancelChargeBefore)).ToList();

             if(ChannelPropertyID <= 0)
             {
                 // The property built from the venue's data replaces pDetails.ChannelProperty, so
                 // the caller sees it through the ref parameter. Its channel is then set
                 // explicitly.
                 pDetails.ChannelProperty = new ChannelProperty();
                 ChannelProperty.ConvertVenueToChannelProp(Venue, ref pDetails.ChannelProperty);
                 pDetails.ChannelProperty.ChannelID = (int)SdlChannel.Channels.Booking_Com;
             }

             // CheckMinREQD fills pMessage. A false result stops the upload before anything is
             // sent.
             if (!CheckMinREQD(pDetails.ChannelProperty, PolicySetup, out pMessage))
                 return false;

             return CreateUpdateProperty(Venue,ref pDetails.ChannelProperty,pDetails.GeneralFirstname,pDetails.GeneralLastname,pDetails.PaymentTypes,PolicySetup,out pMessage);

         
         }
         catch (Exception ex)
         {
             // The raw exception message is returned to the caller, and the exception is logged
             // against the venue ID.
             pMessage = ex.Message;
             SdlDB.WriteLog(ex, pDetails.VenueID, SdlDB.LogType.Booking_Com);
         }
         return false;

     }


    }

}
