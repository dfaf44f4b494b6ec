// CRS data layer: channel ids.
namespace SPMS2CRS
{
    public class SdlChannel
    {
        /// <summary>
        /// Both members share one value, so comparisons and casts cannot tell them apart.
        /// </summary>
        public enum Channels { Booking_Com = (int)SdlDB.ChannelID.BookingCom, BookingCom_NEW = (int)SdlDB.ChannelID.BookingCom }
    }
}
