// Stand-in placeholder for Agoda (to be written).
using System.Net;

namespace StandIns
{
    public class AgodaStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
