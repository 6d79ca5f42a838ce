// STAND-IN: the maker's registration server is not part of this code. This stand-in is a small
// HTTP listener that holds no licences, so it refuses every request: a request without a key gets
// status 400, a request with a key gets "error:1" (licence not found).
// Start: GarreTor.RegistrationServer.exe <prefix>, e.g. http://127.0.0.1:18731/garretor/
using System;
using System.Net;
using System.Text;
using System.Threading;
using GarreTor.Stubs;

namespace GarreTor.RegistrationServer
{
    public class RegistrationServer : StandInListener
    {
        public RegistrationServer(string prefix) : base(prefix)
        {
        }

        protected override void Respond(HttpListenerContext context)
        {
            string key = context.Request.QueryString["key"];
            if (string.IsNullOrEmpty(key))
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }
            byte[] body = Encoding.ASCII.GetBytes("error:1");
            context.Response.ContentType = "text/plain";
            context.Response.Close(body, false);
        }

        public static void Main(string[] args)
        {
            using (new RegistrationServer(args[0]))
            {
                Console.WriteLine("Registration server stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
