using System.Xml;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Framework.Utilities
{
    public static class GarreTorXmlUtilities
    {
        /// <summary>
        /// Tells a project file (root GarreTor3Project) from a coverage file (root coverage, plain
        /// or compressed) by the file's root element.
        /// </summary>
        public static GarreTorDocumentType FindFileType(string path)
        {
            using (var reader = XmlReader.Create(CoverageLoader.OpenForReading(path), new XmlReaderSettings { CloseInput = true }))
            {
                reader.MoveToContent();
                switch (reader.LocalName)
                {
                    case "coverage":
                        return GarreTorDocumentType.GarreTorCoverageFile;
                    case "GarreTor3Project":
                        return GarreTorDocumentType.GarreTorPersistenceFile;
                    default:
                        return GarreTorDocumentType.Unknown;
                }
            }
        }
    }
}
