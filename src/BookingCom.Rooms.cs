/*
 * Synchronises a venue's room types with Booking.com by sending OTA inventory notification XML and
 * reading back the rooms the channel holds. BDCRooms drives the upload: it loads and filters the
 * shared mWebRoomTypes array, validates it, optionally refreshes hotel photos, then calls
 * createUpdateRooms. After that it re-reads the remote rooms and deactivates any that match no
 * local room type. validateRoomInfo, createUpdateRooms and the unmapped-room check all read
 * mWebRoomTypes, and createUpdateRooms may reload it, so the field must be loaded first and the
 * steps run in order. The DeactivateBDCRooms overloads reuse GetBookingComRooms and
 * DeactivateRooms to switch off every remote room of a hotel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using SPMS2CRS;

namespace WEB2API
{
    public partial class BookingCom
    {
        #region METDHODS

        /// <summary>
        /// Uploads the specified venue rooms
        /// </summary>
        /// <param name="pDetails">A <see cref="SdlDB.BDCUploadStruct" /> containing the upload details of the venue.</param>
        /// <param name="pMessage">An empty <see cref="string" /> to be assigned.</param>
        /// <returns>A <see cref="bool" /> value.</returns>
        public static bool BDCRooms(SdlDB.BDCUploadStruct pDetails, ref string pMessage)
        {
            #region VARIABLE DECLARATION

            SdlVenues.APIVenue pVenue;
            string pHotelCode;
            List<BookingComRooms> pExistingRooms;
            #endregion

            try
            {
                // The venue is needed for the authorisation flag, its default venue type, and
                // every later web request.
                pVenue = SdlVenues.getAPIVenue(pDetails.VenueID);
                if (!pVenue.BookingComCAPIAuthorised)
                {
                    return true;
                }

                //ensure that we load Room Types linked to this channel property & OTA code
                int pChannelPropertyID = pDetails.ChannelProperty == null ? -1 : pDetails.ChannelProperty.ChannelPropertyID;
                pHotelCode = pDetails.ChannelProperty == null ? string.Empty : pDetails.ChannelProperty.HotelCode;
                // The channel property's venue type wins when a property with a positive ID is
                // set; otherwise the venue's own type is used for the kitchen check in validation.
                string pVenueType = pChannelPropertyID > 0 ? pDetails.ChannelProperty.VenueType : pVenue.VenueType;

                // mWebRoomTypes is shared with validateRoomInfo and createUpdateRooms. It must
                // hold only this channel property's room types before either runs.
                mWebRoomTypes = SdlRoomType.LoadAll(pDetails.VenueID, (int)SdlDB.ChannelID.BookingCom);
                mWebRoomTypes = mWebRoomTypes == null ? mWebRoomTypes : mWebRoomTypes.Where(W => W.ChannelPropertyID == pChannelPropertyID).ToArray();
                if (mWebRoomTypes != null && mWebRoomTypes.Length > 0)
                {
                    // With a known hotel code, every room type still lacking one is stamped with
                    // it. Without one, the code is borrowed from the first room type that has it.
                    if (!string.IsNullOrEmpty(pHotelCode))
                    {
                        //ensure all room types are linked to this channel property
                        for (int i = 0; i < mWebRoomTypes.Length; i++)
                        {
                            if (string.IsNullOrEmpty(mWebRoomTypes[i].BookingComHotelCode))
                            {
                                SdlRoomType.SetHotelCode(pDetails.VenueID, pDetails.ChannelProperty.HotelCode, SdlReservation.SyncType.BookingCom, mWebRoomTypes[i].ProductTypeID);
                            }
                        }
                        //reload roomtypes
                        mWebRoomTypes = SdlRoomType.LoadAll(pDetails.VenueID, (int)SdlDB.ChannelID.BookingCom);
                        mWebRoomTypes = mWebRoomTypes == null ? mWebRoomTypes : mWebRoomTypes.Where(W => W.ChannelPropertyID == pChannelPropertyID).ToArray();
                    }
                    else
                    {
                        for (int i = 0; i < mWebRoomTypes.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(mWebRoomTypes[i].BookingComHotelCode))
                            {
                                pHotelCode = mWebRoomTypes[i].BookingComHotelCode;
                                break;
                            }
                        }
                    }
                }

                // The hotel code may still be empty here if no channel property was given and no
                // room type carried a code; every request below needs it.
                if (string.IsNullOrEmpty(pHotelCode))
                {
                    pMessage = "Booking.Com Hotelcode not specified";
                    return false;
                }

                // pMessage is passed through as is, and validateRoomInfo appends to it. Text
                // already in pMessage on entry therefore makes validation fail.
                if (!validateRoomInfo(pVenueType, ref pMessage))
                {
                    return false;
                }

                //create/update hotel photos
                if ((mWebRoomTypes != null && mWebRoomTypes.Any(type => !SdlDB.ListIsNullOrEmpty(type.ImagesLoaded))) && !BDCHotel(ref pDetails, out pMessage))
                {
                    return false;
                }

                // The remote room list is fetched only when some room type already has a
                // Booking.com room code. Otherwise createUpdateRooms receives an empty list and
                // treats every room as new.
                pExistingRooms = new List<BookingComRooms>();
                if ((mWebRoomTypes != null && mWebRoomTypes.Any(type => !string.IsNullOrEmpty(type.BookingComRoomCode))) && !GetBookingComRooms(ref pExistingRooms, pVenue, pHotelCode, out pMessage))
                {
                    return false;
                }

                // If createUpdateRooms returns false, control falls through to the final return
                // false, keeping the message it set.
                if (createUpdateRooms(pVenue, pExistingRooms, pHotelCode, ref pMessage))
                {
                    // The remote rooms are fetched again so the list includes rooms created by the
                    // request just sent. GetBookingComRooms replaces the list through the ref
                    // parameter.
                    if (!GetBookingComRooms(ref pExistingRooms, pVenue, pHotelCode, out pMessage))
                    {
                        return false;
                    }

                    // An empty list right after a successful upload is reported as a failure,
                    // because at least the uploaded rooms should now exist.
                    if (pExistingRooms == null || pExistingRooms.Count <= 0)
                    {
                        pMessage = "Error uploading room infos to Booking.Com.\n" + mContactSupport;
                        return false;
                    }
                    #region PROCESS UNMAPPED ROOMS
                    //Unmapped room check. Deactivate any room not linked yet to BookingCom
                    foreach (BookingComRooms room in pExistingRooms)
                    {
                        bool pRoomFound = false;
                        foreach (SdlRoomType type in mWebRoomTypes)
                        {
                            if (type.BookingComRoomCode == room.RoomCode)
                            {
                                pRoomFound = true;
                                break;
                            }
                            else if (type.ProductTypeName == room.RoomName)
                            {
                                pRoomFound = true;
                                break;
                            }
                        }
                        if (!pRoomFound)
                        {
                            //deactivate.
                            if (!DeactivateRooms(pVenue, room.RoomCode, pHotelCode, out pMessage))
                            {
                                return false;
                            }
                        }
                    }
                    #endregion
                    return true;
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pDetails.VenueID, ex, SdlDB.LogType.Warning);
                pMessage = "Error creating/updating rooms on Booking.Com.\n";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
            }
            // Reached after an exception, or when createUpdateRooms reports failure.
            return false;
        }

        /// <summary>
        /// Validates rooms
        /// </summary>
        /// <param name="pMessage">An empty <see cref="string" /> to be assigned.</param>
        /// <returns>A <see cref="bool" /> value.</returns>
        private static bool validateRoomInfo(string pVenueType, ref string pMessage)
        {
            // Despite its name, this flag means at least one error has already been written. Each
            // later error is then preceded by a newline.
            bool pFirstError = false;

            if (mWebRoomTypes != null && mWebRoomTypes.Length > 0)
            {
                foreach (var pRoomType in mWebRoomTypes)
                {
                    //ensure room type max pax is up to date with condition
                    if (pRoomType.MaxPax <= 0)
                    {
                        if (pFirstError)
                        {
                            pMessage = pMessage + "\n";
                        }
                        pMessage = pMessage + "MaxPax not Setup for room type " + pRoomType.ProductTypeName;
                        pFirstError = true;
                    }

                    if (pRoomType.BookingComRoomTypeID <= 0)
                    {
                        if (pFirstError)
                        {
                            pMessage = pMessage + "\n";
                        }
                        pMessage = pMessage + "Booking.Com RoomType not Setup for room type " + pRoomType.ProductTypeName;
                        pFirstError = true;
                    }

                    //if image(s) is loaded, ensure that a description tag is linked to the image
                    if (!SdlDB.ListIsNullOrEmpty(pRoomType.ImagesLoaded))
                    {
                        // The image tag IDs are loaded once per room type that has images.
                        // ImagesLoaded holds image numbers 1 to 4, and each number present needs a
                        // positive tag ID for the matching slot.
                        SdlRoomType.BDCImageTags pImageTagIDs = SdlRoomType.GetBookingComImageTagIDs(pRoomType.VenueID, pRoomType.ProductTypeID);

                        if (pRoomType.ImagesLoaded.Contains(1) && pImageTagIDs.Image1TagID <= 0)
                        {
                            if (pFirstError)
                            {
                                pMessage = pMessage + "\n";
                            }
                            pMessage = pMessage + "Booking.Com Image 1 description not specified for room type " + pRoomType.ProductTypeName;
                            pFirstError = true;
                        }
                        if (pRoomType.ImagesLoaded.Contains(2) && pImageTagIDs.Image2TagID <= 0)
                        {
                            if (pFirstError)
                            {
                                pMessage = pMessage + "\n";
                            }
                            pMessage = pMessage + "Booking.Com Image 2 description not specified for room type " + pRoomType.ProductTypeName;
                            pFirstError = true;
                        }
                        if (pRoomType.ImagesLoaded.Contains(3) && pImageTagIDs.Image3TagID <= 0)
                        {
                            if (pFirstError)
                            {
                                pMessage = pMessage + "\n";
                            }
                            pMessage = pMessage + "Booking.Com Image 3 description not specified for room type " + pRoomType.ProductTypeName;
                            pFirstError = true;
                        }
                        if (pRoomType.ImagesLoaded.Contains(4) && pImageTagIDs.Image4TagID <= 0)
                        {
                            if (pFirstError)
                            {
                                pMessage = pMessage + "\n";
                            }
                            pMessage = pMessage + "Booking.Com Image 4 description not specified for room type " + pRoomType.ProductTypeName;
                            pFirstError = true;
                        }
                    }
                    
                    //if kitchenette is not included, ensure that one of the amenities is kichen / Or equipped kitchenette
                    if (!pRoomType.Facilities.Any(f=>f.BookingComFacilityID == 59 || f.BookingComFacilityID == 61)
                        && kichenetteEnforced(pVenueType))
                    {
                        if (pFirstError)
                        {
                            pMessage = pMessage + "\n";
                        }
                        pMessage = pMessage + "Room amenities Kitchen or kichenette is mandatory when Booking.com property type '"+ pVenueType +"' is selected";
                        pFirstError = true;
                    }
                }

                // The closing advice is appended only when at least one error was recorded.
                if (!String.IsNullOrEmpty(pMessage))
                {
                    pMessage = pMessage + "\n\n Please change settings and and try again";
                }
            }
            else
            {
                // A null or empty room type list is itself an error, so the method returns false.
                pMessage = "Error loading room types" + mContactSupport;
            }
            return String.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Builds one OTA_HotelInvNotifRQ holding a SellableProduct for each room type in
        /// mWebRoomTypes, and posts it to the room URL. The method returns true only when the
        /// response text contains "success", case-insensitive. When new rooms were inserted, the
        /// room codes Booking.com assigned are stored through GetRoomCodes. mWebRoomTypes is then
        /// reloaded so later steps see those codes. The pMessage value passed in is discarded at
        /// the start.
        /// </summary>
        private static bool createUpdateRooms(SdlVenues.APIVenue pVenue, List<BookingComRooms> pExistingRooms, string pHotelCode, ref string pMessage)
        {
            pMessage = string.Empty;
            string pXMLResult = string.Empty;
            bool pAtLeastOneInsert = false;
            try
            {
                // The request's Target attribute is "Test" when the current request URL contains
                // certain development host names, and "Production" otherwise.
                string pHostName = HttpContext.Current.Request.Url.AbsoluteUri;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(@"<OTA_HotelInvNotifRQ xmlns=""http://www.opentravel.org/OTA/2003/05"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" ");
                sb.Append("xsi:schemaLocation=\"http://www.opentravel.org/2014B/OTA_HotelInvNotifRQ.xsd\" " +
                    "version=\"6.000\" id=\"OTA2014B\" TransactionIdentifier=\"5\" Target=" +
                    (pHostName.ToLower().Contains("crsdev") || pHostName.ToLower().Contains("crsdebug") || pHostName.ToLower().Contains("localhost:51513") ? "\"Test\"" : "\"Production\"") + ">");
                // pHotelCode is written into the attribute as is, with no escaping.
                sb.Append("<SellableProducts HotelCode=\"" + pHotelCode + "\">");

                foreach (SdlRoomType type in mWebRoomTypes)
                {
                    bool pInsert = false;
                    BookingComRooms pBookingComRoom = default(BookingComRooms);
                    //check if room exists 
                    if (!string.IsNullOrEmpty(type.BookingComRoomCode) && type.BookingComRoomCode.Trim() != "?")
                    {
                        //try tro bind to room rate code first
                        pBookingComRoom = RoomExistOnBookingCom(pExistingRooms, type.BookingComRoomCode, true);
                    }

                    // A room code that is not among the remote rooms is still used, so that room
                    // type is sent as an update rather than an insert. The assignment changes only
                    // this local value, not the list.
                    if (string.IsNullOrEmpty(pBookingComRoom.RoomCode) && !string.IsNullOrEmpty(type.BookingComRoomCode) && type.BookingComRoomCode.Trim() != "?")
                    {
                        pBookingComRoom.RoomCode = type.BookingComRoomCode;
                    }
                    // A room type with no usable code is inserted. Inserts are skipped for room
                    // types with no rooms to sell, so a disabled room is never created remotely.
                    pInsert = string.IsNullOrEmpty(pBookingComRoom.RoomCode);
                    if (pInsert)
                    {
                        //no need to insert rooms that are not being sold (disabled)
                        if (!(type.RoomCount > 0))
                        {
                            continue;
                        }
                        pAtLeastOneInsert = true;
                    }
                    //now create/amend the actual room ! 
                    if (pInsert)
                    {
                        sb.Append("<SellableProduct InvStatusType=\"Initial\">");
                    }
                    else
                    {
                        // An existing room with RoomCount 0 gets a Deactivated element with an
                        // empty GuestRoom. The element is closed right there, so the RoomCount
                        // block below adds nothing for it.
                        if (type.RoomCount > 0)
                        {
                            sb.Append("<SellableProduct InvNotifType=\"Overlay\" InvStatusType=\"Active\" InvCode=\"" + type.BookingComRoomCode + "\">");
                        }
                        else
                        {
                            sb.Append("<SellableProduct InvNotifType=\"Overlay\" InvStatusType=\"Deactivated\" InvCode=\"" + type.BookingComRoomCode + "\">");
                            sb.Append("<GuestRoom /></SellableProduct>");
                        }
                    }
                    //if room count is greater than dont send any further xml
                    if (type.RoomCount > 0)
                    {
                        sb.Append("<GuestRoom>");
                        sb.Append("<Occupancy MaxOccupancy=\"" + type.MaxPax + "\"/>");
                        // RoomID, the local room type ID, is sent only on insert, so the response
                        // can tie each new Booking.com room code back to the local room.
                        // NonSmoking is the inverse of the Smoking flag.
                        sb.Append("<Room" + (pInsert ? " RoomID=\"" + type.RoomTypeID + "\"" : string.Empty) + " RoomType=\"" + type.BookingComRoomTypeID + "\""
                            + " NonSmoking=\"" + booleantoBinary(!type.Smoking)
                            + "\" SizeMeasurement=\"" + type.FloorSize.ToString()
                            + "\" SizeMeasurementUnit=\"sqm\"/>");
                        // The Amenities element is opened only when it will have content. That
                        // means at least one facility with a positive Booking.com ID, or, for room
                        // types that cannot use sub-rooms, at least one bed setup whose
                        // description maps to a bed amenity code.
                        if (((!SdlDB.ListIsNullOrEmpty(type.Facilities) && type.Facilities.Any(fac => fac.BookingComFacilityID > 0))
                            || (!canUploadBedSetups(type.BookingComRoomTypeID) && !SdlDB.ListIsNullOrEmpty(type.BedSetups) && type.BedSetups.Any(bed => !string.IsNullOrEmpty(getBedAmenityCodes(bed.Description, false))))
                               ))
                        {
                            #region AMENITIES
                            sb.Append("<Amenities>");

                            #region GENERAL AMENITIES
                            
                            if (!SdlDB.ListIsNullOrEmpty(type.Facilities))
                            {
                                foreach (SdlRoomType.RoomTypeFacility pRoomTypeFacility in type.Facilities)
                                {
                                    if (pRoomTypeFacility.BookingComFacilityID > 0)
                                    {
                                        bool pHasLink = false;
                                        // The facility IDs listed here are sent with an extra
                                        // Value attribute of 3. All other facilities are sent with
                                        // only their code.
                                        if (pRoomTypeFacility.BookingComFacilityID == 63
                                            || pRoomTypeFacility.BookingComFacilityID == 69
                                            || pRoomTypeFacility.BookingComFacilityID == 5102
                                            || pRoomTypeFacility.BookingComFacilityID == 5104
                                            || pRoomTypeFacility.BookingComFacilityID == 5124
                                            || pRoomTypeFacility.BookingComFacilityID == 5105
                                            || pRoomTypeFacility.BookingComFacilityID == 5106
                                            || pRoomTypeFacility.BookingComFacilityID == 5107
                                            || pRoomTypeFacility.BookingComFacilityID == 5127
                                            || pRoomTypeFacility.BookingComFacilityID == 254
                                            || pRoomTypeFacility.BookingComFacilityID == 262
                                            || pRoomTypeFacility.BookingComFacilityID == 234)
                                        {
                                            pHasLink = true;
                                        }
                                        sb.Append("<Amenity AmenityCode=\"" + pRoomTypeFacility.BookingComFacilityID + "\"" + (pHasLink ? " Value=\"3\"" : string.Empty) + " />");
                                    }
                                }
                            }
                            #endregion
                            #region BED SETUP
                            // Room types that cannot use sub-rooms report their beds as room-level
                            // amenities, with the quantity in both the Quantity and Value
                            // attributes. Sub-room-capable types send beds under TPA_Extensions
                            // below instead, so beds never appear in both places.
                            if (!canUploadBedSetups(type.BookingComRoomTypeID) && !SdlDB.ListIsNullOrEmpty(type.BedSetups))
                            {
                                if (type.BedSetups.Any(bed => !string.IsNullOrEmpty(getBedAmenityCodes(bed.Description, false))))
                                {
                                    //AMENITY DETAIL FOR BEDROOMS

                                    for (int pCount = 0; pCount < type.BedSetups.Count; pCount++)
                                    {
                                        string pAmenity = getBedAmenityCodes(type.BedSetups[pCount].Description, false);
                                        if (!string.IsNullOrEmpty(pAmenity))
                                        {
                                            sb.Append("<Amenity AmenityCode=\"" + pAmenity + "\" Quantity=\"" + type.BedSetups[pCount].Quantity + "\" Value=\"" + type.BedSetups[pCount].Quantity + "\"/>");
                                        }
                                    }
                                }
                            }
                            #endregion
                            sb.Append("</Amenities>");
                            #endregion
                        }

                        sb.Append("<Description>");
                        // Only the room name is XML-escaped here. The other values written into
                        // the document are inserted as they are.
                        sb.Append("<Text>" + System.Security.SecurityElement.Escape(type.BookingComName) + "</Text>");

                        if (type.ImagesLoaded != null && type.ImagesLoaded.Count > 0)
                        {
                            // Image URLs point to the image service of the same environment.
                            // Development hosts use the development base address, and everything
                            // else uses the production one.
                            string pHost = "https://services.crs.example";
                            if (pHostName.ToLower().Contains("crsdev") || pHostName.ToLower().Contains("crsdebug"))
                            {
                                pHost = "http://crs-dev.example";
                            }

                            SdlRoomType.BDCImageTags pImageTagIDs = SdlRoomType.GetBookingComImageTagIDs(type.VenueID, type.ProductTypeID);
                            //Load any room Images
                            foreach (int pImageID in type.ImagesLoaded)
                            {
                                int pImageTagID = -1;
                                // Image numbers outside 1 to 4 keep a tag ID of -1, so they are
                                // skipped like images without a description tag.
                                switch (pImageID)
                                {
                                    case 1:
                                        pImageTagID = pImageTagIDs.Image1TagID;
                                        break;
                                    case 2:
                                        pImageTagID = pImageTagIDs.Image2TagID;
                                        break;
                                    case 3:
                                        pImageTagID = pImageTagIDs.Image3TagID;
                                        break;
                                    case 4:
                                        pImageTagID = pImageTagIDs.Image4TagID;
                                        break;
                                }

                                if (pImageTagID > 0)
                                {
                                    // The ampersands are written as &amp; because the URL sits
                                    // inside XML element text.
                                    sb.Append("<Image>" + pHost + "/ImageRQ/ImageRQ.asmx/GetImage?VenueID=" + pVenue.VenueID + "&amp;RoomID=" +
                                    type.ProductTypeID + "&amp;ImageID=" + pImageID + "</Image>");
                                }
                            }
                        }
                        sb.Append("</Description>");

                        if (canUploadBedSetups(type.BookingComRoomTypeID) && !SdlDB.ListIsNullOrEmpty(type.BedSetups))
                        {
                            sb.Append("<TPA_Extensions>");
                            sb.Append("<SubRooms>");
                            // One SubRoom is written for each bed setup entry. A bathroom entry
                            // sends only its quantity as Number. Any other entry gets MaxGuests
                            // and bed amenities summed over all entries sharing its SubRoomNo. For
                            // example, entries for sub-room 1 with quantity 2 × pax 1 and quantity
                            // 1 × pax 2 each produce MaxGuests 4.
                            for (int i = 0; i < type.BedSetups.Count; i++)
                            {
                                sb.Append("<SubRoom RoomType=\"" + type.BedSetups[i].SubRoomType + "\"");
                                if (type.BedSetups[i].SubRoomType == "Bathroom")
                                {
                                    //just use count for baths
                                    sb.Append(" Number=\"" + type.BedSetups[i].Quantity + "\">");
                                }
                                else
                                {
                                    int pMaxGuests = 0;

                                    for (int j = 0; j < type.BedSetups.Count; j++)
                                    {
                                        if (type.BedSetups[i].SubRoomNo == type.BedSetups[j].SubRoomNo)
                                        {
                                            pMaxGuests = pMaxGuests + (type.BedSetups[j].Quantity * type.BedSetups[j].Pax);
                                        }
                                    }
                                    sb.Append(" MaxGuests=\"" + pMaxGuests + "\"");
                                    sb.Append(" PrivateBathroom=\"" + booleantoBinary(type.BedSetups[i].PrivateBathroom) + "\">");

                                    #region BEDROOM AMENITIES
                                    // The bedroom Amenities element is written only when an entry
                                    // in the same sub-room has a description that maps to a bed
                                    // amenity code, so an empty element is never sent.
                                    if (type.BedSetups.Any(Bed => type.BedSetups[i].SubRoomNo == Bed.SubRoomNo && !string.IsNullOrEmpty(Bed.Description) && !string.IsNullOrEmpty(getBedAmenityCodes(Bed.Description, false))))
                                    {
                                        //AMENITY DETAIL FOR BEDROOMS
                                        sb.Append("<Amenities>");
                                        for (int l = 0; l < type.BedSetups.Count; l++)
                                        {
                                            if (type.BedSetups[i].SubRoomNo == type.BedSetups[l].SubRoomNo)
                                            {
                                                string pAmenity = getBedAmenityCodes(type.BedSetups[l].Description, false);
                                                if (!string.IsNullOrEmpty(pAmenity))
                                                {
                                                    sb.Append("<Amenity AmenityCode=\"" + pAmenity + "\" Value=\"" + type.BedSetups[l].Quantity + "\"/>");
                                                }
                                            }
                                        }
                                        sb.Append("</Amenities>");
                                    }
                                    #endregion
                                }
                                sb.Append("</SubRoom>");
                            }
                            sb.Append("</SubRooms>");
                            sb.Append("</TPA_Extensions>");
                        }
                        sb.Append("</GuestRoom></SellableProduct>");
                    }
                }
                sb.Append("</SellableProducts></OTA_HotelInvNotifRQ>");

                // The whole batch goes out in a single request, so one rejected room type fails
                // the upload for all of them.
                pXMLResult = WEB2API.doWebRequest(pVenue, pHotelCode, sb.ToString(), (int)SdlDB.ChannelID.BookingCom, mRoomURL);

                if (!string.IsNullOrEmpty(pXMLResult) && pXMLResult.ToLower().Contains("success"))
                {
                    // GetRoomCodes reads the new room codes from the response and stores them.
                    // When it fails, false is returned explicitly, because the return at the end
                    // would still report success from the response text.
                    if (pAtLeastOneInsert)
                    {
                        if (!GetRoomCodes(pVenue.VenueID, pXMLResult, ref pMessage))
                        {
                            return false;
                        }
                        // The channel property ID is taken from the first room type before the
                        // reload. The reloaded array is filtered the same way BDCRooms filtered
                        // it, keeping the shared field scoped to the same property.
                        int pChannelPropertyID = mWebRoomTypes[0].ChannelPropertyID;
                        mWebRoomTypes = SdlRoomType.LoadAll(pVenue.VenueID, (int)SdlDB.ChannelID.BookingCom);
                        mWebRoomTypes = mWebRoomTypes?.Where(W => W.ChannelPropertyID == pChannelPropertyID).ToArray();
                    }
                }
                else
                {
                    // Falls back to the generic support text when no error message can be pulled
                    // from the response, including when the response is empty.
                    var pError = retrieveErrorMessage(pXMLResult);
                    if (string.IsNullOrEmpty(pError))
                    {
                        pError = mContactSupport;
                    }
                    pMessage = "Error creating/updating rooms on Booking.Com.\n" + pError;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged as a warning. The method then returns false, unless a
                // success response had already been received before the exception.
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.Warning);
                pMessage = "Error creating/updating rooms on Booking.Com.\n";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
            }
            return !string.IsNullOrEmpty(pXMLResult) ? pXMLResult.ToLower().Contains("success") : false;
        }

        /// <summary>
        /// Indicates whether this room can use the subroom(bedsetup) functionality
        /// </summary>
        private static bool canUploadBedSetups(int bookingComRoomTypeID)
        {
            switch (bookingComRoomTypeID)
            {
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Apartment:
                    return true;

                case (int)SdlRoomType.BookingCom.RoomTypeNames.Suite:
                    return true;

                case (int)SdlRoomType.BookingCom.RoomTypeNames.Bungalow:
                    return true;

                case (int)SdlRoomType.BookingCom.RoomTypeNames.Chalet:
                    return true;

                case (int)SdlRoomType.BookingCom.RoomTypeNames.Holiday_Home:
                    return true;

                case (int)SdlRoomType.BookingCom.RoomTypeNames.Villa:
                    return true;

                case (int)SdlRoomType.BookingCom.RoomTypeNames.Mobile_Home:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true for the Apartment, Holiday_Home, Mobile_Home, Villa and Chalet room types,
        /// and false for any other ID.
        /// </summary>
        private static bool kichenetteEnforced(int bookingComRoomTypeID)
        {
            switch (bookingComRoomTypeID)
            {
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Apartment:
                    return true;
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Holiday_Home:
                    return true;
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Mobile_Home:
                    return true;
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Villa:
                    return true;
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Chalet:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a Booking.com room type ID to its display name, and returns an empty string for any
        /// ID not listed.
        /// </summary>
        private static string getBDCRoomTypeName(int pBookingComID)
        {
            switch (pBookingComID)
            {
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Apartment:
                    return "Apartment";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Suite:
                    return "Suite";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Single:
                    return "Single";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Double:
                    return "Double";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Triple:
                    return "Triple";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Quadruple:
                    return "Quadruple";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Twin:
                    return "Twin";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Bungalow:
                    return "Bungalow";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Chalet:
                    return "Chalet";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Holiday_Home:
                    return "Holiday home";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Tent:
                    return "Tent";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Mobile_Home:
                    return "Mobile home";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Villa:
                    return "Villa";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Family:
                    return "Family";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Dormitory_Room:
                    return "Dormitory room";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Studio:
                    return "Studio";
                case (int)SdlRoomType.BookingCom.RoomTypeNames.Bed:
                    return "Bed in Dormitory";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Deactivates all rooms of a venue on Booking.Com
        /// </summary>
        /// <param name="pVenueID">A <see cref="int" /> containing the ID of the venue uploading.</param>        
        /// <returns>A <see cref="bool" /> value.</returns>
        public static bool DeactivateBDCRooms(int pVenueID, ref string pMessage)
        {
            SdlVenues.APIVenue pVenue = SdlVenues.getAPIVenue(pVenueID);
            if (!pVenue.BookingComCAPIAuthorised)
            {
                return false;
            }
            var pRooms = SdlRoomType.GetRoomInfos(SdlReservation.SyncType.BookingCom, pVenueID);
            string pHotelCode = string.Empty;
            if (pRooms != null && pRooms.Count > 0)
            {
                for (int i = 0; i < pRooms.Count; i++)
                {
                    if (!string.IsNullOrEmpty(pRooms[i].HotelCode))
                    {
                        pHotelCode = pRooms[i].HotelCode;
                        break;
                    }
                }
            }
            // When no room info has a hotel code, the overload returns false and leaves pMessage
            // unchanged.
            return DeactivateBDCRooms(pVenue, pHotelCode, ref pMessage);
        }

        /// <summary>
        /// Deactivates all rooms of a hotel on Booking.Com
        /// </summary>
        /// <param name="pVenue">The venue uploading.</param>
        /// <param name="pHotelCode">The Booking.Com hotel code.</param>
        /// <returns>A <see cref="bool" /> value.</returns>
        public static bool DeactivateBDCRooms(SdlVenues.APIVenue pVenue, string pHotelCode, ref string pMessage)
        {
            if (string.IsNullOrEmpty(pHotelCode))
            {
                return false;
            }
            List<BookingComRooms> pExistingRooms = null;
            if (!GetBookingComRooms(ref pExistingRooms, pVenue, pHotelCode, out pMessage))
            {
                return false;
            }
            foreach (BookingComRooms room in pExistingRooms)
            {
                if (!DeactivateRooms(pVenue, room.RoomCode, pHotelCode, out pMessage))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends one Overlay notification that marks a single room code as Deactivated. A response
        /// that is empty or contains "error" fails with a message. Otherwise the result depends on
        /// whether the response contains "success", so a response with neither word returns false
        /// with an empty message.
        /// </summary>
        private static bool DeactivateRooms(SdlVenues.APIVenue pVenue, string pRoomCode, string pHotelCode, out string pMessage)
        {
            pMessage = string.Empty;
            string pXMLResult = string.Empty;
            try
            {
                string pHostName = HttpContext.Current.Request.Url.AbsoluteUri;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(@"<OTA_HotelInvNotifRQ xmlns=""http://www.opentravel.org/OTA/2003/05"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" ");
                sb.Append("xsi:schemaLocation=\"http://www.opentravel.org/2014B/OTA_HotelInvNotifRQ.xsd\" version=\"6.000\" id=\"OTA2014B\" TransactionIdentifier=\"5\" Target=" + (pHostName.ToLower().Contains("crsdev") || pHostName.ToLower().Contains("crsdebug") || pHostName.ToLower().Contains("localhost:51513") ? "\"Test\"" : "\"Production\"") + ">");
                sb.Append("<SellableProducts HotelCode=\"" + pHotelCode + "\">");
                sb.Append("<SellableProduct InvNotifType=\"Overlay\"" +
                    " InvStatusType=\"Deactivated\"" +
                    " InvCode=\"" + pRoomCode + "\"><GuestRoom />" +
                    "</SellableProduct>");
                sb.Append("</SellableProducts></OTA_HotelInvNotifRQ>");

                pXMLResult = WEB2API.doWebRequest(pVenue, pHotelCode, sb.ToString(), (int)SdlDB.ChannelID.BookingCom, mRoomURL);

                if (string.IsNullOrEmpty(pXMLResult) || pXMLResult.ToLower().Contains("error"))
                {
                    var pError = retrieveErrorMessage(pXMLResult);
                    if (string.IsNullOrEmpty(pError))
                    {
                        pError = mContactSupport;
                    }
                    pMessage = "Error updating rooms on Booking.Com.\n";
                    pMessage = pMessage + pError;
                    return false;
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.Warning);
                pMessage = "Error updating rooms on Booking.Com.\n";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
            }
            return !string.IsNullOrEmpty(pXMLResult) ? pXMLResult.ToLower().Contains("success") : false;
        }

        /// <summary>
        /// Return a Room which matches the provided string
        /// </summary>
        private static BookingComRooms RoomExistOnBookingCom(List<BookingComRooms> pExistingRooms, string pString, bool pIsRoomCode)
        {
            BookingComRooms pBDCRoom = default(BookingComRooms);
            if (pExistingRooms != null && pExistingRooms.Count > 0)
            {
                if (pIsRoomCode)
                {
                    foreach (BookingComRooms pRoom in pExistingRooms)
                    {
                        if (pRoom.RoomCode == pString)
                        {
                            return pRoom;
                        }
                    }
                }
                else
                {
                    //we are looking for a room name and we need the room code
                    foreach (BookingComRooms pRoom in pExistingRooms)
                    {
                        if (pRoom.RoomName == pString)
                        {
                            return pRoom;
                        }
                    }
                }
            }
            return pBDCRoom;
        }

        /// <summary>
        /// Replaces pExistingRooms with a fresh list before the request, so a failure leaves the
        /// caller with an empty or partial list rather than stale data. The request body is empty.
        /// An empty response returns false with an empty message.
        /// </summary>
        private static bool GetBookingComRooms(ref List<BookingComRooms> pExistingRooms, SdlVenues.APIVenue pVenue, string pHotelCode, out string pMessage)
        {
            string pXMLResult = string.Empty;
            pMessage = string.Empty;
            pExistingRooms = new List<BookingComRooms>();
            try
            {
                pXMLResult = WEB2API.doWebRequest(pVenue, pHotelCode, string.Empty, (int)SdlDB.ChannelID.BookingCom, mGetRoomURL, false);
                if (!string.IsNullOrEmpty(pXMLResult))
                {
                    // A response containing "fault" is treated as an error unless it also contains
                    // "default", which keeps that word from triggering a false match. Any response
                    // containing "error" is always treated as failed.
                    if ((pXMLResult.ToLower().Contains("fault") && !pXMLResult.ToLower().Contains("default")) || pXMLResult.ToLower().Contains("error"))
                    {
                        var pError = retrieveErrorMessage(pXMLResult);
                        if (string.IsNullOrEmpty(pError))
                        {
                            pError = mContactSupport;
                        }
                        pMessage = "Error retrieving rooms from Booking.Com.\n";
                        pMessage = pMessage + pError;
                        return false;
                    }

                    // Each room element becomes one entry, with its id attribute as the room code
                    // and its inner text as the room name. A success response with no room
                    // elements returns true with an empty list.
                    XmlNodeList pXMLNodes = WEB2API.GetNodes(pXMLResult, "room");
                    if (pXMLNodes != null && pXMLNodes.Count > 0)
                    {
                        foreach (XmlNode pNode in pXMLNodes)
                        {
                            BookingComRooms pRoom = default(BookingComRooms);
                            pRoom.RoomCode = WEB2API.GetSingleNode(pNode, "@id");
                            pRoom.RoomName = pNode.InnerText;
                            pExistingRooms.Add(pRoom);
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                SdlDB.APIWriteLog(pVenue.VenueID, ex, SdlDB.LogType.Warning);
                pMessage = "Error retrieving rooms from Booking.Com.\n";
                pMessage = pMessage + retrieveErrorMessage(ex.Message);
            }
            return false;
        }

        #endregion
    }
}
