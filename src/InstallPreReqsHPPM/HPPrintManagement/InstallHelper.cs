/*
 * Carries out migration, export and import over the queues in FindQAttributes.PrinterDict, using
 * the target driver path and name from the parsed migrate options. Each queue becomes a built
 * install argument list, which Options parses and a new PowerShellCommandGenerator runs. Migration
 * therefore goes through the same install and upgrade steps as the command line.
 */
using System;
using System.Linq;
using IXVEVO.Driver.Tools.PrintQueueAttributes;

namespace IXVEVO.Driver.Tools.PrintManagementLib
{
    public class InstallHelper
    {
        private QueueOptions objMigrate;

        public InstallHelper(Options options)
        {
            objMigrate = options.Migrate;
        }

        /// <summary>
        /// Moves the chosen queues to the target driver; 0 when all moved.
        /// </summary>
        public int InitializeInstall(bool fromCsv = false)
        {
            if (!fromCsv) ChooseQueues();
            // Bitwise OR over every queue keeps going after a failure: results 0, 1, 0 give 1, and
            // the result is 0 only when every upgrade succeeded; -o and --np mark each run as an
            // upgrade without a port step.
            return FindQAttributes.PrinterDict.Values.Aggregate(0, (intResult, objQueue) => intResult | new PowerShellCommandGenerator(BuildOptions(objQueue, "-o", "--np")).ProcessUpgrade());
        }

        /// <summary>
        /// Lets the user choose the queues to export; 1 when none is left.
        /// </summary>
        public int InitializeExport()
        {
            ChooseQueues();
            return FindQAttributes.PrinterDict.Count > 0 ? 0 : 1;
        }

        /// <summary>
        /// Installs the queues of PrinterDict on the target driver; 0 when all installed.
        /// </summary>
        public int InitializeImportInstall()
        {
            // Empty exported fields are skipped by the parser, so a queue with PortNumber "" gets
            // the default 9100 and one with no comment gets no -c.
            return FindQAttributes.PrinterDict.Values.Aggregate(0, (intResult, objQueue) => intResult | new PowerShellCommandGenerator(BuildOptions(objQueue,
                "-a", objQueue.PortAddress, "--portnum", objQueue.PortNumber, "--snmpcom", objQueue.SNMPCommunity,
                "-c", objQueue.Comment, "-l", objQueue.Location, "-s", objQueue.ShareName)).ProcessTheInstallation());
        }

        private Options BuildOptions(QAttributes objQueue, params string[] extra)
        {
            Options objOptions = new Options();
            objOptions.VPopulateOptionsInfo(new[] { "install", "-f", objMigrate.DriverPath, "-n", objQueue.Name, "-d", objMigrate.DriverName, "-p", objQueue.PortName }.Concat(extra).ToArray());
            return objOptions;
        }

        private void ChooseQueues()
        {
            string[] arrNames = FindQAttributes.PrinterDict.Keys.ToArray();
            for (int i = 0; i < arrNames.Length; i++)
            {
                QAttributes objQueue = FindQAttributes.PrinterDict[arrNames[i]];
                Console.WriteLine((i + 1) + ". " + objQueue.Name + " (" + objQueue.DriverName + ", " + objQueue.PortName + ")");
            }
            Console.WriteLine("Numbers of the queues to take, comma-separated (none: all):");
            string strAnswer = Console.ReadLine();
            // A blank answer, or end of input, keeps every listed queue.
            if (string.IsNullOrWhiteSpace(strAnswer)) return;
            // Entries are 1-based; a value that is not an integer or is out of range maps to null
            // through index -1 and matches no name. With keys A, B the answer 2 keeps B, while x
            // keeps nothing.
            string[] arrChosen = strAnswer.Split(',').Select(strNumber => arrNames.ElementAtOrDefault(int.TryParse(strNumber, out int intNumber) ? intNumber - 1 : -1)).ToArray();
            foreach (string strName in arrNames.Except(arrChosen))
            {
                FindQAttributes.PrinterDict.Remove(strName);
            }
        }
    }
}
