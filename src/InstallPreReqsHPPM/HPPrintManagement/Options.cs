/*
 * Turns a command line into one QueueOptions for install, update, remove or migrate, stored in
 * that command's field, plus run-wide flags on Options. Parsing runs in order: command check,
 * option loop, CSV shortcut, required-argument check, then assignment. Any failure prints a
 * message and returns before assignment, so the command fields stay null. InstallHelper reuses the
 * parser on the install argument lists it builds.
 */
using System;
using System.IO;
using System.Linq;
using IXVEVO.Driver.Tools.PrintManagement;

namespace IXVEVO.Driver.Tools.PrintManagementLib
{
    public class Options
    {
        /// <summary>
        /// Options listed here take the next argument as their value; every other recognised option
        /// is a bare flag.
        /// </summary>
        private static readonly string[] ValueOptions = { "-f", "-n", "-d", "-s", "-p", "-t", "-a", "--snmpcom", "--portnum", "-c", "-l", "--cfg", "--log", "--pdl", "--csv" };

        /// <summary>
        /// Run-wide flags: --cfg, --log and --pdl set both a value on the QueueOptions and the
        /// matching flag here, and Help marks every parse that printed the usage, invalid arguments
        /// included.
        /// </summary>
        public bool Help, InstallState, LogFilePath, Bidi, PreConfigState, PDLTypeSwitch, DisableSNMPEnable, InstallCsv, UpdateCsv, MigrateCsv;
        public csvoperations FetchFromCsv;
        /// <summary>
        /// At most one is filled per parse, the one matching the command; all stay null on a CSV
        /// run or a parse error.
        /// </summary>
        public QueueOptions Install, Update, Remove, Migrate;

        /// <summary>
        /// Reads the command and its options.
        /// </summary>
        public void VPopulateOptionsInfo(string[] args)
        {
            // args must hold at least the command; commands are matched case-insensitively, and
            // anything else, help included, prints the usage.
            string strCommand = args[0].ToLowerInvariant();
            if (!new[] { "install", "update", "remove", "migrate" }.Contains(strCommand))
            {
                PrintUsage();
                return;
            }
            // migrate defaults its target driver to the NextGen name, which -d can replace.
            QueueOptions objQueue = new QueueOptions { DriverName = strCommand == "migrate" ? "IXVEVO NextGen Universal Printing PCL6" : null };
            string strCsv = null;
            for (int i = 1; i < args.Length; i++)
            {
                string strOption = args[i];
                string strValue = null;
                if (ValueOptions.Contains(strOption))
                {
                    // A value option at the end has nothing to take and counts as invalid, so
                    // update -n reports Invalid argument: -n.
                    if (++i == args.Length)
                    {
                        InvalidArgument(strOption);
                        return;
                    }
                    strValue = args[i];
                    // An empty value is skipped entirely, leaving the field at its default and its
                    // flag unset; --cfg "" sets neither ConfigFile nor PreConfigState.
                    if (string.IsNullOrEmpty(strValue)) continue;
                }
                switch (strOption)
                {
                    // A folder gives its first .inf file, or null when it has none; anything else
                    // is taken as a file path made absolute against the working directory.
                    case "-f": objQueue.DriverPath = Directory.Exists(strValue) ? Directory.GetFiles(Path.GetFullPath(strValue), "*.inf").FirstOrDefault() : Path.GetFullPath(strValue); break;
                    case "-n": objQueue.QueueName = strValue; break;
                    case "-d": objQueue.DriverName = strValue; break;
                    case "-s": objQueue.ShareName = strValue; break;
                    case "-p": objQueue.PortName = strValue; break;
                    case "-t": objQueue.PortType = strValue.ToUpperInvariant(); break;
                    case "-a": objQueue.PortAddress = strValue; break;
                    case "--np": objQueue.NoPort = true; break;
                    case "--snmpcom": objQueue.SNMPCommunity = strValue; break;
                    // A non-numeric port number fails the guard, falls to default and is reported
                    // as invalid, so the parse returns without storing this QueueOptions.
                    case "--portnum" when int.TryParse(strValue, out objQueue.PortNumber): break;
                    case "-c": objQueue.Comment = strValue; break;
                    case "-l": objQueue.Location = strValue; break;
                    case "--x": objQueue.StrictQSwitch = true; break;
                    case "--nd": objQueue.NoDriver = true; break;
                    case "-o": objQueue.UpgradeSwitch = true; break;
                    case "--bidi": Bidi = true; break;
                    case "--cfg": objQueue.ConfigFile = strValue; PreConfigState = true; break;
                    case "--log": objQueue.LogFilePath = strValue; LogFilePath = true; break;
                    case "--pdl": objQueue.PDLType = strValue; PDLTypeSwitch = true; break;
                    case "--force": objQueue.PDLTypeForce = true; break;
                    case "-m": objQueue.MigrationSwitch = true; break;
                    case "-e": objQueue.ExportSwitch = true; break;
                    case "-i": objQueue.ImportSwitch = true; break;
                    // --csv with remove fails the guard and falls to default as invalid.
                    case "--csv" when strCommand != "remove": strCsv = strValue; break;
                    default: InvalidArgument(strOption); return;
                }
            }
            // A CSV run skips the required-argument check and stores the file in all three CSV
            // fields, with the flags telling which command it is for.
            if (strCsv != null)
            {
                FetchFromCsv = new csvoperations { InstallCsv = strCsv, UpdateCsv = strCsv, MigrateCsv = strCsv };
                InstallCsv = strCommand == "install";
                UpdateCsv = strCommand == "update";
                MigrateCsv = strCommand == "migrate";
                return;
            }
            string strMissing = FindMissingArgument(strCommand, objQueue);
            if (strMissing != null)
            {
                Console.WriteLine("Missing argument: " + strMissing);
                logger.Warn("Missing argument: " + strMissing, "VPopulateOptionsInfo");
                return;
            }
            switch (strCommand)
            {
                case "install": Install = objQueue; InstallState = true; break;
                case "update": Update = objQueue; break;
                case "remove": Remove = objQueue; break;
                default: Migrate = objQueue; break;
            }
        }

