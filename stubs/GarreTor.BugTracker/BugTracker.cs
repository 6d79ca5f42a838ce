// STAND-IN: the bug tracker that the Explorer's error report posts to is not part of this code.
// This stand-in is a small HTTP listener that keeps each report it receives (the posted form
// fields) and answers with the report's number and the report's DefaultMsg.
// Start: GarreTor.BugTracker.exe <submit address>, e.g. http://127.0.0.1:18733/bugs/scoutSubmit.asp
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GarreTor.Stubs;

namespace GarreTor.BugTracker
{
    public class BugTracker : StandInListener
    {
        private readonly List<NameValueCollection> _reports = new List<NameValueCollection>();

        /// <summary>
        /// Listens on the folder of the submit address.
        /// </summary>
        public BugTracker(string submitAddress) : base(submitAddress.Substring(0, submitAddress.LastIndexOf('/') + 1))
        {
        }

        public IList<NameValueCollection> Reports
        {
            get { lock (_reports) return _reports.ToArray(); }
        }

        protected override void Respond(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var report = new NameValueCollection();
            foreach (string field in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = field.Split('=');
                report.Add(Unescape(pair[0]), pair.Length > 1 ? Unescape(pair[1]) : string.Empty);
            }
            int number;
            lock (_reports)
            {
                _reports.Add(report);
                number = _reports.Count;
            }
            byte[] answer = Encoding.UTF8.GetBytes("Report " + number + " received. " + report["DefaultMsg"]);
            context.Response.ContentType = "text/plain";
            context.Response.Close(answer, false);
        }

        private static string Unescape(string formText)
        {
            return Uri.UnescapeDataString(formText.Replace('+', ' '));
        }

        public static void Main(string[] args)
        {
            using (var tracker = new BugTracker(args[0]))
            {
                Console.WriteLine("Bug tracker stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
