// Stand-in placeholder for MyAllocator (to be written).
using System.Net;

namespace StandIns
{
    public class MyAllocatorStandIn : StandIn
    {
        public string BaseURL;
        public override bool Handle(HttpListenerContext pContext, string pPath, string pBody) { return false; }
    }
}
