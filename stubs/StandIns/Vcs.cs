// Stand-in placeholder for Vcs (to be written).
using System.Net;

namespace StandIns
{
    public class VcsStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
