using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

using GarreTor.Explorer.Framework.Configuration;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// An error report for the bug tracker: Submit posts its fields as a form to the tracker's
    /// address and returns the tracker's answer.
    /// </summary>
    public class BugReport
    {
        private readonly string _url;
        private readonly string _user;
        private string _description;
        private string _version;

        public BugReport(string url, string user)
        {
            _url = url;
            _user = user;
            ExtraInformation = string.Empty;
        }

        public string Project { get; set; }

        public string Area { get; set; }

        public string Email { get; set; }

        public bool ForceNewBug { get; set; }

        /// <summary>
        /// The message the tracker answers with.
        /// </summary>
        public string DefaultMsg { get; set; }

        public string ExtraInformation { get; set; }

        /// <summary>
        /// The report's title names the exception and where it was thrown.
        /// </summary>
        public void SetException(Exception ex, string version)
        {
            var site = ex.TargetSite == null ? string.Empty : " in " + ex.TargetSite.DeclaringType + "." + ex.TargetSite.Name;
            _description = ex.GetType().FullName + site + ": " + ex.Message;
            _version = version;
        }

        public void AppendAssemblyList()
        {
            var list = new StringBuilder(Environment.NewLine + "---- Loaded assemblies ----" + Environment.NewLine);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                list.AppendLine(assembly.FullName);
            ExtraInformation += list.ToString();
        }

        /// <summary>
        /// Appends the application settings and the project as XML; either may be missing when the
        /// error came before they were loaded.
        /// </summary>
        public void AppendConfigInformation(ApplicationSettings settings, GarreTor3Project project)
        {
            ExtraInformation += Environment.NewLine + "---- Application settings ----" + Environment.NewLine + ToXml(settings) +
                                Environment.NewLine + "---- Project ----" + Environment.NewLine + ToXml(project);
        }

        public string Submit()
        {
            var fields = new NameValueCollection
            {
                { "User", _user },
                { "Project", Project },
                { "Area", Area },
                { "Description", _description },
                { "Version", _version },
                { "ExtraInformation", ExtraInformation },
                { "Email", Email },
                { "ForceNewBug", ForceNewBug.ToString() },
                { "DefaultMsg", DefaultMsg }
            };
            using (var client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(_url, "POST", fields));
            }
        }

        private static string ToXml(object value)
        {
            if (value == null)
                return "(not loaded)";
            try
            {
                var text = new StringWriter();
                new XmlSerializer(value.GetType()).Serialize(text, value);
                return text.ToString();
            }
            catch (Exception ex)
            {
                return "(not readable: " + ex.Message + ")";
            }
        }
    }
}
