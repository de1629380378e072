/*
 * Checks the command-line front end: help or no arguments print only the usage and leave no
 * spooler state, while missing, unknown or value-less options are reported by name.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Driver.Tools.PrintManagement.Tests
{
    public class CommandLineTests : ProgramRun
    {
        [Fact]
        public void HelpOrNoArgumentsPrintOnlyTheUsage()
        {
            Assert.Contains("CSV columns:", Run("help"));
            Assert.Contains("Usage:", Run());
            // State gives null because state.json was never written, so neither run touched the
            // spooler.
            Assert.Null(State("Printers"));
        }

        [Fact]
        public void MissingOrInvalidArgumentsAbort()
        {
            Assert.Matches("Missing argument: -d\nProcess ABorted.", Run("install", "-n", "Q1"));
            Assert.Matches("Invalid argument: --bogus\nUsage:", Run("install", "-n", "Q1", "--bogus"));
            Assert.Contains("Invalid argument: -n", Run("update", "-n"));
            Assert.Contains("Missing argument: -m, -e or -i", Run("migrate", "-f", "x.inf"));
        }
    }
}
