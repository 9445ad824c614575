/*
 * Runs the program against the sample logs served through EVENT_LOG_DIR and compares the full
 * lines it prints or writes. Each constant holds the expected line for one event, built as
 * name,value pairs. DsmLines and Querying are also used by SwitchTests. LogsToDecode builds a
 * request file with one log in it, so a test can point the program at a saved log in its own
 * folder. The error cases check for the message text and check that no ProviderName pair appears,
 * which shows that no event line was written.
 */
using System.IO;
using Xunit;

namespace eventDecoderApp.Tests
{
    /// <summary>
    /// Jobs 4, 5, 6, 11 and 12: decoding the sample logs with the shipped definition files, with
    /// named files, into an output file, and the errors of undefined components, missing files
    /// and bad logs. The expected values are worked out by hand from the hex in stubs/logs.
    /// </summary>
    public class DecodeTests
    {
        /// <summary>
        /// Line for mpio event 17. It starts with the header pairs from System, then Message, then
        /// EventData as one hex run, then each decoded field in definition order. Unlike Mpio23, it
        /// ends with PathId and PortName.
        /// </summary>
        public const string Mpio17 = "ProviderName,mpio,EventId,17,TimeGenerated,08/01/2026 10:00:00,EventType,2,EventTypeName,Error,OpCode,1,OpCodeName,N/A,Name,HOST1,EventRecordId,101,"
            + "Message,\\Device\\MPIODisk1 has moved to path 2; the other path failed.,EventData,0F030C000200340000000000110004C001000000000000002A00000000000000001000000000000004000177484241504F525431,"
            + "MajorFunctionCode,0F,RetryCount,03,DumpDataSize,12,NumberOfStrings,2,StringOffset,52,EventCategory,0,ErrorCode,C0040011,UniqueErrorValue,00000001,FinalStatus,00000000,"
            + "SequenceNumber,42,IoControlCode,00000000,DeviceOffset,0000000000001000,PathId,77010004,PortName,HBAPORT1";
        /// <summary>
        /// Same layout as Mpio17, with DumpDataSize 0 and the line ending at DeviceOffset.
        /// </summary>
        public const string Mpio23 = "ProviderName,mpio,EventId,23,TimeGenerated,08/01/2026 10:00:10,EventType,3,EventTypeName,Warning,OpCode,1,OpCodeName,N/A,Name,HOST1,EventRecordId,103,"
            + "Message,\\Device\\MPIODisk1 has no path left.,EventData,0F00000001002800000000002000048002000000000000002B000000000000000000000000000000,"
            + "MajorFunctionCode,0F,RetryCount,00,DumpDataSize,0,NumberOfStrings,1,StringOffset,40,EventCategory,0,ErrorCode,80040020,UniqueErrorValue,00000002,FinalStatus,00000000,"
            + "SequenceNumber,43,IoControlCode,00000000,DeviceOffset,0000000000000000";
        /// <summary>
        /// Even with the default definition files, this line carries a ComponentNotFound marker
        /// followed by an empty value. After the marker, a second State and Weight pair decodes as
        /// usual.
        /// </summary>
        public const string Dsm1001 = "ProviderName,DSM,EventId,1001,TimeGenerated,08/01/2026 10:01:00,EventType,2,EventTypeName,Error,OpCode,0,OpCodeName,Info,Name,HOST1,EventRecordId,201,"
            + "Message,Path failover on Disk 4.,EventData,010000001400000000000000440053004B0031000500000000DC5475AFEFDE08010000000C00000000000000020001771000010000006400"
            + "020000000C00000000000000030001772000020000003200010000000600000000000000020000005000,"
            + "MajorFunctionCode,N/A,RetryCount,2,TotalBaseComponentLength,98,NumberBaseComponents,4,ErrorCode,N/A,UniqueErrorValue,00001000,FinalStatus,C0000001,SequenceNumber,2A,"
            + "DeviceName,DSK1,Lun,5,ArrivalTime,08/01/26 09:30:00.0000000,PathId,77010002,TargetPort,0010,State,01,Weight,100,>>>ERROR: ComponentNotFound(2;12) <<<,,State,02,Weight,80";
        /// <summary>
        /// Header fields that cannot be read show **ERR(LOGERR)** as their value. The line still
        /// goes on to the State and Weight fields.
        /// </summary>
        public const string Dsm1002 = "ProviderName,DSM,EventId,1002,TimeGenerated,08/01/2026 10:02:00,EventType,2,EventTypeName,Error,OpCode,0,OpCodeName,Info,Name,HOST1,EventRecordId,202,"
            + "Message,The DSM logged an error.,EventData,000000000000000000000000850100C0000000000000000000000000010000000600000000000000010000006400,"
            + "MajorFunctionCode,N/A,RetryCount,**ERR(LOGERR)**,TotalBaseComponentLength,**ERR(LOGERR)**,NumberBaseComponents,**ERR(LOGERR)**,ErrorCode,C0000185,UniqueErrorValue,**ERR(LOGERR)**,"
            + "FinalStatus,**ERR(LOGERR)**,SequenceNumber,**ERR(LOGERR)**,State,01,Weight,100";
        /// <summary>
        /// This line ends at EventData, so no decoded fields follow.
        /// </summary>
        public const string Dsm1099 = "ProviderName,DSM,EventId,1099,TimeGenerated,08/01/2026 10:03:00,EventType,4,EventTypeName,Information,OpCode,0,OpCodeName,Info,Name,HOST1,EventRecordId,203,"
            + "Message,Path 3 is back; weight 100.,EventData,010000000600000000000000010000006400";
        /// <summary>
        /// The three DSM lines in log order, each ending in a newline. Both the console run and the
        /// output file produce them in this form.
        /// </summary>
        public const string DsmLines = Dsm1001 + "\n" + Dsm1002 + "\n" + Dsm1099 + "\n";
        /// <summary>
        /// Printed before the event lines of a decoding run.
        /// </summary>
        public const string Querying = "Querying Event Source(s) for logs.  Please wait...\nQuerying Complete.\n";

