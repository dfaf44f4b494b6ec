// Stand-in server: one HttpListener on 127.0.0.1 that serves every outside service the WEB2API library calls
// (Booking.com, Agoda, MyAllocator, PayGate PayHOST, ePay query, VCS query, the CRS REST API).
// Run as a program (port and seed file as arguments) or start it in-process: new StandInServer(port).Start().
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    /// <summary>One outside service: answers the requests whose path it knows, keeps its state in memory.</summary>
    public abstract class StandIn
    {
        /// <summary>Answers the request and returns true when the path belongs to this service.</summary>
        public abstract bool Handle(HttpListenerContext pContext, string pPath, string pBody);

        /// <summary>Loads the data that originates at the service (its section of the seed file).</summary>
        public virtual void Seed(JToken pSeed) { }
    }

    public class StandInServer : IDisposable
    {
        public readonly int Port;
        public string BaseURL { get { return "http://127.0.0.1:" + Port; } }

        public readonly BookingComStandIn BookingCom = new BookingComStandIn();
        public readonly AgodaStandIn Agoda = new AgodaStandIn();
        public readonly MyAllocatorStandIn MyAllocator = new MyAllocatorStandIn();
        public readonly PayGateStandIn PayGate = new PayGateStandIn();
        public readonly EpayStandIn Epay = new EpayStandIn();
        public readonly VcsStandIn Vcs = new VcsStandIn();
        public readonly CrsApiStandIn CrsApi = new CrsApiStandIn();

        private readonly HttpListener mListener = new HttpListener();
        private Thread mThread;

        public StandInServer(int pPort)
        {
            Port = pPort;
            mListener.Prefixes.Add(BaseURL + "/");
            BookingCom.BaseURL = BaseURL;
            PayGate.BaseURL = BaseURL;
        }

        private IEnumerable<StandIn> Services
        {
            get { return new StandIn[] { BookingCom, Agoda, MyAllocator, PayGate, Epay, Vcs, CrsApi }; }
        }

        public void Seed(string pSeedFile)
        {
            JObject seed = JObject.Parse(File.ReadAllText(pSeedFile));
            foreach (StandIn service in Services)
                if (seed[service.GetType().Name] != null)
                    service.Seed(seed[service.GetType().Name]);
        }

        public StandInServer Start()
        {
            mListener.Start();
            mThread = new Thread(Listen) { IsBackground = true };
            mThread.Start();
            return this;
        }

        /// <summary>
        /// Requests are served one at a time on this single background thread, so one slow request
        /// holds up all the others, unlike the real services, which each answer on their own.
        /// </summary>
        private void Listen()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try { context = mListener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    string path = context.Request.Url.AbsolutePath;
                    bool handled = false;
                    lock (this)
                        foreach (StandIn service in Services)
                            if (handled = service.Handle(context, path, body))
                                break;
                    if (!handled)
                        Reply(context, "Not found: " + path, "text/plain", 404);
                }
                catch (Exception ex)
                {
                    try { Reply(context, ex.ToString(), "text/plain", 500); } catch (Exception) { }
                }
            }
        }

        public static void Reply(HttpListenerContext pContext, string pText, string pContentType = "text/xml", int pStatus = 200)
        {
            Reply(pContext, Encoding.UTF8.GetBytes(pText ?? string.Empty), pContentType, pStatus);
        }

        public static void Reply(HttpListenerContext pContext, byte[] pData, string pContentType, int pStatus = 200)
        {
            pContext.Response.StatusCode = pStatus;
            pContext.Response.ContentType = pContentType;
            pContext.Response.ContentLength64 = pData.Length;
            pContext.Response.OutputStream.Write(pData, 0, pData.Length);
            pContext.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            if (mListener.IsListening)
                mListener.Stop();
            mListener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18780;
            string seedFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            using (StandInServer server = new StandInServer(port))
            {
                if (File.Exists(seedFile))
                    server.Seed(seedFile);
                server.Start();
                Console.WriteLine("Stand-ins listening on " + server.BaseURL + " (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
