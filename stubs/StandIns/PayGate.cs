// Stand-in placeholder for PayGate (to be written).
using System.Net;

namespace StandIns
{
    public class PayGateStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
