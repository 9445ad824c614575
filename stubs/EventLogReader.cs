// Stand-in for the Windows Event Log reader (System.Diagnostics.Eventing.Reader), which this
// machine lacks. It runs a structured query on its own store: a log named N is the file N.xml
// (a '/' in N written %4) in the folder that EVENT_LOG_DIR names, the current folder when it is
// unset; a query path file://X reads the file X. Each file holds <Events><Event>...</Event></Events>
// in the Windows event XML layout, without a namespace. Only the members that EventFormatter
// calls are here.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogException : Exception
    {
        public EventLogException(string message, Exception inner = null)
            : base(message, inner)
        { }
    }

    public class EventLogNotFoundException : EventLogException
    {
        public EventLogNotFoundException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// A QueryList text; the path is not used, as with any structured query.
    /// </summary>
    public class EventLogQuery
    {
        internal string m_Query;

        public EventLogQuery(string path, PathType pathType, string query)
        {
            m_Query = query;
        }
    }

    public class EventProperty
    {
        public object Value { get; internal set; }
    }

    /// <summary>
    /// Runs every Select of the query when it is made: its Path picks the log, its text is an
    /// XPath filter over that log's Event elements. Events come back query by query, in file
    /// order.
    /// </summary>
    public class EventLogReader
    {
        private Queue<EventRecord> m_Records = new Queue<EventRecord>();

        public EventLogReader(EventLogQuery eventQuery)
        {
            try
            {
                XmlDocument queryList = new XmlDocument();
                queryList.LoadXml(eventQuery.m_Query);
                foreach (XmlElement select in queryList.SelectNodes("/QueryList/Query/Select"))
                {
                    string path = select.GetAttribute("Path");
                    string file = path.StartsWith("file://") ? path.Substring("file://".Length)
                        : Path.Combine(Environment.GetEnvironmentVariable("EVENT_LOG_DIR") ?? "", path.Replace("/", "%4") + ".xml");
                    if (!File.Exists(file))
                    {
                        throw new EventLogNotFoundException("The log '" + path + "' was not found (no file " + file + ").");
                    }

                    XmlDocument log = new XmlDocument();
                    using (FileStream stream = File.OpenRead(file))
                    {
                        log.Load(stream);
                    }
                    foreach (XmlElement ev in log.DocumentElement.SelectNodes(select.InnerText))
                    {
                        m_Records.Enqueue(new EventRecord(ev));
                    }
                }
            }
            catch (XmlException e)
            {
                throw new EventLogException(e.Message, e);
            }
            catch (XPathException e)
            {
                throw new EventLogException(e.Message, e);
            }
        }

        /// <summary>
        /// Null after the last event.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return m_Records.Count == 0 ? null : m_Records.Dequeue();
        }
    }

    /// <summary>
    /// One Event element. An absent element gives null. Properties are the children of EventData:
    /// a Data as its text, or as a number where inType is win:UInt32 or win:UInt64; a Binary as
    /// the bytes of its hex text.
    /// </summary>
    public class EventRecord
    {
        private XmlElement m_Event;

        internal EventRecord(XmlElement ev)
        {
            m_Event = ev;
            Properties = new List<EventProperty>();
            foreach (XmlElement data in ev.SelectNodes("EventData/*"))
            {
                object value = data.InnerText;
                if (data.Name == "Binary")
                {
                    value = Convert.FromHexString(data.InnerText);
                }
                else if (data.GetAttribute("inType") == "win:UInt32")
                {
                    value = UInt32.Parse(data.InnerText, CultureInfo.InvariantCulture);
                }
                else if (data.GetAttribute("inType") == "win:UInt64")
                {
                    value = UInt64.Parse(data.InnerText, CultureInfo.InvariantCulture);
                }
                Properties.Add(new EventProperty { Value = value });
            }
        }

        public int Id => Int32.Parse(Text("System/EventID"), CultureInfo.InvariantCulture);
        public string ProviderName => Text("System/Provider/@Name");
        public DateTime? TimeCreated => Text("System/TimeCreated/@SystemTime") is string time
            ? XmlConvert.ToDateTime(time, XmlDateTimeSerializationMode.Local) : null;
        public byte? Level => Number<byte>("System/Level");
        public short? Opcode => Number<short>("System/Opcode");
        public byte? Version => Number<byte>("System/Version");
        public string MachineName => Text("System/Computer");
        public long? RecordId => Number<long>("System/EventRecordID");
        public string LogName => Text("System/Channel");
        public IList<EventProperty> Properties { get; }

        public string ToXml()
        {
            return m_Event.OuterXml;
        }

        /// <summary>
        /// The RenderingInfo/Message text, else null.
        /// </summary>
        public string FormatDescription()
        {
            return Text("RenderingInfo/Message");
        }

        private string Text(string path)
        {
            return m_Event.SelectSingleNode(path)?.InnerText;
        }

        private T? Number<T>(string path) where T : struct, IParsable<T>
        {
            string text = Text(path);
            return text == null ? null : T.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
