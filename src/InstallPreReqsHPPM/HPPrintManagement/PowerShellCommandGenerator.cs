/*
 * Builds and runs the PowerShell steps for one queue: install, driver upgrade, settings file, and
 * removal along with any port and driver left unused. The queue comes from whichever of Install,
 * Update or Remove the parse filled. strQueueName carries the name across calls, so
 * ProcessPreConfig after ProcessTheInstallation targets the numbered name actually created. Every
 * step goes through RunStep, which echoes the command and its outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using IXVEVO.Driver.Tools.PowershellCmdProcessor;

namespace IXVEVO.Driver.Tools.PrintManagementLib
{
    public class PowerShellCommandGenerator
    {
        private IPowerShellEx objPowerShell = new PowerShellEx();
        private Options objOptions;
        private QueueOptions objQueue;
        /// <summary>
        /// Starts as the requested name; ProcessTheInstallation replaces it with the generated one.
        /// </summary>
        private string strQueueName;

        public PowerShellCommandGenerator(Options options)
        {
            objOptions = options;
            objQueue = options.Install ?? options.Update ?? options.Remove;
            strQueueName = objQueue.QueueName;
        }

        /// <summary>
        /// The name, or the first free "name (n)"; "" when taken in strict mode.
        /// </summary>
        public string QueueNameGenerator(string queueName)
        {
            // If listing printers fails, the set is empty and every name counts as free.
            HashSet<string> objQueues = GetValues("Get-Printer | ForEach-Object Name");
            if (!objQueues.Contains(queueName)) return queueName;
            // Strict mode returns the empty string to mark the name as taken instead of numbering
            // it.
            if (objQueue.StrictQSwitch) return "";
            // Counts up from 1 to the first free suffix: with Q1 and Q1 (1) taken, Q1 (2) is
            // returned.
            int intIndex = 1;
            while (objQueues.Contains(queueName + " (" + intIndex + ")")) intIndex++;
            return queueName + " (" + intIndex + ")";
        }

        /// <summary>
        /// Installs driver, port and queue; 1 at the first failed step.
        /// </summary>
        public int ProcessTheInstallation()
        {
            strQueueName = QueueNameGenerator(objQueue.QueueName);
            // Steps run driver, port, printer, each stopping the install with 1 on failure; --nd
            // skips the driver step.
            if (!objQueue.NoDriver && !InstallDriver()) return 1;
            // The port is added only when --np is unset and no port of that name exists, so an
            // existing port keeps its settings.
            if (!objQueue.NoPort && !GetValues("Get-PrinterPort | ForEach-Object Name").Contains(objQueue.PortName))
            {
                string strPort = PowerShellEx.Format("Add-PrinterPort -Name {0}", objQueue.PortName);
                // Only the TCP type adds address, unquoted port number and, unless
                // DisableSNMPEnable, SNMP with the community; other types such as LOCAL get a port
                // from the name alone.
                if (objQueue.PortType == "TCP")
                {
                    strPort += PowerShellEx.Format(" -PrinterHostAddress {0} -PortNumber " + objQueue.PortNumber, objQueue.PortAddress);
                    if (!objOptions.DisableSNMPEnable) strPort += PowerShellEx.Format(" -SNMP 1 -SNMPCommunity {0}", objQueue.SNMPCommunity);
                }
                if (!RunStep(objPowerShell, strPort)) return 1;
            }
            string strPrinter = PowerShellEx.Format("Add-Printer -Name {0} -DriverName {1} -PortName {2} -Comment {3} -Location {4}", strQueueName, objQueue.DriverName, objQueue.PortName, objQueue.Comment, objQueue.Location);
            if (objQueue.ShareName != null) strPrinter += PowerShellEx.Format(" -Shared -ShareName {0}", objQueue.ShareName);
            return RunStep(objPowerShell, strPrinter) ? 0 : 1;
        }

        /// <summary>
        /// Moves the queue to the driver -d; 1 when it failed.
        /// </summary>
        public int ProcessUpgrade()
        {
            // Uses the name as given, without numbering, and never calls Set-Printer when the
            // driver step fails.
            return (objQueue.NoDriver || InstallDriver()) && RunStep(objPowerShell, PowerShellEx.Format("Set-Printer -Name {0} -DriverName {1}", strQueueName, objQueue.DriverName)) ? 0 : 1;
        }

        /// <summary>
        /// Sets each Name=Value line of the --cfg file as a printer property.
        /// </summary>
        public bool ProcessPreConfig()
        {
            if (!File.Exists(objQueue.ConfigFile))
            {
                Console.WriteLine("Pre-Config file not found: " + objQueue.ConfigFile);
                logger.Error("Pre-Config file not found: " + objQueue.ConfigFile, "ProcessPreConfig");
                return false;
            }
            // Blank lines are skipped; splitting at the first = keeps later = signs in the value,
            // so "Tray = 2" sets Tray to 2. A line without = stops the run with false, leaving
            // earlier lines applied.
            foreach (string strLine in File.ReadAllLines(objQueue.ConfigFile).Where(line => line.Trim() != ""))
            {
                string[] arrSetting = strLine.Split('=', 2);
                if (arrSetting.Length < 2)
                {
                    Console.WriteLine("Invalid Pre-Config line: " + strLine);
                    logger.Error("Invalid Pre-Config line: " + strLine, "ProcessPreConfig");
                    return false;
                }
                if (!SetProperty(objPowerShell, strQueueName, arrSetting[0].Trim(), arrSetting[1].Trim())) return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the queue, and its port and driver when unused.
        /// </summary>
        public void ProcessUninstall()
        {
            // The printer is read before removal because its port and driver names are needed
            // after it is gone.
            PSObject objPrinter = objPowerShell.ExecuteCommand(PowerShellEx.Format("Get-Printer | Where-Object Name -eq {0}", strQueueName))?.FirstOrDefault();
            if (objPrinter == null)
            {
                Console.WriteLine(strQueueName + " does not exist.");
                logger.Warn(strQueueName + " does not exist.", "ProcessUninstall");
                return;
            }
            if (!RunStep(objPowerShell, PowerShellEx.Format("Remove-Printer -Name {0}", strQueueName))) return;
            foreach (string strKind in new[] { "Port", "Driver" })
            {
                string strName = objPrinter.Properties[strKind + "Name"].Value.ToString();
                // After removal, a port or driver that no remaining printer lists is removed too;
                // with Q1 and Q1 (1) on IP_1, removing Q1 (1) keeps IP_1.
                if (!GetValues("Get-Printer | ForEach-Object " + strKind + "Name").Contains(strName))
                {
                    RunStep(objPowerShell, PowerShellEx.Format("Remove-Printer" + strKind + " -Name {0}", strName));
                }
            }
        }

        private bool InstallDriver()
        {
            return RunStep(objPowerShell, PowerShellEx.Format("Add-PrinterDriver -Name {0} -InfPath {1}", objQueue.DriverName, objQueue.DriverPath));
        }

        internal static bool SetProperty(IPowerShellEx objPowerShell, string strQueueName, string strName, string strValue)
        {
            return RunStep(objPowerShell, PowerShellEx.Format("Set-PrinterProperty -PrinterName {0} -PropertyName {1} -Value {2}", strQueueName, strName, strValue));
        }

        private static bool RunStep(IPowerShellEx objPowerShell, string strCommand)
        {
            // Success means a non-null result, which PowerShellEx gives only when there was no
            // error record and no exception.
            bool blnSucceeded = objPowerShell.ExecuteCommand(strCommand) != null;
            string strOutcome = strCommand + (blnSucceeded ? " : succeeded." : " : failed.");
            Console.WriteLine(strOutcome);
            if (blnSucceeded) logger.Info(strOutcome, "RunStep"); else logger.Error(strOutcome, "RunStep");
            return blnSucceeded;
        }

        private HashSet<string> GetValues(string strCommand)
        {
            Collection<PSObject> objResult = objPowerShell.ExecuteCommand(strCommand) ?? new Collection<PSObject>();
            // Each output object becomes its ToString text; the callers ask for ForEach-Object
            // Name, so these are plain names.
            return objResult.Select(obj => obj.ToString()).ToHashSet();
        }
    }
}
