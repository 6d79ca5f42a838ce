/*
 * Reads the older XML trend layout into Builds, making one TrendBuild per Build element in
 * document order. Module elements only group items and are flattened away, so all items of a build
 * land in one list. Nothing here writes this layout back.
 */
using System;
using System.Globalization;
using System.Xml;

namespace GarreTor.Framework.Models.Trends
{
    /// <summary>
    /// The older XML trend file, whose builds group their items by module:
    /// <code>
    /// &lt;Trends&gt;
    ///   &lt;Build id="..." date="2009-05-01T10:00:00" testsFailed="false"&gt;
    ///     &lt;Module name="..."&gt;
    ///       &lt;Item level="Assembly|Namespace|Class|Method" name="..." SymbolCoverage="92.5" .../&gt;
    /// </code>
    /// </summary>
    public class TrendCoverageDataXmlByModule : TrendCoverageData
    {
        /// <summary>
        /// Hides the base Load, so a call through this class always parses XML and skips the
        /// database check.
        /// </summary>
        public static new TrendCoverageDataXmlByModule Load(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            var data = new TrendCoverageDataXmlByModule();
            foreach (XmlElement buildElement in document.SelectNodes("/Trends/Build"))
            {
                // Only the exact text "true" marks failed tests; "True", "1" or a missing
                // attribute read as false.
                var build = new TrendBuild
                {
                    BuildId = buildElement.GetAttribute("id"),
                    Date = XmlConvert.ToDateTime(buildElement.GetAttribute("date"), XmlDateTimeSerializationMode.RoundtripKind),
                    TestsFailed = buildElement.GetAttribute("testsFailed") == "true"
                };
                foreach (XmlElement itemElement in buildElement.SelectNodes("Module/Item"))
                {
                    // Level is parsed ignoring case, so "class" and "Class" both work; an unknown
                    // level throws.
                    var item = new TrendItem
                    {
                        Level = (TrendLevel)Enum.Parse(typeof(TrendLevel), itemElement.GetAttribute("level"), true),
                        Name = itemElement.GetAttribute("name")
                    };
                    // Each metric is looked for as an attribute named after its enum member.
                    // GetAttribute gives "" for a missing one, which is skipped, so the item holds
                    // only the metrics present; values parse in invariant culture, e.g. "92.5".
                    foreach (TrendCoverageMetric metric in Enum.GetValues(typeof(TrendCoverageMetric)))
                    {
                        string value = itemElement.GetAttribute(metric.ToString());
                        if (value.Length > 0)
                        {
                            item.Values[metric] = double.Parse(value, CultureInfo.InvariantCulture);
                        }
                    }
                    build.Items.Add(item);
                }
                data.Builds.Add(build);
            }
            return data;
        }
    }
}
