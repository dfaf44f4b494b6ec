// CRS data layer: channel ids.
namespace SPMS2CRS
{
    public class SdlChannel
    {
        public enum Channels { Booking_Com = SdlDB.ChannelID.BookingCom, BookingCom_NEW = SdlDB.ChannelID.BookingCom }
    }
}
