/*
 * Holds the settings and shared resources of one run: flags for which input XML files are present,
 * their default file names and parsed documents, dump, tracing and validation switches, and the
 * output and error writers.
 */
using System.Xml;
using System.Diagnostics;
using System.IO;

namespace eventDecoderApp
{
    public class Config
    {
        private static TraceSource m_TraceSource = new TraceSource("EventDecoderApp");


        public bool HaveEventXml;
        public bool HaveBaseXml;
        public bool HaveLogs2DecodeXml;

        /// <summary>
        /// Full path of the running assembly.
        /// </summary>
        public string ApplicationPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
        public string EventXmlFilename = "EventComponents.xml";
        public string BaseXmlFilename = "BaseComponents.xml";
        public string Logs2DecodeXmlFilename = "LogsToDecode.xml";

        public XmlDocument EventXmlFile;
        public XmlDocument BaseXmlFile;
        public XmlDocument Logs2DecodeXmlFile;

        public bool CompDump;
        public bool EnableTracing;
        public bool ValidateXmlFiles;

        public string m_OutputFilename;
        public StreamWriter outputFileWriter;
        public string m_ErrorFilename;
        public StreamWriter errorFileWriter;

        /// <summary>
        /// The three documents start empty and nothing is loaded here; m_ErrorFilename and
        /// errorFileWriter keep their null defaults.
        /// </summary>
        public Config()
        {
            EventXmlFile = new XmlDocument();
            BaseXmlFile = new XmlDocument();
            Logs2DecodeXmlFile = new XmlDocument();

            m_OutputFilename = "";
            outputFileWriter = null;
        }

    }
}
