// Stand-in placeholder for BookingCom (to be written).
using System.Net;

namespace StandIns
{
    public class BookingComStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
