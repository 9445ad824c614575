/*
 * Runs the program with /Usage, /Help, or a value flag that has no value, and compares the whole
 * console output. Any change to the usage list or the help wording must be copied here.
 */
using Xunit;

namespace eventDecoderApp.Tests
{
    /// <summary>
    /// Jobs 1 to 3: /Usage, /Help and a bad argument.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Compared character for character, so the order of the flags and the final newline both
        /// count.
        /// </summary>
        private const string UsageText = "Usage:\n /EventComponentsXmlFile [Filename]\n /BaseComponentsXmlFile [Filename]\n"
            + " /LogsToDecodeXmlFile [Filename]\n /ValidateXmlFiles\n /CompDump\n /EnableTracing\n /OutputFile\n /Help\n";

        [Fact]
        public void UsagePrintsOnlyTheUsageList()
        {
            Assert.Equal(UsageText, ProgramRunner.Run("/Usage"));
        }

        [Fact]
        public void HelpPrintsTheLongHelpTextAndStops()
        {
            // Putting /CompDump after /Help shows that /Help ends the run: no summary and no usage
            // list follow it.
            string output = ProgramRunner.Run("/Help", "/CompDump");

            Assert.StartsWith("This program can be used to decode the raw event data", output);
            Assert.EndsWith("    output is written to the console.\n", output);
            Assert.DoesNotContain("Usage:", output);
        }

        [Fact]
        public void ValueFlagWithoutValuePrintsTheErrorAndTheUsageList()
        {
            Assert.Equal("> Index was outside the bounds of the array.\n" + UsageText, ProgramRunner.Run("/OutputFile"));
        }
    }
}
