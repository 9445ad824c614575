/*
 * Calls the managers directly, without starting a process. LogsToDecodeManager turns a
 * LogsToDecode document into QueryList lines, and the component managers must report
 * EDStatus.Error for definitions that lack an Id. Load parses inline XML, so each case needs no
 * files.
 */
using System.Xml;
using Xunit;

namespace eventDecoderApp.Tests
{
    /// <summary>
    /// The rules that decoding rests on: which ld:Log elements become queries, and definitions
    /// that lack their Id.
    /// </summary>
    public class DefinitionRulesTests
    {
        private static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        [Fact]
        public void EachLogWithAKnownPathBecomesAQuery()
        {
            LogsToDecodeManager manager = new LogsToDecodeManager();

            // Three logs are given: a localhost log with a provider list, a remote log and a saved
            // file. Only the first and third appear in the result.
            manager.BuildEventLogQuery(Load("<ld:LogsToDecode xmlns:ld=\"urn:eventDecoderApp:LogsToDecode\">"
                + "<ld:Log><ld:Path>localhost:://System</ld:Path><ld:Providers>mpio,disk</ld:Providers></ld:Log>"
                + "<ld:Log><ld:Path>remote:://System</ld:Path><ld:Providers>*</ld:Providers></ld:Log>"
                + "<ld:Log><ld:Path>file:://saved.xml</ld:Path><ld:Providers>*</ld:Providers></ld:Log>"
                + "</ld:LogsToDecode>"));

            // Query Ids follow the position of each ld:Log, so the skipped remote log leaves a gap
            // between 1 and 3. A provider list becomes a Provider filter joined with or, while *
            // selects every event.
            Assert.Equal(new[] { "<QueryList>",
                "  <Query Id=\"1\" Path=\"System\">", "    <Select Path=\"System\">*[System[Provider[@Name='mpio' or @Name='disk']]]</Select>", "  </Query>",
                "  <Query Id=\"3\" Path=\"file://saved.xml\">", "    <Select Path=\"file://saved.xml\">*</Select>", "  </Query>",
                "</QueryList>" }, manager.GetEventLogQuery());
        }

        [Fact]
        public void ATypeOrAnEventWithoutItsIdIsAnError()
        {
            // Each document lacks the Id attribute, and each load must return EDStatus.Error
            // rather than throw.
            Assert.Equal(EDStatus.Error, new BaseComponentManager().LoadBaseComponentTypes(
                Load("<bc:Type xmlns:bc=\"urn:eventDecoderApp:BaseComponents\" Version=\"1\" />")));
            Assert.Equal(EDStatus.Error, new EventComponentManager().LoadEventComponentTypes(
                Load("<ec:EventComponents xmlns:ec=\"urn:eventDecoderApp:EventComponents\"><ec:Event Version=\"1\" Log=\"System\" Source=\"mpio\" /></ec:EventComponents>")));
        }
    }
}
