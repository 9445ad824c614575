/*
 * Builds the text of a Windows event log structured query (QueryList XML) from the LogsToDecode
 * document. BuildEventLogQuery walks every node depth-first through ParseLogsToDecodeNode. ld:Path
 * and ld:Providers nodes set the current path and provider filter. Each ld:Log node, and the end
 * of the document, writes out the values gathered for the previous log as one Query element with a
 * numbered Id. EventFormatter joins the resulting lines and passes them to the event reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace eventDecoderApp
{
    public class LogsToDecodeManager
    {
        /// <summary>
        /// Lines of the query; the opening and closing QueryList lines bracket the Query entries,
        /// and the caller joins them without separators.
        /// </summary>
        private List<string> eventLogQuery = new List<string>();
        /// <summary>
        /// Count of ld:Log nodes seen so far, used as the Query Id; it starts at 0, so the first
        /// log gets Id 1 and nothing is written before a log has begun.
        /// </summary>
        private int m_CurrentQueryId;
        /// <summary>
        /// Null means not set; a log is written only when both its path and its provider filter are
        /// set.
        /// </summary>
        private string m_CurrentPath;
        private string m_CurrentProvider;

        private static TraceSource m_TraceSource = new TraceSource("EventDecoderApp");

        /// <summary>
        /// Returns the list itself, so the caller sees every line added so far.
        /// </summary>
        public List<string> GetEventLogQuery()
        {
            return eventLogQuery;
        }


        public void LogsToDecodeDumpSummary()
        {
            foreach (string q in eventLogQuery)
            {
                Console.WriteLine("\t{0}", q);
            }
        }




        /// <summary>
        /// The document's enumerator yields its top-level children, and each one is parsed with all
        /// its descendants before the last pending log is written and the list closed.
        /// </summary>
        public EDStatus BuildEventLogQuery(XmlDocument Document)
        {
            // Process the LogsToDecode.xml file contents
            System.Collections.IEnumerator NodesEnumerator = Document.GetEnumerator();

            eventLogQuery.Add("<QueryList>");
            while (NodesEnumerator.MoveNext())
            {
                XmlNode Node = (XmlNode)NodesEnumerator.Current;
                EDStatus status = ParseLogsToDecodeNode(Node);
                if (status != EDStatus.Success)
                {
                    return status;
                }
            }

            // With two ld:Log elements, the first is written when the second begins and the second
            // is written here.
            if ((m_CurrentQueryId != 0) && (m_CurrentPath != null) && (m_CurrentProvider != null))
            {
                WriteEventQueryEntry();
                m_CurrentPath = null;
                m_CurrentProvider = null;
            }
            eventLogQuery.Add("</QueryList>");

            return EDStatus.Success;
        }

        /// <summary>
        /// Handles a node before its children, so values are gathered in document order; a child's
        /// failing status stops the walk and is passed up.
        /// </summary>
        private EDStatus ParseLogsToDecodeNode(XmlNode Node)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseECNode: Begin");
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseLogsToDecodeNode: Name {0}", Node.Name);

            switch (Node.Name)
            {
                case "ld:Log":
                    // A new ld:Log ends the previous one, whose collected path and provider are
                    // written out when both are set, and then reset before the id is increased.
                    if ((m_CurrentQueryId != 0) && (m_CurrentPath != null) && (m_CurrentProvider != null))
                    {
                        WriteEventQueryEntry();
                    }
                    m_CurrentPath = null;
                    m_CurrentProvider = null;
                    m_CurrentQueryId++;
                    break;

                // An unrecognised path prefix clears the path, so that log is left out of the
                // query.
                case "ld:Path":
                    DecodePath(Node);
                    break;

                case "ld:Providers":
                    m_CurrentProvider = DecodeProvider(Node);
                    break;
            }

            // Text and other child nodes are visited too, but their names match no case and they
            // change nothing.
            if (Node.HasChildNodes)
            {
                for (int n = 0; n < Node.ChildNodes.Count; n++)
                {
                    m_TraceSource.TraceEvent(TraceEventType.Information, 0, "ParseLogsToDecodeNode: CallAgain");
                    EDStatus status = ParseLogsToDecodeNode(Node.ChildNodes[n]);
                    if (status != EDStatus.Success)
                    {
                        return status;
                    }
                }
            }

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseLogsToDecodeNode: End");
            return EDStatus.Success;
        }

        private void WriteEventQueryEntry()
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "WriteEventLogEntry: Begin");

            // For Id 1 with path "Application" and filter "*", this adds a Query line, a Select
            // line holding "*", and a closing Query line.
            string logEntry = "  <Query Id=\"" + m_CurrentQueryId + "\" Path=\"" + m_CurrentPath + "\">";
            eventLogQuery.Add(logEntry);
            
            logEntry = "    <Select Path=\"" + m_CurrentPath + "\">" + m_CurrentProvider + "</Select>";
            eventLogQuery.Add(logEntry);
            
            eventLogQuery.Add("  </Query>");

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "WriteEventLogEntry: End");
        }

        private void DecodePath(XmlNode Node)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DecodePath: Begin");

            if (Node.InnerText.StartsWith("localhost:://"))
            {
                m_CurrentPath = Node.InnerText.Replace("localhost:://", "");
            }
            else if (Node.InnerText.StartsWith("file:://"))
            {
                m_CurrentPath = Node.InnerText.Replace(":://", "://");
            }
            else
            {
                m_CurrentPath = null;
            }

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DecodePath: End");

        }

        private string DecodeProvider(XmlNode Node)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DecodeProvider: Begin");

            string query ="";

            // "*" selects every event. A list such as "A,B" becomes "*[System[Provider[@Name='A'
            // or @Name='B']]]", with empty entries dropped, so ",A," gives a single name. Text
            // with no names gives an empty filter, which still counts as set.
            switch (Node.InnerText)
            {
                case "*":
                    query = "*";
                    break;

                default:
                    string [] delimiters = {","};
                    string [] split = Node.InnerText.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    if (split.Count() > 0)
                    {
                        query += "*[System[Provider[";

                        for (int i = 0; i < split.Count(); i++)
                        {
                            if (i > 0)
                            {
                                query += " or ";
                            }
                            query = query + "@Name='" + split[i] + "'";
                        }

                        query += "]]]";
                    }
                    break;
            }

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DecodeProvider: {0}", query);

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DecodeProvider: End");
            return query;
        }
    }
}
