// Stand-in placeholder for CrsApi (to be written).
using System.Net;

namespace StandIns
{
    public class CrsApiStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
