// Stand-in placeholder for Epay (to be written).
using System.Net;

namespace StandIns
{
    public class EpayStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
