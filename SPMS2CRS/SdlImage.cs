// CRS data layer: a venue's gallery images (table GalleryImage).
using System.Collections.Generic;

namespace SPMS2CRS
{
    public class SdlImage
    {
        public class GalleryImage { public int BDCTagID, ImageID; public bool IsMain; }

        public static List<GalleryImage> LoadGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            return SdlDB.Load<GalleryImage>("SELECT * FROM GalleryImage WHERE VenueID = @p0", pVenueID);
        }
    }
}