        public static string LogsToDecode(string path, string providers)
        {
            return "<ld:LogsToDecode xmlns:ld=\"urn:eventDecoderApp:LogsToDecode\"><ld:Log><ld:Path>" + path
                + "</ld:Path><ld:Providers>" + providers + "</ld:Providers></ld:Log></ld:LogsToDecode>";
        }

        [Fact]
        public void DefaultFilesDecodeEverySelectedEvent()
        {
            // Expected output: the Querying lines, the five events, a blank line, then the
            // completion note.
            Assert.Equal(Querying + Mpio17 + "\n" + Mpio23 + "\n" + DsmLines + "\nDecoding complete.\n", ProgramRunner.Run());
        }

        [Fact]
        public void NamedFilesReadASavedLogIntoTheOutputFile()
        {
            // The definition files and the DSM log are copied under other names, so the run can
            // only succeed through the named-file flags.
            string folder = ProgramRunner.NewFolder();
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "BaseComponents.xml"), Path.Combine(folder, "base.xml"));
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "EventComponents.xml"), Path.Combine(folder, "events.xml"));
            // DSM%4Operational.xml is the stored form of the log DSM/Operational, because the
            // reader writes a '/' in a log name as %4.
            File.Copy(Path.Combine(ProgramRunner.LogDir, "DSM%4Operational.xml"), Path.Combine(folder, "saved.xml"));
            // file:://saved.xml resolves to saved.xml in the working folder that RunIn sets.
            File.WriteAllText(Path.Combine(folder, "logs.xml"), LogsToDecode("file:://saved.xml", "DSM"));

            string output = ProgramRunner.RunIn(folder, "/BaseComponentsXmlFile:base.xml", "/EventComponentsXmlFile:events.xml",
                "/LogsToDecodeXmlFile:logs.xml", "/OutputFile:out.csv");

            // With /OutputFile, the console keeps the progress lines and the blank line, and only
            // the event lines go to out.csv.
            Assert.Equal(Querying + "\nDecoding complete.\n", output);
            Assert.Equal(DsmLines, File.ReadAllText(Path.Combine(folder, "out.csv")));
        }

        /// <summary>
        /// A System event with no message whose definition names an undefined component, and a
        /// composite with an undefined sub-component: each is marked, and what follows decodes.
        /// </summary>
        [Fact]
        public void UndefinedComponentsAreMarkedAndTheRestDecodes()
        {
            string folder = ProgramRunner.NewFolder();
            // Renaming the DSM_STATE entry leaves a sub-component of a composite undefined. In the
            // expected text, only the first State and Weight pair of Dsm1001 gives way to the
            // marker.
            File.WriteAllText(Path.Combine(folder, "base.xml"), File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "BaseComponents.xml"))
                .Replace("<bc:Name>DSM_STATE</bc:Name>", "<bc:Name>DSM_STATS</bc:Name>"));
            // Event 23 loses its message and instead names MPIO_COUNTERS. Its line then has an
            // empty Message value and ends with a marker.
            File.WriteAllText(Path.Combine(folder, "events.xml"), File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "EventComponents.xml"))
                .Replace("<ec:Message>%1 has no path left.</ec:Message>", "<ec:BaseComponent>MPIO_COUNTERS</ec:BaseComponent>"));

            string output = ProgramRunner.RunIn(folder, "/BaseComponentsXmlFile:base.xml", "/EventComponentsXmlFile:events.xml");

            // Each marker is followed by an empty value, and every other event line stays
            // unchanged.
            Assert.Equal(Querying + Mpio17 + "\n" + Mpio23.Replace("\\Device\\MPIODisk1 has no path left.", "") + ",>>>ERROR: ComponentNotFound(1;) <<<,\n"
                + Dsm1001.Replace("State,01,Weight,100,", ">>>ERROR: ComponentNotFound(1;) <<<,,") + "\n" + Dsm1002 + "\n" + Dsm1099 + "\n\nDecoding complete.\n", output);
        }

        [Fact]
        public void MissingDefinitionFileStopsBeforeDecoding()
        {
            // A definition file that cannot be found ends the run in Initialize, before any log is
            // queried.
            string output = ProgramRunner.Run("/EventComponentsXmlFile:missing.xml");

            Assert.StartsWith("EventDecoder: Exception during Initialize - Could not find file", output);
            Assert.DoesNotContain("Querying", output);
        }

        [Theory]
        [InlineData("localhost:://NoSuchLog", "Error reading event\nThe log 'NoSuchLog' was not found")]
        [InlineData("file:://broken.xml", "Channel or Event Log file is invalid.  Please verify your LogsToDecode.xml file.\n")]
        public void LogErrorsAreReportedAndNothingIsDecoded(string path, string expected)
        {
            string folder = ProgramRunner.NewFolder();
            // broken.xml is unclosed XML, so loading it fails. In the NoSuchLog case, no matching
            // file exists under EVENT_LOG_DIR, so the reader reports the log as not found.
            File.WriteAllText(Path.Combine(folder, "broken.xml"), "<Events><Event>");
            File.WriteAllText(Path.Combine(folder, "logs.xml"), LogsToDecode(path, "*"));

            string output = ProgramRunner.RunIn(folder, "/LogsToDecodeXmlFile:logs.xml");

            // Contains is used rather than Equal because the not-found message goes on to name the
            // file it looked for.
            Assert.Contains(expected, output);
            Assert.DoesNotContain("ProviderName", output);
        }
    }
}
