/*
 * Collects the installed queues whose driver name starts with IXVEVO into the static PrinterDict,
 * which InstallHelper then trims and migrates, exports or imports. Each queue is joined to its
 * port by port name, and every value is kept as a string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using IXVEVO.Driver.Tools.PowershellCmdProcessor;

namespace IXVEVO.Driver.Tools.PrintQueueAttributes
{
    public class FindQAttributes
    {
        /// <summary>
        /// Shared static state: every fill replaces it, and InstallHelper edits and reads it
        /// afterwards.
        /// </summary>
        public static Dictionary<string, QAttributes> PrinterDict = new Dictionary<string, QAttributes>();
        private IPowerShellEx objPowerShell = new PowerShellEx();

        /// <summary>
        /// Fills PrinterDict with the IXVEVO queues; 100 when there is none.
        /// </summary>
        public int FindQAttributesForHP()
        {
            PrinterDict = new Dictionary<string, QAttributes>();
            // The pattern also matches queues already on the NextGen driver, so they are offered
            // again; queues on other drivers, like O in the migration tests, are never collected.
            Collection<PSObject> objPrinters = objPowerShell.ExecuteCommand("Get-Printer | Where-Object DriverName -like 'IXVEVO*'");
            Collection<PSObject> objPorts = objPowerShell.ExecuteCommand("Get-PrinterPort") ?? new Collection<PSObject>();
            foreach (PSObject objPrinter in objPrinters ?? new Collection<PSObject>())
            {
                // A queue whose port is missing gets null here, and GetValue turns its port fields
                // into empty strings.
                PSObject objPort = objPorts.FirstOrDefault(port => GetValue(port, "Name") == GetValue(objPrinter, "PortName"));
                PrinterDict[GetValue(objPrinter, "Name")] = new QAttributes
                {
                    Name = GetValue(objPrinter, "Name"),
                    DriverName = GetValue(objPrinter, "DriverName"),
                    PortName = GetValue(objPrinter, "PortName"),
                    PortAddress = GetValue(objPort, "PrinterHostAddress"),
                    PortNumber = GetValue(objPort, "PortNumber"),
                    SNMPCommunity = GetValue(objPort, "SNMPCommunity"),
                    Comment = GetValue(objPrinter, "Comment"),
                    Location = GetValue(objPrinter, "Location"),
                    ShareName = GetValue(objPrinter, "ShareName")
                };
            }
            // A failed Get-Printer also yields an empty dictionary, and so 100.
            return PrinterDict.Count > 0 ? 0 : 100;
        }

        private static string GetValue(PSObject obj, string name)
        {
            return Convert.ToString(obj?.Properties[name]?.Value);
        }
    }
}
