/*
 * Runs the program with /ErrorFile, /CompDump, /ValidateXmlFiles and /EnableTracing, each in a
 * fresh folder. Each test checks what reaches the console and which files receive output.
 * Validation with /OutputFile sends every line to the file and reads no log, and a file that
 * breaks its schema is reported before any querying. /ErrorFile moves the Initialize error off the
 * console. Tracing and /CompDump add lines before a normal decode, and the end of that decode is
 * checked against the DecodeTests constants.
 */
using System.IO;
using Xunit;

namespace eventDecoderApp.Tests
{
    /// <summary>
    /// Jobs 7 to 10: /ErrorFile, /CompDump, /ValidateXmlFiles and /EnableTracing.
    /// </summary>
    public class SwitchTests
    {
        /// <summary>
        /// Progress lines for the three definition files, in the order the program validates them.
        /// </summary>
        private const string Validated = "Validating BaseComponents XML file...\nValidation Complete.\nValidating EventComponents XML file...\nValidation Complete.\n"
            + "Validating LogsToDecode XML file...\nValidation Complete.\n";

        [Fact]
        public void ShippedFilesValidateIntoTheOutputFileAndNoLogIsRead()
        {
            string folder = ProgramRunner.NewFolder();

            string output = ProgramRunner.RunIn(folder, "/ValidateXmlFiles", "/OutputFile:validation.txt");

            // An empty console shows that, with /OutputFile, the validation lines go only to the
            // file.
            Assert.Equal("", output);
            Assert.Equal(Validated, File.ReadAllText(Path.Combine(folder, "validation.txt")));
        }

        [Fact]
        public void NamedFileThatBreaksItsSchemaIsReported()
        {
            string folder = ProgramRunner.NewFolder();
            // A minimal base file whose Type has Id X, which the test expects the schema to
            // reject.
            File.WriteAllText(Path.Combine(folder, "BaseComponents.xml"),
                "<bc:BaseComponents xmlns:bc=\"urn:eventDecoderApp:BaseComponents\"><bc:Type Id=\"X\" Version=\"1\" /></bc:BaseComponents>");

            string output = ProgramRunner.RunIn(folder, "/ValidateXmlFiles", "/BaseComponentsXmlFile:" + Path.Combine(folder, "BaseComponents.xml"));

            Assert.StartsWith("Validating BaseComponents XML file...\nValidation error: ", output);
            // Querying never appears, so the failed validation stops the run before any log is
            // read.
            Assert.DoesNotContain("Querying", output);
        }

        [Fact]
        public void ErrorFileReceivesTheErrorMessages()
        {
            string folder = ProgramRunner.NewFolder();

            // The missing base file forces an Initialize error, and the empty console shows the
            // error went only to errors.txt.
            string output = ProgramRunner.RunIn(folder, "/ErrorFile:errors.txt", "/BaseComponentsXmlFile:missing.xml");

            Assert.Equal("", output);
            Assert.StartsWith("EventDecoder: Exception during Initialize - Could not find file", File.ReadAllText(Path.Combine(folder, "errors.txt")));
        }

        /// <summary>
        /// Without the flag no trace line appears, as DefaultFilesDecodeEverySelectedEvent checks.
        /// </summary>
        [Fact]
        public void EnableTracingPrintsTheFormattersTraceLines()
        {
            string output = ProgramRunner.Run("/EnableTracing");

            // Trace lines name the EventDecoderApp source and a level, Information or Verbose,
            // with event id 0. Only one pair from the DSM component dump is checked.
            Assert.Contains("EventDecoderApp Information: 0 : DumpDsmComponent: Enter\n"
                + "EventDecoderApp Verbose: 0 : DumpDsmComponent: Datatype('Bytes') DisplayType('Hex') Length('1')\n", output);
            // With tracing on, the decode still ends with the last DSM lines and the completion
            // note.
            Assert.EndsWith(DecodeTests.Dsm1002 + "\n" + DecodeTests.Dsm1099 + "\n\nDecoding complete.\n", output);
        }

        [Fact]
        public void CompDumpPrintsTheThreeSummariesThenDecodes()
        {
            string output = ProgramRunner.Run("/CompDump");

            // The summary starts with the count of base components. Each BaseComp line is followed
            // by tab-indented Field or Component lines.
            Assert.StartsWith("Writing component summary info.  Please wait...\nBase Components: 6\nBaseComp(MS_EVENT_LOG;1;13)\n"
                + "\tField(Bytes;Hex;MajorFunctionCode;1;MajorFunctionCode)\n", output);
            Assert.Contains("BaseComp(DSM_PATH_INFO;1;2)\n\tComponent(DSM_PATH;1)\n\tComponent(DSM_STATE;1)\n"
                + "Event Components: 4\nEventComp(17;mpio;1;1)\n\tComponent(MPIO_PATH)\n", output);
            // Each event entry ends with its QueryList, indented by one tab.
            Assert.Contains("EventComp(1002;DSM;1;1)\n\tComponent(DSM_STATE)\n\t<QueryList>\n\t  <Query Id=\"1\" Path=\"System\">\n", output);
            // After the summaries, the normal decode runs and prints the same lines as a run
            // without /CompDump.
            Assert.EndsWith("\t</QueryList>\n" + DecodeTests.Querying + DecodeTests.Mpio17 + "\n" + DecodeTests.Mpio23 + "\n"
                + DecodeTests.DsmLines + "\nDecoding complete.\n", output);
        }
    }
}
