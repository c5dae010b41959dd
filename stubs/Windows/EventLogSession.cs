// Stand-in for the Windows Event Log (System.Diagnostics.Eventing.Reader) for builds off Windows:
// this host has no event log, so an export checks the query and writes a file with no events.
using System.Xml;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogException : Exception
    {
        public EventLogException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class EventLogSession : IDisposable
    {
        public void ExportLogAndMessages(string path, PathType pathType, string query, string targetFilePath)
        {
            XElement queryList;
            try
            {
                queryList = XElement.Parse(query);
            }
            catch (XmlException ex)
            {
                throw new EventLogException("The specified query is invalid.", ex);
            }

            new XElement("Events", new XAttribute("Path", path), queryList).Save(targetFilePath);
        }

        public void Dispose()
        {
        }
    }
}
