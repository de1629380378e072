/*
 * Exercises install, update and remove against the fake spooler: port, queue and property
 * creation, name numbering and strict mode, driver upgrade, PDL changes, last-queue cleanup and
 * CSV batches. Each test starts with drv.inf written in a fresh folder. Install supplies a full
 * set of install arguments, to which a test appends its own.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace IXVEVO.Driver.Tools.PrintManagement.Tests
{
    public class QueueTests : ProgramRun
    {
        public QueueTests()
        {
            Write("drv.inf", "IXVEVO PCL6");
        }

        private string Install(params string[] extra)
        {
            // Options assigns each occurrence in turn, so an appended -a or -n replaces the base
            // value, as Install("-n", "Q2") does.
            return Run(new[] { "install", "-f", "drv.inf", "-n", "Q1", "-d", "IXVEVO PCL6", "-p", "IP_1", "-a", "127.0.0.1" }.Concat(extra).ToArray());
        }

        [Fact]
        public void InstallCreatesDriverPortQueueAndSettings()
        {
            // Spaces around = and the blank line check that settings are trimmed and empty lines
            // skipped.
            Write("q.cfg", "Tray = 2\n\nDuplex=On");
            Install("-c", "Desk", "-l", "F2", "-s", "S1", "--bidi", "--cfg", "q.cfg", "--log", "out");
            Assert.Equal("127.0.0.1 true", State("Ports/IP_1", "PrinterHostAddress", "SNMPEnabled"));
            Assert.Equal("IXVEVO PCL6 Desk F2 S1", State("Printers/Q1", "DriverName", "Comment", "Location", "ShareName"));
            // --bidi shows as Config:UpdateNow True, the property that
            // UpdateNow.updateConfiguration writes.
            Assert.Equal("True 2 On", State("Properties/Q1", "Config:UpdateNow", "Tray", "Duplex"));
            Assert.Contains("Add-Printer -Name 'Q1'", File.ReadAllText(Folder + "out.log"));
        }

        [Fact]
        public void TakenQueueNameGetsANumberOrAbortsInStrictMode()
        {
            Install();
            Install();
            // The second install finds Q1 taken and takes the first free numbered name.
            Assert.NotNull(State("Printers/Q1 (1)"));
            Assert.Contains("Queue name already exists, aborting..", Install("--x"));
            Assert.Null(State("Printers/Q1 (2)"));
        }

        [Fact]
        public void AddressThatDoesNotAnswerGetsAPortWithSnmpOff()
        {
            // The .invalid top-level domain is reserved and never resolves, so the address cannot
            // answer.
            Install("-a", "printer.invalid");
            Assert.Equal("printer.invalid false", State("Ports/IP_1", "PrinterHostAddress", "SNMPEnabled"));
        }

        [Fact]
        public void UpgradeMovesTheQueueToTheNewDriver()
        {
            Install();
            Write("new.inf", "IXVEVO Next");
            Run("install", "-o", "-f", "new.inf", "-n", "Q1", "-d", "IXVEVO Next", "-p", "IP_1");
            Assert.Equal("IXVEVO Next", State("Printers/Q1", "DriverName"));
        }

        [Fact]
        public void UpdateSetsSettingsAndPdlUnlessAlreadySet()
        {
            Install();
            Write("q.cfg", "Tray=2");
            Run("update", "-n", "Q1", "--bidi", "--cfg", "q.cfg", "--pdl", "PS");
            Assert.Equal("True 2 PS", State("Properties/Q1", "Config:UpdateNow", "Tray", "Config:PDL"));
            // The second call matches the stored PS and is skipped; --force sets it again.
            Assert.Contains("PDL type of Q1 is already PS.", Run("update", "-n", "Q1", "--pdl", "PS"));
            Assert.Contains("'PS' : succeeded.", Run("update", "-n", "Q1", "--pdl", "PS", "--force"));
        }

        [Fact]
        public void RemoveTakesPortAndDriverWithTheLastQueue()
        {
            Install();
            Install();
            Run("remove", "-n", "Q1 (1)");
            Assert.Null(State("Printers/Q1 (1)"));
            // IP_1 stays while Q1 still uses it; removing Q1 then empties printers, ports and
            // drivers.
            Assert.NotNull(State("Ports/IP_1"));
            Run("remove", "-n", "Q1");
            Assert.Equal("{} {} {}", State("", "Printers", "Ports", "Drivers"));
            Assert.Contains("Q1 does not exist.", Run("remove", "-n", "Q1"));
        }

        [Fact]
        public void CsvRowsInstallAndUpdateQueues()
        {
            Write("q.cfg", "Tray=2");
            // Install rows follow the usage column order: C1 installs drv.inf on TCP port IP_1
            // with a quoted comment holding a comma, and C2 skips the driver, uses local port
            // LPT1: and applies q.cfg.
            Write("i.csv", "head\ndrv.inf,C1,IXVEVO PCL6,,IP_1,,127.0.0.1,no,priv,9101,\"A, B\",,no,yes,no,\n,C2,IXVEVO PCL6,S2,LPT1:,local,,no,,,,F2,no,no,no,q.cfg");
            Run("install", "--csv", "i.csv");
            Assert.Equal("priv 9101", State("Ports/IP_1", "SNMPCommunity", "PortNumber"));
            Assert.Equal("A, B LPT1: F2 2", State("Printers/C1", "Comment") + " " + State("Printers/C2", "PortName", "Location") + " " + State("Properties/C2", "Tray"));
            Write("q.cfg", "Tray=3");
            // Update rows are QueueName,Bidi,PreConfig,ConfigFile: C1 only refreshes, and C2 only
            // re-applies q.cfg, which now holds Tray=3.
            Write("u.csv", "head\nC1,yes,no,\nC2,no,yes,q.cfg");
            Run("update", "--csv", "u.csv");
            Assert.Equal("True 3", State("Properties/C1", "Config:UpdateNow") + " " + State("Properties/C2", "Tray"));
        }

        [Fact]
        public void BadConfigFileOrInfFails()
        {
            Assert.Contains("Error processing Pre-Config Settings.", Install("--cfg", "missing.cfg"));
            Write("bad.cfg", "Tray");
            Assert.Contains("Update process aborted.", Run("update", "-n", "Q1", "--cfg", "bad.cfg"));
            // With drv.inf no longer holding IXVEVO PCL6, installing Q2 must leave no queue.
            Write("drv.inf", "Other");
            Install("-n", "Q2");
            Assert.Null(State("Printers/Q2"));
        }
    }
}
