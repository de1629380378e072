/*
 * Runs PowerShell scripts in-process and builds script text with quoted values;
 * PowerShellCommandGenerator, UpdateNow and FindQAttributes all go through it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using IXVEVO.Driver.Tools.PrintManagementLib;

namespace IXVEVO.Driver.Tools.PowershellCmdProcessor
{
    public class PowerShellEx : IPowerShellEx
    {
        /// <summary>
        /// Runs a script in-process; null when it threw or wrote an error.
        /// </summary>
        public Collection<PSObject> ExecuteCommand(string command)
        {
            try
            {
                // A new PowerShell instance per call, so no variables or state carry between
                // commands.
                using (PowerShell objPowerShell = PowerShell.Create())
                {
                    Collection<PSObject> objResult = objPowerShell.AddScript(command).Invoke();
                    foreach (ErrorRecord objError in objPowerShell.Streams.Error)
                    {
                        logger.Error(command + " : " + objError, "ExecuteCommand");
                    }
                    // Any error record makes the call count as failed even when it also produced
                    // output.
                    return objPowerShell.Streams.Error.Count > 0 ? null : objResult;
                }
            }
            catch (Exception ex)
            {
                logger.Error(command, ex, "ExecuteCommand");
                return null;
            }
        }

        /// <summary>
        /// Fills a script format with single-quoted values.
        /// </summary>
        public static string Format(string format, params string[] values)
        {
            // Each value becomes a single-quoted literal with embedded quotes doubled and null as
            // '': O'Brien becomes 'O''Brien'.
            return string.Format(format, values.Select(value => (object)("'" + (value ?? "").Replace("'", "''") + "'")).ToArray());
        }
    }
}
