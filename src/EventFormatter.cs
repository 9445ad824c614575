/*
 * Reads events from Windows event logs with a structured query built from an XML configuration,
 * and writes each event as one comma-separated line of label/value pairs. Main has Initialize load
 * three XML documents and fill the component managers. It then either validates those documents
 * against schemas or runs QueryAndDecodeEvents. For each event, QueryAndDecodeEvents looks up an
 * event definition by id, provider and version. Without one it prints the rendered message and the
 * raw hex data. With one it fills in the message placeholders and walks the hex payload component
 * by component. The walk uses a shared hex offset, which DumpDsmComponent and
 * GetComponentVersionAndLength advance and FormatData renders from, and which is reset before each
 * decoded event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;


namespace eventDecoderApp
{
    public class EventFormatter
    {
        /// <summary>
        /// Position, in hex characters (two per byte), within the current event's hex payload
        /// string; every component and field read starts here and moves it forward.
        /// </summary>
        private int m_EvtDataOffset;
        /// <summary>
        /// Reused for every event: cleared at the start of each record, filled with pairs, and
        /// written once the event is finished.
        /// </summary>
        private StringBuilder m_FormattedEventLog = new StringBuilder();
        /// <summary>
        /// Shared by all instances; the constructor sets its switch and listeners, and Main adds
        /// the console listener to it.
        /// </summary>
        private static TraceSource m_TraceSource = new TraceSource("EventDecoderApp");

        /// <summary>
        /// Index into m_OpCodeNames used for every System log event, so those events always show
        /// "N/A" as the opcode name.
        /// </summary>
        public static int m_OpCodeDefaultOffset = 1;
        /// <summary>
        /// Indexed directly by the opcode, so 0 gives "Info" and 1 gives "N/A"; any other opcode
        /// falls outside the array and is handled by the catch around the common-field formatting.
        /// </summary>
        public static string[] m_OpCodeNames = new string[] { "Info", "N/A" };

        /// <summary>
        /// Indexed by level minus one, so level 1 gives "Critical" and level 4 gives "Information";
        /// level 0 or above 4 lands in the same catch as an unknown opcode.
        /// </summary>
        public static string[] m_LevelNames = new string[] { "Critical", "Error", "Warning", "Information" };

        /// <summary>
        /// Holds the file names, the flags, the loaded XML documents and the optional output
        /// writers that the rest of this class reads.
        /// </summary>
        public Config m_Config;

        /// <summary>
        /// Added to the trace source by Main when tracing is enabled.
        /// </summary>
        private ConsoleTraceListener m_ConsoleListener;

        /// <summary>
        /// Base component definitions, looked up by name and version while the payload is walked.
        /// </summary>
        public BaseComponentManager bcMgr = new BaseComponentManager();
        /// <summary>
        /// Event definitions, looked up by event id, provider and version.
        /// </summary>
        public EventComponentManager ecMgr = new EventComponentManager();
        /// <summary>
        /// Builds the query lines that select which logs and providers are read.
        /// </summary>
        public LogsToDecodeManager ldMgr = new LogsToDecodeManager();


        /// <summary>
        /// Starts from a new Config and sets up tracing, so that only listeners chosen here receive
        /// trace output.
        /// </summary>
        public EventFormatter()
        {
            m_Config = new Config();
            m_TraceSource.Switch = new SourceSwitch("sourceSwitch", "Error");
            // Drops the listener named "Default" so trace events reach only the file listener and,
            // when enabled, the console listener.
            m_TraceSource.Listeners.Remove("Default");

            // Create Trace Listeners
            TextWriterTraceListener myListener = new TextWriterTraceListener(@"myListener.log");
            // This listener is added to the source only when tracing is enabled, which Main checks,
            // since the arguments are parsed after this constructor runs.
            ConsoleTraceListener consoleListener = new ConsoleTraceListener(false);
            // Passes every event type from Verbose upward, so the console shows all traces once
            // Main attaches it.
            consoleListener.Filter = new EventTypeFilter(SourceLevels.Verbose);
            consoleListener.Name = "console";
            m_ConsoleListener = consoleListener;

            // The file listener takes only Error and Critical events; the Information and Verbose
            // traces elsewhere reach only the console.
            myListener.Filter = new EventTypeFilter(SourceLevels.Error);

            // Add listener.
            m_TraceSource.Listeners.Add(myListener);
            // The switch passes everything, leaving each listener's filter to decide what it
            // writes.
            m_TraceSource.Switch.Level = SourceLevels.All;
        }

        /// <summary>
        /// Runs the whole program in a fixed order: attach the console listener if asked, load and
        /// parse the XML files, then either validate or decode.
        /// </summary>
        public EDStatus Main()
        {
            EDStatus status;

            if (m_Config.EnableTracing == true)
            {
                m_TraceSource.Listeners.Add(m_ConsoleListener);
            }

            // Must come first: validation reads the loaded documents' URIs, and decoding needs the
            // managers that Initialize fills. A failing status is returned unchanged.
            status = Initialize();
            if (status != EDStatus.Success)
            {
                return status;
            }

            if (m_Config.ValidateXmlFiles == true)
            {
                // Its status is not checked; problems are only printed by the validation callback,
                // and no events are decoded in this mode.
                ValidateXmlFiles();
                return EDStatus.Success;
            }


            // Query and decode the logs
            status = QueryAndDecodeEvents();

            return status;
        }

        /// <summary>
        /// Writes one line to the configured output writer, or to the console when none is set.
        /// </summary>
        public void WriteToOutput(string Output)
        {
            if (m_Config.outputFileWriter == null)
            {
                Console.WriteLine(Output);
            }
            else
            {
                m_Config.outputFileWriter.WriteLine(Output);
            }
        }

        /// <summary>
        /// Same as WriteToOutput but for the error writer; with neither writer set, both kinds of
        /// line share the console.
        /// </summary>
        public void ErrorToOutput(string Output)
        {
            if (m_Config.errorFileWriter == null)
            {
                Console.WriteLine(Output);
            }
            else
            {
                m_Config.errorFileWriter.WriteLine(Output);
            }
        }

        /// <summary>
        /// Closes the output and error writers, so that what they hold reaches their files.
        /// </summary>
        public void CloseOutput()
        {
            // Each writer is closed only when it was set; QueryAndDecodeEvents calls this after
            // the last event.
            if (m_Config.outputFileWriter != null)
            {
                m_Config.outputFileWriter.Close();
            }
            if (m_Config.errorFileWriter != null)
            {
                m_Config.errorFileWriter.Close();
            }
        }


        /// <summary>
        /// For each of the three files, a name marked as given is loaded as it stands; any other
        /// name is resolved against the executable's directory. A load failure of any file is
        /// reported, and InvalidParameter is returned before any manager is filled.
        /// </summary>
        private EDStatus Initialize()
        {
            try
            {
                string assemblyLoc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string filename = m_Config.BaseXmlFilename;

                if (m_Config.HaveBaseXml == false)
                {
                    filename = Path.Combine(assemblyLoc, m_Config.BaseXmlFilename);
                }
                m_Config.BaseXmlFile.Load(filename);

                filename = m_Config.EventXmlFilename;
                if (m_Config.HaveEventXml == false)
                {
                    filename = Path.Combine(assemblyLoc, m_Config.EventXmlFilename);
                }
                m_Config.EventXmlFile.Load(filename);

                filename = m_Config.Logs2DecodeXmlFilename;
                if (m_Config.HaveLogs2DecodeXml == false)
                {
                    filename = Path.Combine(assemblyLoc, m_Config.Logs2DecodeXmlFilename);
                }
                m_Config.Logs2DecodeXmlFile.Load(filename);

            }
            catch (Exception e)
            {
                ErrorToOutput("EventDecoder: Exception during Initialize - " + e.Message);
                // Traced at Information level, so it reaches the console listener when tracing is
                // on, but not the file listener, which passes only errors.
                m_TraceSource.TraceEvent(TraceEventType.Information, 0, "EXCEPTION(Initialize): " + e.Message);
                return EDStatus.InvalidParameter;
            }

            // Process BaseComponents XML file
            bcMgr.LoadBaseComponentTypes(m_Config.BaseXmlFile);

            // Process EventComponents XML file
            ecMgr.LoadEventComponentTypes(m_Config.EventXmlFile);

            // Process EventLog XML file
            ldMgr.BuildEventLogQuery(m_Config.Logs2DecodeXmlFile);

            return EDStatus.Success;
        }


        /// <summary>
        /// Validates the files that Initialize loaded, named on the command line or next to the
        /// executable. Each schema is looked up next to the executable, under the XML file's name
        /// with the extension changed to .xsd.
        /// </summary>
        private EDStatus ValidateXmlFiles()
        {
            String assemblyLoc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // BaseURI is where the document was loaded from, so the validator reads the same file
            // that Initialize used.
            String xmlFile     = m_Config.BaseXmlFile.BaseURI;
            // The schema name comes from the configured file name, not from where the file was
            // found; for example, "BaseComponents.xml" is checked against "BaseComponents.xsd" in
            // the executable's directory.
            String schemaFile  = Path.Combine(assemblyLoc, Path.GetFileNameWithoutExtension(m_Config.BaseXmlFilename) + ".xsd");

            WriteToOutput("Validating BaseComponents XML file...");
            ValidateXmlFile(xmlFile, schemaFile);
            WriteToOutput("Validation Complete.");


            xmlFile = m_Config.EventXmlFile.BaseURI;
            schemaFile = Path.Combine(assemblyLoc, Path.GetFileNameWithoutExtension(m_Config.EventXmlFilename) + ".xsd");
          
            WriteToOutput("Validating EventComponents XML file...");
            ValidateXmlFile(xmlFile, schemaFile);
            WriteToOutput("Validation Complete.");


            xmlFile = m_Config.Logs2DecodeXmlFile.BaseURI;
            schemaFile = Path.Combine(assemblyLoc, Path.GetFileNameWithoutExtension(m_Config.Logs2DecodeXmlFilename) + ".xsd");

            WriteToOutput("Validating LogsToDecode XML file...");
            ValidateXmlFile(xmlFile, schemaFile);
            WriteToOutput("Validation Complete.");

            // Returns Success whatever the validation found.
            return EDStatus.Success;
        }


        // Validates an XML instance document against an XSD. 
        private EDStatus ValidateXmlFile(String XmlFile, String SchemaFile)
        {
            // Reading the document to its end drives validation; with a handler attached, schema
            // problems go to the callback instead of being thrown, while malformed XML still
            // throws from Read.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ConformanceLevel = ConformanceLevel.Auto;
            if (!string.IsNullOrEmpty(SchemaFile) && File.Exists(SchemaFile))
            {
                // A null target namespace makes the schema set take the namespace declared in the
                // schema file itself.
                settings.Schemas.Add(null, SchemaFile);
            }
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler (ValidationCallback);

            // A missing schema file is skipped, and the document is still read with no schema
            // added.
            using (XmlReader reader = XmlReader.Create(XmlFile, settings))
            {
                while (reader.Read());
            }

            return EDStatus.Success;

        }

        // Display any warnings or errors.
        private static void ValidationCallback(Object Sender, System.Xml.Schema.ValidationEventArgs Args)
        {
            // Prints both warnings and errors under the same label, always to the console rather
            // than the error writer.
            Exception e = Args.Exception;
            Console.WriteLine("Validation error: " + e.Message);
        }


        public EDStatus QueryAndDecodeEvents()
        {
            // The manager's lines are joined with no separators into one QueryList XML text.
            List<string> eventLogQuery = ldMgr.GetEventLogQuery();
            string query = "";

            foreach (string s in eventLogQuery)
            {
                query = query + s;
            }


            // Dump the configured DSM Base and Event Components
            if (m_Config.CompDump == true)
            {   
                Console.WriteLine("Writing component summary info.  Please wait...");
                bcMgr.BaseComponentDumpSummary(this);
                ecMgr.EventComponentDumpSummary(this);
                ldMgr.LogsToDecodeDumpSummary();
            }


            try
            {
                Console.WriteLine("Querying Event Source(s) for logs.  Please wait...");
                // The path is null because the structured query names each log in its own Select
                // element; the reader runs against the local computer.
                EventLogQuery eventsQuery = new EventLogQuery (null, PathType.LogName, query);
                EventLogReader logReader = new EventLogReader(eventsQuery);
                Console.WriteLine("Querying Complete.");

                int eventCount = 0;
 
                // ReadEvent returns null once the query results are exhausted.
                for (EventRecord ev = logReader.ReadEvent(); ev != null; ev = logReader.ReadEvent())
                {  
                    eventCount++;
                    EventProperty entry = null;
                    m_FormattedEventLog.Clear();

                    // Every thousandth event rewrites the same console line through the carriage
                    // return, e.g. " 2000 Events decoded...".
                    if (eventCount % 1000 == 0)
                    {
                        Console.Write("\r {0} Events decoded...", eventCount);
                    }

                    // Get the log name for the event entry
                    string entryLogName = ev.LogName;
                    string evtLogData = "";
                    bool noEventProps = false;
                    int opcode;
                    int level;
                    int version;
                    int propsCount;

                    // For the System log, the payload is the last property, cast to a byte array
                    // and turned into upper-case hex; for example, bytes 0x0A and 0xFF give
                    // "0AFF". propsCount is kept to bound placeholder replacement later.
                    if (String.Compare (entryLogName, "System") == 0)
                    {
                        opcode = EventFormatter.m_OpCodeDefaultOffset;
                        level = (int)(ev.Level);
                        propsCount = ev.Properties.Count();
                        entry = ev.Properties[propsCount - 1];
                        evtLogData = ByteArrayToString((byte[])entry.Value).ToUpper();
                        // Event definitions are keyed from version 1, so a System event with no
                        // Version value, or version 0, is looked up as 1.
                        version = (ev.Version == null || ev.Version == 0) ? 1 : (int)(ev.Version);
                    }
                    else
                    {
                        // For other logs, properties 0 to 5 hold header values and property 6
                        // holds the binary payload; an event with no properties takes its error
                        // code and payload from its XML instead. Version 0 is looked up as 1, as
                        // for System events.
                        opcode = (int)(ev.Opcode);
                        level = (int)(ev.Level);
                        version = (int)(ev.Version);
                        propsCount = 0;
                        if (ev.Properties.Count != 0)
                        {
                            entry = ev.Properties[6];
                            evtLogData = ByteArrayToString((byte[])entry.Value).ToUpper();
                        }
                        else
                        {
                            noEventProps = true;
                        }
                        if (version == 0)
                        {
                            version = 1;
                        }
                    }

                    // Format the common EventLog info
                    try
                    {
                        // The arguments are evaluated before AppendFormat runs, so an out-of-range
                        // level or opcode throws before anything is appended; the error is
                        // reported and the event is still decoded.
                        m_FormattedEventLog.AppendFormat("ProviderName,{0},EventId,{1},TimeGenerated,{2},EventType,{3},EventTypeName,{4},OpCode,{5},OpCodeName,{6},Name,{7},EventRecordId,{8},",
                                                         ev.ProviderName,
                                                         ev.Id,
                                                         ev.TimeCreated,
                                                         level,
                                                         m_LevelNames[level-1],
                                                         opcode,
                                                         m_OpCodeNames[opcode],    
                                                         ev.MachineName,
                                                         ev.RecordId);
                    }
                    catch (Exception e)
                    {
                        ErrorToOutput("EventDecoder: Exception caught formatting event entry - " + e.Message);
                        ErrorToOutput("EventDecoder: EventLogInfo(" + ev.ProviderName + ";" + ev.Id + ";" + version + ";" + ev.TimeCreated + ")");
                    }


                    // If logError, get the ErrorCode 
                    string ErrorLogCode = null;
                    // The event is rendered as XML with external resolution turned off; the first
                    // ErrorCode element supplies the error code and the first EventPayload
                    // element's inner XML becomes the payload.
                    if (noEventProps == true)
                    {
                        XmlDocument eventXML = new XmlDocument();
                        eventXML.XmlResolver = null;
                        eventXML.LoadXml(ev.ToXml());
    
                        XmlNodeList logError = eventXML.GetElementsByTagName("ErrorCode");
                        ErrorLogCode = logError.Item(0).InnerXml;

                        XmlNodeList evtPayload = eventXML.GetElementsByTagName("EventPayload");
                        evtLogData = evtPayload.Item(0).InnerXml;
                    }


                    // The id, provider and version are compared as strings; null means no
                    // definition exists for this combination.
                    EventComponent evtComponent = ecMgr.GetComponentById(ev.Id.ToString(), ev.ProviderName, version.ToString());
                    if (evtComponent == null)
                    {
                        // No EventComponent exists.  Just print the entry as is.
                        string message = ev.FormatDescription();
                        if (!string.IsNullOrEmpty(message))
                        {
                            // Commas become semicolons so the message cannot split the
                            // comma-separated line into extra fields.
                            message = message.Replace(",", ";");
                        }

                        m_FormattedEventLog.AppendFormat("Message,{0},EventData,{1}", message, evtLogData);
                        WriteToOutput(m_FormattedEventLog.ToString());
                    }
                    else   // ****************** DECODE the EVENT ********************
                    {
                        // Attempt to decode all event content (intended to be the majority of instances)    

                        // Get the EventComponent Message Text      
                        string MessageText = evtComponent.MessageText;
                        // The definition's own message text is preferred; the rendered event
                        // description is used only when it is empty.
                        if (!string.IsNullOrEmpty(MessageText))
                        {
                            MessageText = MessageText.Replace(",", ";");
                        }
                        else
                        {
                            MessageText = ev.FormatDescription();
                            if (!string.IsNullOrEmpty(MessageText))
                            {
                                MessageText = MessageText.Replace(",", ";");
                            }
                        }

                        // System placeholders %1 to %10 take properties 0 to 9, but only up to
                        // propsCount - 1, so the final binary property is never substituted. For
                        // example, with 4 properties %1 to %3 are filled and %4 is left as text.
                        if (String.Compare(entryLogName, "System") == 0)
                        {
                            // Replace the '%n' fields with values from the EventProperties
                            for (int i = 1; i <= 10; i++)
                            {
                                string findField = String.Format("%{0}", i);
                                if (MessageText != null && MessageText.Contains(findField) && i <= (propsCount-1))
                                {
                                    try
                                    {
                                        MessageText = MessageText.Replace(findField, ev.Properties[i-1].Value.ToString());
                                    }
                                    catch (Exception e)
                                    {
                                        ErrorToOutput("EventDecoder: Exception caught formatting legacy event message output - " + e.Message);
                                        ErrorToOutput("EventDecoder: EventLogInfo(" + ev.ProviderName + ";" + ev.Id + ";" + ev.Version + ";" + ev.TimeCreated + ")");
                                    }
                                }
                            }
                        }
                        else if (ev.Properties.Count() > 7)
                        {
                           for (int i = 8; i <= 18; i++)
                           {
                                try
                                {
                                    // Replace the '%n' fields with values from the EventProperties
                                    String findField = String.Format("%{0}", i);
                                    if (MessageText.Contains(findField))
                                    {
                                        if (ev.Properties.Count() < i)
                                        {
                                            MessageText = MessageText.Replace(findField, "**ERR(MISSING)**");
                                        }
                                        else
                                        {
                                            MessageText = MessageText.Replace(findField, ev.Properties[i-1].Value.ToString());
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    ErrorToOutput("EventDecoder: Exception caught formatting event message output - " + e.Message);
                                    ErrorToOutput("EventDecoder: EventLogInfo(" + ev.ProviderName + ";" + ev.Id + ";" + version + ")");
                                }
                           }
                        }

                        // The message and full hex payload come before any decoded component
                        // fields on the line.
                        m_FormattedEventLog.AppendFormat("Message,{0},EventData,{1}", MessageText, evtLogData);


                        // Determine if there are apending BaseComponents and 
                        // dump them if found
                        ResetCounters();

                        // The offset was just reset, so component decoding starts at the first hex
                        // character of this event's payload.
                        bool haveBaseComponents = true;

                        if (String.Compare(entryLogName, "System") == 0)
                        {
                            // Every System event's payload first goes through the version-1
                            // "MS_EVENT_LOG" fields, which moves the offset past them before the
                            // event's own component list.
                            BaseComponent bc = bcMgr.GetComponentByName("MS_EVENT_LOG", "1");
                            DumpDsmComponent(bc, evtLogData);
                        }
                        else
                        {
                            if (noEventProps == true)
                            {
                                // Only the error code is known here; the other header fields are
                                // marked, and the first 56 hex characters (28 bytes) of the XML
                                // payload are dropped so components start after them.
                                m_FormattedEventLog.AppendFormat(",MajorFunctionCode,N/A,RetryCount,**ERR(LOGERR)**,TotalBaseComponentLength,**ERR(LOGERR)**,NumberBaseComponents,**ERR(LOGERR)**,ErrorCode,{0},UniqueErrorValue,**ERR(LOGERR)**,FinalStatus,**ERR(LOGERR)**,SequenceNumber,**ERR(LOGERR)**", ErrorLogCode);
                                evtLogData = evtLogData.Substring(56);
                            }
                            else
                            {
                                // Header values come from properties 0 to 5; the unique error
                                // value and final status are printed as 8-digit hex, so a value of
                                // 5 shows as "00000005".
                                m_FormattedEventLog.AppendFormat (",MajorFunctionCode,N/A,RetryCount,{0},TotalBaseComponentLength,{1},NumberBaseComponents,{2},ErrorCode,N/A,UniqueErrorValue,{3},FinalStatus,{4},SequenceNumber,{5}", 
                                                                  ev.Properties[2].Value.ToString(),
                                                                  ev.Properties[5].Value.ToString(),
                                                                  ev.Properties[4].Value.ToString(),
                                                                  string.Format("{0:X8}", ev.Properties[3].Value),
                                                                  string.Format("{0:X8}", ev.Properties[1].Value),
                                                                  string.Format("{0:X}", ev.Properties[0].Value));

                                // If there are no BaseComponents appended skip the BC decode

                                if (ev.Properties[4].Value.ToString() == "0")
                                {
                                    haveBaseComponents = false;
                                }
                            }
                        }
                        if (haveBaseComponents)
                        {
                            // Components are read in the definition's order, each starting where
                            // the previous one left the offset.
                            foreach (string bcName in evtComponent.m_BaseComponentList)
                            {
                                string bcVersion = "";
                                string bcLength = "";
                                // Components of a System definition have no header and are read as
                                // version 1; other components each begin with a version and length
                                // header, which takes 24 hex characters.
                                if (evtComponent.Log == "System")
                                {
                                    bcVersion = "1";
                                }
                                else
                                {
                                    GetComponentVersionAndLength(evtLogData, out bcVersion, out bcLength);
                                }
                                BaseComponent bc = bcMgr.GetComponentByName(bcName, bcVersion);
                                // The marker shows the version and length read from the header so
                                // the unknown component can be identified in the output.
                                if (bc == null)
                                {
                                    m_FormattedEventLog.AppendFormat(",>>>ERROR: ComponentNotFound({0};{1}) <<<,", bcVersion, bcLength);
                                    // Skips an unknown component using its stated length in
                                    // bytes, two hex characters each. A System event's components
                                    // state no length, so nothing is skipped there.
                                    Int32 componentLength = String.IsNullOrEmpty(bcLength) ? 0 : Convert.ToInt32(bcLength, 10);
                                    m_EvtDataOffset += componentLength * 2;
                                    continue;
                                }
                                else if (bc.SubType == BCSubType.BCField)
                                {
                                    // A field component is dumped directly from the current
                                    // offset.
                                    DumpDsmComponent(bc, evtLogData);
                                }
                                else if (bc.SubType == BCSubType.BCComponent)
                                {
                                    // The offset here is just past the header, so a skip lands at
                                    // the composite's stated end; for example, start 24 with
                                    // length "16" moves the offset to 24 + 32 = 56.
                                    int componentStart = m_EvtDataOffset;
                                    foreach (BCSubComponent subBc in bc.m_ComponentList)
                                    {

                                        // Each sub-component is looked up by its own name and
                                        // version. One that is not found ends the composite, whose
                                        // rest is skipped using its stated length, if it has one.
                                        bc = bcMgr.GetComponentByName(subBc.Name, subBc.Version);
                                        if (bc == null)
                                        {
                                            m_FormattedEventLog.AppendFormat(",>>>ERROR: ComponentNotFound({0};) <<<,", subBc.Version);
                                            if (!String.IsNullOrEmpty(bcLength))
                                            {
                                                m_EvtDataOffset = componentStart + Convert.ToInt32(bcLength, 10) * 2;
                                            }
                                            break;
                                        }

                                        // DumpDsmComponent reads only field components; a nested
                                        // composite is traced as an error and consumes no data.
                                        DumpDsmComponent(bc, evtLogData);
                                    }
                                }
                            }
                        }

                        // One line per decoded event, written only after all of its components.
                        WriteToOutput(m_FormattedEventLog.ToString());


                    } // End if (EventComponent != null)
                }
            }
            catch (EventLogNotFoundException e)
            {
                // A missing log ends the whole read loop; the events already written stay in the
                // output.
                Console.WriteLine("Error reading event");

                Console.WriteLine("{0}", e.Message);
            }
            // Catch for invalid ProviderName and Source Name combination
            catch (EventLogException)
            {
                // Any other event log error also ends the loop, with this message in place of the
                // exception text.
                Console.WriteLine("Channel or Event Log file is invalid.  Please verify your LogsToDecode.xml file.");
            }


            // Reached after the loop ends or after either handled exception; Success is returned
            // in every one of these cases.
            CloseOutput();
            Console.WriteLine("\nDecoding complete.");
            return EDStatus.Success;
        }


        // Converts a byte[] to the corresponding hex string
        // Assumes no ' ' between bytes in the string
        public static string ByteArrayToString(byte[] ba)
        {
            // Each byte becomes two lower-case hex digits with no separator, e.g. bytes 0x01 and
            // 0xAB give "01ab"; callers upper-case the result.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// Reads a field component only. For each field in order, it takes Length bytes (Length * 2
        /// hex characters) at the offset, formats them, appends ",label,value" and moves the offset
        /// on. The data must hold that many characters from the offset, or Substring throws.
        /// </summary>
        private void DumpDsmComponent(BaseComponent BaseComp, string EventData)
        {
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "DumpDsmComponent: Enter");


            if (BaseComp.SubType != BCSubType.BCField)
            {
                // Traced at Error level so it reaches the file listener; the offset does not move.
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "DumpDsmComponent(WrongBCType)");
                return;
            }

            foreach (BCField field in BaseComp.m_FieldList)
            {
                string DataType = field.DataType;
                string DisplayType = field.DisplayType;
                Int16 Length = field.Length;
                m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DumpDsmComponent: Datatype('" + DataType + "') DisplayType('" + DisplayType + "') Length('" + Length + "')");

                // Fields shown as "None" are not printed but still consume their bytes below.
                if (String.Compare(DisplayType, "None") != 0)
                {
                    // Get the raw data hex string
                    string RawData = EventData.Substring(m_EvtDataOffset, Length * 2);

                    // Format the raw data 
                    string FormattedData = FormatData(RawData, Length, DataType, DisplayType);
                    m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DumpDsmComponent: RawData('" + RawData + "') FormattedData('" + FormattedData + "')");

                    m_FormattedEventLog.AppendFormat(",{0},{1}", field.Label, FormattedData);
                }

                // The offset always advances by the field's size, keeping later fields aligned
                // whether or not this one was printed.
                m_EvtDataOffset += (Length * 2);
            }

            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "DumpDsmComponent: Exit");
        }

        private void ResetCounters ()
        {
            // Called before each decoded event so offsets never carry over from the previous
            // record.
            m_EvtDataOffset = 0;
        }


        /// <summary>
        /// Reads a 12-byte header at the offset: 8 hex characters of version, 8 of length, then 8
        /// more that are skipped. Only the first 16-bit little-endian word of each part is used.
        /// For example, "01000000" gives version "1" and "10000000" gives length "16", and the
        /// offset ends 24 characters further on.
        /// </summary>
        private void GetComponentVersionAndLength(string EvtLogData, out string Version, out string Length)
        {
            Version = FormatData(EvtLogData.Substring(m_EvtDataOffset, 8), 2, "Word", "Decimal");
            m_EvtDataOffset += 8;
            Length = FormatData(EvtLogData.Substring(m_EvtDataOffset, 8), 2, "Word", "Decimal");
            m_EvtDataOffset += 16;
        }

        /// <summary>
        /// Works in two stages: the data type reorders the hex digits into big-endian order or
        /// decodes characters, then the display type renders the result. An unknown data type or
        /// display type gives "Unknown".
        /// </summary>
        private string FormatData(string FieldData, int DataLength, string DataType, string DisplayType)
        {
            string FormattedData = "";

            int i = 0;


            switch (DataType)
            {
                case "Bytes":
                    // Returned in stored byte order, whatever the display type.
                    return FieldData;

                case "Word":
                    int wordSize = 1;
                    // Example: with DataLength 2, "3412" becomes "1234". A DataLength of 1
                    // produces an empty result.
                    for (; wordSize <= (DataLength / 2); wordSize++)
                    {
                        // Each 4-character word has its two bytes swapped, and words follow one
                        // another; with DataLength 4, "34127856" becomes "12345678".
                        string FieldWord = FieldData.Substring(i, 4);
                        int iByte = 2;
                        do
                        {
                            string FieldByte = FieldWord.Substring(iByte, 2);
                            FormattedData += FieldByte;
                            iByte -= 2;
                        } while (iByte >= 0);
                        i += 4;
                    }
                    break;

                case "DWord":
                    int dwordSize = 1;
                    // Each 8-character block has its four bytes reversed, so "78563412" becomes
                    // "12345678"; bytes beyond a multiple of four are ignored, so DataLength 6
                    // reads one block.
                    for (; dwordSize <= (DataLength / 4); dwordSize++)
                    {
                        string FieldDWord = FieldData.Substring(i, 8);
                        int iByte = 6;
                        do
                        {
                            string FieldByte = FieldDWord.Substring(iByte, 2);
                            FormattedData += FieldByte;
                            iByte -= 2;
                        } while (iByte >= 0);
                        i += 8;
                    }
                    break;

                case "QWord":
                    int qwordSize = 1;
                    // Each 16-character block has its eight bytes reversed, so "0100000000000000"
                    // becomes "0000000000000001".
                    for (; qwordSize <= (DataLength / 8); qwordSize++)
                    {
                        string FieldQWord = FieldData.Substring(i, 16);
                        int iByte = 14;
                        do
                        {
                            string FieldByte = FieldQWord.Substring(iByte, 2);
                            FormattedData += FieldByte;
                            iByte -= 2;
                        } while (iByte >= 0);
                        i += 16;
                    }
                    break;

                case "Char":
                    // Each byte is one character by its code, so "4142" becomes "AB".
                    string FieldChars = FieldData.Substring(i, DataLength * 2);
                    int iChar = 0;
                    while (iChar < FieldChars.Length)
                    {
                        FormattedData = FormattedData + (char)Int16.Parse(FieldChars.Substring(iChar, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        iChar = iChar + 2;
                    }
                    break;


                case "WString":
                    // DataLength counts bytes, so 4 bytes give 8 hex characters and two
                    // characters; for example, "41004200" becomes "AB".
                    string FieldWChars = FieldData.Substring(i, DataLength * 2);

                    int iWChar = 0;
                    while (iWChar < FieldWChars.Length)
                    {
                        // Each UTF-16 character is 4 hex digits in little-endian order, so its two
                        // bytes are swapped before it is parsed.
                        FormattedData = FormattedData + (char)Int16.Parse(FieldWChars.Substring(iWChar + 2, 2) + FieldWChars.Substring(iWChar, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        iWChar = iWChar + 4;
                    }

                    break;

                default:
                    return "Unknown";
            }


            switch (DisplayType)
            {
                case "Hex":
                    return (FormattedData);

                case "Decimal":
                    // Parsed as a 32-bit value, so "0010" gives 16 and "FFFFFFFF" gives -1; more
                    // than 8 hex digits throw.
                    Int32 d = Convert.ToInt32(FormattedData, 16);
                    return (d.ToString());

                case "String":
                    return (FormattedData);

                case "DateTime":
                    // The 64-bit value is taken as a DateTime tick count in UTC and printed with
                    // seven fractional digits; a count outside the DateTime range throws.
                    Int64 dt = Convert.ToInt64(FormattedData, 16);
                    DateTime singleDateTime = new DateTime(dt, DateTimeKind.Utc);

                    return (singleDateTime.ToString("MM/dd/yy HH:mm:ss.fffffff") );

                case "None":
                    // An empty value; DumpDsmComponent skips "None" fields before calling here.
                    return ("");
            }

            return "Unknown";
        }
    }
}
