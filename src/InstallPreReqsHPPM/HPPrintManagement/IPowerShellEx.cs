/*
 * Lets queue code run PowerShell through one interface; PowerShellEx is the in-process
 * implementation.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;

namespace IXVEVO.Driver.Tools.PowershellCmdProcessor
{
    public interface IPowerShellEx
    {
        /// <summary>
        /// Runs a script; null when it failed.
        /// </summary>
        Collection<PSObject> ExecuteCommand(string command);
    }
}
