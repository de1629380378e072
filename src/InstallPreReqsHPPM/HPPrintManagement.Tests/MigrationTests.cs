/*
 * Drives the migrate command end to end against a fake spooler held in state.json, covering local
 * migration with -m, export with -e, import with -i and CSV-listed migration. Each test seeds the
 * same spooler through Spooler and answers the numbered queue prompt through Input. It then reads
 * driver, port and queue values back with State. Export and import share PrintQueues.xml in the
 * test folder, so import tests export first.
 */
using System.IO;
using Xunit;

namespace IXVEVO.Driver.Tools.PrintManagement.Tests
{
    public class MigrationTests : ProgramRun
    {
        /// <summary>
        /// Matches the default target driver name that Options gives the migrate command, so no -d
        /// is needed.
        /// </summary>
        private const string strNextGen = "IXVEVO NextGen Universal Printing PCL6";

        /// <summary>
        /// Seeds one TCP port and three queues: A and B on an IXVEVO driver, with A carrying
        /// comment, location and share, and O on a driver outside the IXVEVO filter, so O is never
        /// offered or changed.
        /// </summary>
        private void Spooler()
        {
            Write("next.inf", strNextGen);
            Write("state.json", """
                {"Drivers": {}, "Ports": {"IP_1": {"Name": "IP_1", "PrinterHostAddress": "127.0.0.1", "PortNumber": 9101, "SNMPCommunity": "priv"}},
                "Printers": {"A": {"Name": "A", "DriverName": "IXVEVO PCL6", "PortName": "IP_1", "Comment": "Desk", "Location": "F2", "ShareName": "S1"},
                "B": {"Name": "B", "DriverName": "IXVEVO PCL6", "PortName": "IP_1"}, "O": {"Name": "O", "DriverName": "Other", "PortName": "IP_1"}}}
                """);
        }

        [Fact]
        public void LocalMigrationMovesTheChosenQueues()
        {
            Spooler();
            Assert.Contains("Migration Completed Successfully.", Run("migrate", "-m", "-f", "next.inf"));
            // An empty answer keeps every offered queue, so A and B both move while O keeps its
            // driver.
            Assert.Equal(strNextGen + strNextGen + "Other", State("Printers/A", "DriverName") + State("Printers/B", "DriverName") + State("Printers/O", "DriverName"));
            Spooler();
            // Answer 2 picks the second listed queue, B, so only B moves and A keeps IXVEVO PCL6.
            Input = "2\n";
            Run("migrate", "-m", "-f", "next.inf");
            Assert.Equal("IXVEVO PCL6" + strNextGen, State("Printers/A", "DriverName") + State("Printers/B", "DriverName"));
        }

        [Fact]
        public void ExportWritesTheChosenQueue()
        {
            Spooler();
            Input = "1\n";
            Assert.Contains("Successfully Exported all selected Print Queues.", Run("migrate", "-e"));
            string[] arrLines = File.ReadAllLines(Folder + "PrintQueues.xml");
            // One chosen queue gives four lines, with its PrintQueue element on the third.
            Assert.Equal(4, arrLines.Length);
            Assert.Equal("""<PrintQueue Name="A" DriverName="IXVEVO PCL6" PortName="IP_1" PortAddress="127.0.0.1" PortNumber="9101" SNMPCommunity="priv" Comment="Desk" Location="F2" ShareName="S1" />""", arrLines[2].Trim());
        }

        [Fact]
        public void ImportRecreatesTheExportedQueues()
        {
            Spooler();
            Input = "1\n";
            Run("migrate", "-e");
            // With the state gone, import must rebuild port and queue from PrintQueues.xml alone.
            File.Delete(Folder + "state.json");
            Assert.Contains("Migrated all Queues successfully.", Run("migrate", "-i", "-f", "next.inf"));
            Assert.Equal(strNextGen + " Desk F2 S1", State("Printers/A", "DriverName", "Comment", "Location", "ShareName"));
            Assert.Equal("127.0.0.1 9101 priv", State("Ports/IP_1", "PrinterHostAddress", "PortNumber", "SNMPCommunity"));
        }

        [Fact]
        public void CsvMigratesOnlyTheListedQueues()
        {
            Spooler();
            Write("rows.csv", "QueueName,DriverPath\nA,\nB,next.inf");
            Run("migrate", "--csv", "rows.csv");
            Assert.Equal("IXVEVO PCL6" + strNextGen, State("Printers/A", "DriverName") + State("Printers/B", "DriverName"));
        }

        [Fact]
        public void NoQueuesOrNoExportFileFail()
        {
            Assert.Contains("No Valid Printers found .. exiting..", Run("migrate", "-m", "-f", "next.inf"));
            Assert.Contains("Import of print Queue failed!", Run("migrate", "-i", "-f", "next.inf"));
        }
    }
}
