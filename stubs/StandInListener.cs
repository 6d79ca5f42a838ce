// STAND-IN support: the HTTP listener that the stand-in servers (the registration server and the
// bug tracker) share. Each is compiled with this file and only says how it answers a request.
using System;
using System.Net;
using System.Threading;

namespace GarreTor.Stubs
{
    public abstract class StandInListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Listens on the prefix and answers each request on a background thread.
        /// </summary>
        protected StandInListener(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        protected abstract void Respond(HttpListenerContext context);

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Respond(context);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
