/*
 * Changes settings of an existing queue through printer properties, refreshing its configuration
 * or setting its PDL type, both via PowerShellCommandGenerator.SetProperty.
 */
using System;
using System.Linq;
using IXVEVO.Driver.Tools.PowershellCmdProcessor;

namespace IXVEVO.Driver.Tools.PrintManagementLib
{
    public class UpdateNow
    {
        private IPowerShellEx objPowerShell = new PowerShellEx();

        /// <summary>
        /// Update Now: refreshes the queue's configuration from the device.
        /// </summary>
        public void updateConfiguration(string queueName)
        {
            PowerShellCommandGenerator.SetProperty(objPowerShell, queueName, "Config:UpdateNow", "True");
        }

        /// <summary>
        /// Sets the queue's PDL type unless already set (or forced).
        /// </summary>
        public void updatePDL(string queueName, string pdlType, bool force)
        {
            // -ErrorAction Ignore turns an unset property into a null current value instead of a
            // failed call.
            string strCurrent = objPowerShell.ExecuteCommand(PowerShellEx.Format("Get-PrinterProperty -PrinterName {0} -PropertyName 'Config:PDL' -ErrorAction Ignore | ForEach-Object Value", queueName))?.FirstOrDefault()?.ToString();
            // Compared case-insensitively, so a stored ps matches PS; a null current value never
            // matches, and force always writes.
            if (!force && pdlType.Equals(strCurrent, StringComparison.OrdinalIgnoreCase))
            {
                string strMessage = "PDL type of " + queueName + " is already " + pdlType + ".";
                Console.WriteLine(strMessage);
                logger.Info(strMessage, "updatePDL");
                return;
            }
            PowerShellCommandGenerator.SetProperty(objPowerShell, queueName, "Config:PDL", pdlType);
        }
    }
}