        /// <summary>
        /// Returns the first missing option text, in check order. Migrate needs one of -m, -e, -i,
        /// plus -f for -m or -i; other commands need -n, and install also needs -d, -p and, unless
        /// --nd, -f. Example: install -n Q1 gives -d.
        /// </summary>
        private static string FindMissingArgument(string strCommand, QueueOptions objQueue)
        {
            if (strCommand == "migrate")
            {
                if (!objQueue.MigrationSwitch && !objQueue.ExportSwitch && !objQueue.ImportSwitch) return "-m, -e or -i";
                return (objQueue.MigrationSwitch || objQueue.ImportSwitch) && objQueue.DriverPath == null ? "-f" : null;
            }
            if (objQueue.QueueName == null) return "-n";
            if (strCommand != "install") return null;
            if (objQueue.DriverName == null) return "-d";
            if (objQueue.PortName == null) return "-p";
            return !objQueue.NoDriver && objQueue.DriverPath == null ? "-f" : null;
        }

        private void InvalidArgument(string strOption)
        {
            Console.WriteLine("Invalid argument: " + strOption);
            logger.Warn("Invalid argument: " + strOption, "VPopulateOptionsInfo");
            PrintUsage();
        }

        private void PrintUsage()
        {
            Help = true;
            Console.WriteLine(@"Usage: HPPrintManagement COMMAND [OPTIONS]
  install -f INF -n QUEUE -d DRIVER -p PORT [-t TYPE] [-a ADDRESS] [--np] [--snmpcom C] [--portnum N] [-s SHARE]
          [-c COMMENT] [-l LOCATION] [--x] [--nd] [-o] [--bidi] [--cfg FILE] [--log PATH]
  update -n QUEUE [--bidi] [--cfg FILE] [--pdl TYPE [--force]]
  remove -n QUEUE
  migrate -m|-e|-i [-f INF] [-d DRIVER]
  install|update|migrate --csv FILE
CSV columns:
  install: DriverPath,QueueName,DriverName,ShareName,PortName,PortType,PortAddress,ExistingPort,SNMPCommunity,
           PortNumber,Comment,Location,Strict,InstallDriver,Upgrade,ConfigFile
  update: QueueName,Bidi,PreConfig,ConfigFile
  migrate: QueueName,DriverPath");
        }
    }
}
