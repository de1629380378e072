/*
 * Runs a command-line tool that installs, updates, removes and migrates print queues, either from
 * one set of arguments or from the rows of a CSV file. Main parses the arguments into Options.
 * With a CSV source, each row becomes its own argument array, which is parsed again and passed to
 * ProcessCommands. ProcessCommands then dispatches to migration, export, import, install, update
 * or uninstall. Migration reads the static csvQueueNames and csvMigSwt, so ProcessMigrateCsv must
 * fill them before its generated command runs. At the end the console waits for Enter or closes
 * itself after an eight-second countdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Driver.Tools.PowershellCmdProcessor;
using IXVEVO.Driver.Tools.PrintManagementLib;
using IXVEVO.Driver.Tools.PrintQueueAttributes;
using Microsoft.VisualBasic.FileIO;
using IPowerShellEx = IXVEVO.Driver.Tools.PowershellCmdProcessor.IPowerShellEx;


namespace IXVEVO.Driver.Tools.PrintManagement
{
    class Program
    {
        /// <summary>
        /// Queue names collected from the migrate CSV. Migration keeps only the printers whose
        /// names appear here, so the list must be filled before the migrate command runs.
        /// </summary>
        public static List<string> csvQueueNames;
        /// <summary>
        /// Set only by ProcessMigrateCsv when the file exists. It makes Migration filter the found
        /// printers and call InitializeInstall(true), and it stays set for the rest of the run.
        /// </summary>
        public static bool csvMigSwt;
        static void Main(string[] args)
        {
            Options objOptions = new Options();
            // Created here, so the list is empty until a migrate CSV is read.
            csvQueueNames = new List<string>();
            if (args.Length > 0)
            {
                objOptions.VPopulateOptionsInfo(args);
                // A CSV source replaces the command given on the command line, and each row
                // becomes a separate command. When Help is set together with a CSV source, nothing
                // is run.
                if (objOptions.FetchFromCsv != null)
                {
                    List<string[]> newargs = new List<string[]>();
                    if (!objOptions.Help)
                    {
                        // Only one CSV kind is processed per run, checked in the order install,
                        // migrate, update.
                        if (objOptions.InstallCsv)
                        {
                            ProcessInstallCsv(objOptions, newargs);
                        }
                        else if (objOptions.MigrateCsv)
                        {
                            // Besides filling newargs, this also sets csvMigSwt and csvQueueNames,
                            // which the migrate command run below depends on.
                            ProcessMigrateCsv(objOptions, newargs);
                        }
                        else if (objOptions.UpdateCsv)
                        {
                            ProcessUpdateCsv(objOptions, newargs);
                        }
                        // Each generated array is parsed into a fresh Options object, so no flags
                        // carry over from one row to the next.
                        foreach (var param in newargs)
                        {
                            Options Options = new Options();
                            Options.VPopulateOptionsInfo(param);
                            ProcessCommands(Options);
                        }
                    }
                }
                else ProcessCommands(objOptions);
            }
            else
            {
                // With no arguments, only a single help argument is parsed and no command is
                // processed.
                objOptions.VPopulateOptionsInfo(new String[] { "help" });
            }
            // The token source cancels itself after this many seconds, which ends the countdown.
            // The key-wait task is not stopped by the token once it has started, because ReadLine
            // does not observe it.
            int timeout = 8;
            var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(timeout)).Token;

            var computation = Task.Run(() =>
            {
                Console.WriteLine("Close now by entering any key or wait to close automatically.");
                Console.ReadLine();
            }, cancellationToken);
            var autoClose = AutoClose(timeout, TimeSpan.FromSeconds(1), cancellationToken);
            // Main returns as soon as the user enters a line or the countdown ends, and the
            // process exits then.
            Task.WaitAny(autoClose, computation);
        }

        /// <summary>
        /// Autoclosing console timeout(seconds).
        /// </summary>
        private static async Task AutoClose(int counterEndValue, TimeSpan interval, CancellationToken cancellationToken)
        {
            // Counts down one interval at a time and shows the remaining value in the console
            // title. With 8 and one second, the title shows 8, 7 and so on down to 1 before the
            // method returns.
            while (counterEndValue > 0)
            {
                Console.Title = $"Will autoclose in {counterEndValue} seconds";

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // If the token fires during the delay, the cancellation exception is swallowed
                // without decrementing. The next pass then sees IsCancellationRequested and
                // returns.
                try
                {
                    await Task.Delay(interval, cancellationToken);
                    counterEndValue--;
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Check if Ip address entered resolves properly
        /// </summary>
        /// <param name="PortAddress"></param>
        /// <returns>boolean</returns>
        public static bool CheckValidAddress(string PortAddress)
        {
            // Any failure is caught and reported as false. This covers a name that cannot be
            // resolved and a name that resolves to no addresses, where ElementAt(0) throws.
            try
            {
                IPAddress[] ipAddresses = Dns.GetHostAddresses(PortAddress);
                using Ping ping = new Ping();
                // Only the first resolved address is pinged; the other addresses are never tried.
                PingReply reply = ping.Send(ipAddresses.ElementAt(0));
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    logger.Info("Port Address entered: " + PortAddress + " Ping status: Success", "CheckValidAddress");
                    return true;
                }
                else
                {
                    logger.Info("Port Address entered: " + PortAddress + " Ping status: fail", "CheckValidAddress");
                    return false;
                }

            }
            catch (Exception ex)
            {
                logger.Error("Address validation failed." + ex, "CheckValidAddress");
                return false;
            }

        }

        /// <summary>
        /// Process the commands held in the Options object
        /// </summary>
        /// <param name="objOptions"></param>
        private static void ProcessCommands(Options objOptions)
        {
            // Branches are tried in a fixed order of precedence: migrate, export, import, install,
            // update, remove. Only the first match runs.
            if (!objOptions.Help)
            {
                if (objOptions.Migrate != null && objOptions.Migrate.MigrationSwitch)
                {
                    Migration(objOptions);
                }
                else if (objOptions.Migrate != null && objOptions.Migrate.ExportSwitch)
                {
                    RemoteExportMigration(objOptions);
                }
                else if (objOptions.Migrate != null && objOptions.Migrate.ImportSwitch)
                {
                    RemoteImportMigration(objOptions);
                }
                else if (objOptions.InstallState)
                {
                    Console.WriteLine("Command Line Arguments are valid.");
                    // Here LogFilePath is a flag; the actual path comes from Install.LogFilePath.
                    // Without the flag, the log is named installer in the current directory.
                    if (objOptions.LogFilePath)
                    {
                        logger.configureLogFileName(objOptions.Install.LogFilePath);
                        logger.Info("Command Line Arguments are valid.", "ProcessCommands");
                    }
                    else
                    {
                        logger.configureLogFileName(Directory.GetCurrentDirectory() + @"\installer");
                        logger.Info("Command Line Arguments are valid.", "ProcessCommands");
                    }
                    var objShellCommandGenerator = new PowerShellCommandGenerator(objOptions);
                    // In strict mode, an empty name from QueueNameGenerator means the requested
                    // queue name is already taken, and nothing further runs for this command.
                    if (objOptions.Install.StrictQSwitch)
                    {
                        string queueName = objShellCommandGenerator.QueueNameGenerator(objOptions.Install.QueueName);
                        if (string.IsNullOrEmpty(queueName))
                        {
                            Console.WriteLine("Queue name already exists, aborting..");
                            logger.Error("StrictMode selected : Queue name already exists, aborting..", "ProcessCommands");
                            return;
                        }
                    }
                    if (objOptions.Install.UpgradeSwitch)
                    {
                        objShellCommandGenerator.ProcessUpgrade();
                    }
                    else
                    {
                        // For a TCP port whose address cannot be resolved and pinged, the SNMP
                        // option is disabled before installing. A null address skips the check.
                        if (objOptions.Install.PortType == "TCP" && objOptions.Install.PortAddress != null && !CheckValidAddress(objOptions.Install.PortAddress))
                        {
                            objOptions.DisableSNMPEnable = true;
                        }
                        // A result of zero means success. Bidi configuration and pre-config
                        // settings are applied only after a successful install.
                        int operationState = objShellCommandGenerator.ProcessTheInstallation();
                        if (operationState == 0 && objOptions.Bidi)
                        {
                            UpdateNow updateObj = new UpdateNow();
                            updateObj.updateConfiguration(objOptions.Install.QueueName);
                        }
                        if (objOptions.PreConfigState && operationState == 0)
                        {
                            if (!objShellCommandGenerator.ProcessPreConfig())
                            {
                                Console.WriteLine("Error processing Pre-Config Settings.");
                                logger.Error("Error processing Pre-Config Settings.", "ProcessCommands");
                                return;
                            }
                        }
                    }
                }
                else if (objOptions.Update != null)
                {
                    // The update actions are independent: Bidi, pre-config and PDL changes each
                    // run when their own option is set. A pre-config failure is logged but does
                    // not stop the PDL update.
                    if (objOptions.Bidi)
                    {
                        UpdateNow updateObj = new UpdateNow();
                        updateObj.updateConfiguration(objOptions.Update.QueueName);
                    }
                    if (objOptions.PreConfigState)
                    {
                        Console.WriteLine("Command Line Arguments are valid.");
                        logger.Info("Command Line Arguments are valid.", "ProcessCommands");
                        var objShellCommandGenerator = new PowerShellCommandGenerator(objOptions);
                        Console.WriteLine("Applying Pre-Config Settings..");
                        if (!objShellCommandGenerator.ProcessPreConfig())
                        {
                            Console.WriteLine("Update process aborted.");
                            logger.Error("Update process aborted.", "ProcessCommands");
                        }
                    }
                    if (objOptions.PDLTypeSwitch == true)
                    {
                        UpdateNow obj = new UpdateNow();
                        obj.updatePDL(objOptions.Update.QueueName, objOptions.Update.PDLType, objOptions.Update.PDLTypeForce);
                    }
                }

                else if (objOptions.Remove != null)
                {
                    Console.WriteLine("Command Line Arguments are valid.");
                    logger.Info("Command Line Arguments are valid.", "ProcessCommands");
                    // Removal has no extra validation here; the generator handles the whole
                    // uninstall.
                    var objShellCommandGenerator = new PowerShellCommandGenerator(objOptions);
                    objShellCommandGenerator.ProcessUninstall();
                }
                else
                {
                    Console.WriteLine("Process ABorted.");
                    logger.Warn("Process Aborted.", "ProcessCommands");
                }
            }
        }


        /// <summary>
        /// Finds installed printers through FindQAttributes, optionally narrows them to the CSV
        /// list, then reinstalls them through InstallHelper. A result of 100 from
        /// FindQAttributesForHP means no valid printers were found. The CSV filter runs before that
        /// check.
        /// </summary>
        private static void Migration(Options Options)
        {
            FindQAttributes objFindQAttributes = new FindQAttributes();
            var operationState = objFindQAttributes.FindQAttributesForHP();          
            List<String> removeqList = new List<String>();
            if (csvMigSwt)
            {
                // Names to drop are collected first and removed afterwards, because a dictionary
                // cannot change while it is being enumerated. For example, found printers A, B and
                // C with CSV names A and C leave only A and C.
                foreach (var pair in FindQAttributes.PrinterDict)
                {
                    if (!csvQueueNames.Contains(pair.Key))
                    {
                        removeqList.Add(pair.Key);
                    }
                }
                foreach (var printer in removeqList)
                {
                    FindQAttributes.PrinterDict.Remove(printer);
                }
            }
            if (operationState == 100)
            {
                Console.WriteLine("No Valid Printers found .. exiting..");
                logger.Error("No Valid Printers found .. exiting..", "Migration");
                return;
            }
            else
            {
                InstallHelper objInstall = new InstallHelper(Options);
                // A CSV-driven migration calls the overload with true; otherwise the parameterless
                // form is used.
                if (!csvMigSwt) operationState = objInstall.InitializeInstall();
                else operationState = objInstall.InitializeInstall(true);
                if (operationState == 0)
                {
                    // The driver config file is copied only after a successful install.
                    initilizeCoreDriverLogs();
                    Console.WriteLine("Migration Completed Successfully.");
                    logger.Info("Migration Completed Successfully.", "Migration");
                }
                else
                {
                    Console.WriteLine("Migration Failed");
                    logger.Fatal("Migration Failed", "Migration");
                }
            }
        }

        /// <summary>
        /// Finds local printers, prepares them with InitializeExport and writes their attributes to
        /// XML. Success is reported only if the XML write also returns true; a false write prints
        /// nothing.
        /// </summary>
        private static void RemoteExportMigration(Options Options)
        {
            FindQAttributes objFindQAttributes = new FindQAttributes();
            var operationState = objFindQAttributes.FindQAttributesForHP();
            if (operationState == 100)
            {
                Console.WriteLine("No Valid Printers found .. exiting..");
                logger.Error("No Valid Printers found .. exiting..", "RemoteExportMigration");
                return;
            }
            else
            {
                InstallHelper objInstall = new InstallHelper(Options);
                operationState = objInstall.InitializeExport();
                if (operationState == 0)
                {
                    XMLHelper xmlHelper = new XMLHelper();
                    if (xmlHelper.WriteQAttributesToXML())
                    {
                        Console.WriteLine("Successfully Exported all selected Print Queues.");
                        logger.Info("Successfully Exported all selected Print Queues.", "RemoteExportMigration");
                    }
                }
                else
                {
                    Console.WriteLine("Export of print Queue failed!");
                    logger.Error("Export of print Queue failed!", "RemoteExportMigration");
                }
            }

        }

        private static void RemoteImportMigration(Options Options)
        {
            XMLHelper xmlHelper = new XMLHelper();
            // The shared printer dictionary is replaced by the XML contents. A null result counts
            // as failure, and nothing is installed.
            FindQAttributes.PrinterDict = xmlHelper.FindQAttributesFromXML();
            if (FindQAttributes.PrinterDict != null)
            {
                InstallHelper objInstall = new InstallHelper(Options);
                var operationState = objInstall.InitializeImportInstall();
                if (operationState == 0)
                {
                    initilizeCoreDriverLogs();
                    Console.WriteLine("Migrated all Queues successfully.");
                    logger.Info("Migrated all Queues successfully.", "RemoteImportMigration");
                }
                else
                {
                    Console.WriteLine("Import of print Queue failed!");
                    logger.Error("Import of print Queue failed!", "RemoteImportMigration");
                }

            }
            else
            {
                Console.WriteLine("Import of print Queue failed!");
                logger.Error("Import of print Queue failed!", "RemoteImportMigration");
            }
        }

        /// <summary>
        /// Copies the first .config file from the architecture folder into the driver folder under
        /// local application data, overwriting any existing copy. Every error is only logged.
        /// </summary>
        private static void initilizeCoreDriverLogs()
        {
            try
            {
                var driverpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                driverpath = Path.Combine(driverpath, @"IXVEVO NextGen Universal Printing PCL6\hpgu4pee1a1b.exe.config");
                string folderName = "";
                if (System.Environment.Is64BitOperatingSystem == true)
                    folderName = "amd64\\";
                else folderName = "x86\\";

                // The folder path is relative, so it resolves against the current directory. A
                // missing folder throws, which is caught and logged.
                string[] pathArray = Directory.GetFiles(folderName, "*.config");
                if (pathArray != null && pathArray.Length > 0)
                {
                    // Only the first match is copied. With several .config files, which one is
                    // used depends on the order from Directory.GetFiles.
                    File.Copy(pathArray[0], driverpath, true);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error Copying Config File", ex, "initilizeCoreDriverLogs");
            }
        }

        /// <summary>
        /// Turns each data row of the install CSV into an install argument array appended to
        /// newargs. Columns 0 to 6 and 8 to 11 map straight to option values, and columns 7, 12, 13
        /// and 14 are yes/no switches. Column 15 is an optional config path. Every row needs at
        /// least 16 fields, or the indexing throws.
        /// </summary>
        private static void ProcessInstallCsv(Options objOptions, List<string[]> newargs)
        {
            string path = objOptions.FetchFromCsv.InstallCsv;
            if (File.Exists(path))
            {
                using (TextFieldParser csvParser = new TextFieldParser(path))
                {
                    csvParser.SetDelimiters(new string[] { "," });
                    csvParser.HasFieldsEnclosedInQuotes = true;
                    // The first line is read raw and discarded as the header row.
                    csvParser.ReadLine();
                    while (!csvParser.EndOfData)
                    {
                        string[] fields = csvParser.ReadFields();
                        List<string> argList = new List<string>();                       

                        argList.Add("install");
                        argList.Add("-f");
                        argList.Add(fields[0]);
                        argList.Add("-n");
                        argList.Add(fields[1]);
                        argList.Add("-d");
                        argList.Add(fields[2]);
                        argList.Add("-s");
                        argList.Add(fields[3]);
                        argList.Add("-p");
                        argList.Add(fields[4]);
                        argList.Add("-t");
                        argList.Add(fields[5]);
                        argList.Add("-a");
                        argList.Add(fields[6]);
                        // The yes tests are case-insensitive substring matches. So YES or yes
                        // please counts, while no or an empty cell does not.
                        if (fields[7].IndexOf("yes", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            argList.Add("--np");
                        }
                        argList.Add("--snmpcom");
                        argList.Add(fields[8]);
                        argList.Add("--portnum");
                        argList.Add(fields[9]);
                        argList.Add("-c");
                        argList.Add(fields[10]);
                        argList.Add("-l");
                        argList.Add(fields[11]);
                        if (fields[12].IndexOf("yes", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            argList.Add("--x");
                        }
                        // This column is inverted: --nd is added when the cell does not contain
                        // yes.
                        if (fields[13].IndexOf("yes", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            argList.Add("--nd");
                        }
                        if (fields[14].IndexOf("yes", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            argList.Add("-o");
                        }
                        // An empty last column adds no --cfg pair. For example, cells yes, no, yes
                        // and empty in columns 12 to 15 give --x --nd -o and no config.
                        if (fields[15] != "") 
                        { 
                            argList.Add("--cfg"); 
                            argList.Add(fields[15]); 
                        }
                        newargs.Add(argList.ToArray());
                    }

                }
            }
            else Console.WriteLine("Csv file doesn't exist");
        }

        /// <summary>
        /// Builds one update argument array per data row, using the queue name from column 0 and
        /// adding --bidi when column 1 says yes. It adds --cfg with column 3 only when column 2
        /// says yes, so column 3 is read only in that case.
        /// </summary>
        private static void ProcessUpdateCsv(Options objOptions, List<string[]> newargs)
        {
            string path = objOptions.FetchFromCsv.UpdateCsv;
            if (File.Exists(path))
            {
                using (TextFieldParser csvParser = new TextFieldParser(path))
                {
                    csvParser.SetDelimiters(new string[] { "," });
                    csvParser.HasFieldsEnclosedInQuotes = true;
                    csvParser.ReadLine();
                    while (!csvParser.EndOfData)
                    {
                        string[] fields = csvParser.ReadFields();
                        List<string> argList = new List<string>();

                        argList.Add("update");
                        argList.Add("-n");
                        argList.Add(fields[0]);
                        if (fields[1].IndexOf("yes", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            argList.Add("--bidi");
                        }
                        if (fields[2].IndexOf("yes", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            argList.Add("--cfg");
                            argList.Add(fields[3]);
                        }

                        newargs.Add(argList.ToArray());
                    }

                }
            }
            else Console.WriteLine("Csv file doesn't exist");
        }

        /// <summary>
        /// Unlike the other readers, this produces a single migrate command for the whole file. It
        /// records every listed queue name in csvQueueNames for Migration to filter on.
        /// </summary>
        private static void ProcessMigrateCsv(Options objOptions, List<string[]> newargs)
        {
            string path = objOptions.FetchFromCsv.MigrateCsv;
            if (File.Exists(path))
            {
                // Set before parsing, so Migration filters even when no row qualifies. An empty
                // csvQueueNames then removes every found printer.
                csvMigSwt = true;
                using (TextFieldParser csvParser = new TextFieldParser(path))
                {
                    csvParser.SetDelimiters(new string[] { "," });
                    csvParser.HasFieldsEnclosedInQuotes = true;
                    csvParser.ReadLine();
                    List<string> argList = new List<string>();
                    string remoteParent = string.Empty;
                    while (!csvParser.EndOfData)
                    {
                        string[] fields = csvParser.ReadFields();
                        // Rows with an empty first or second cell are skipped. The remote parent
                        // kept is the second cell of the last accepted row.
                        if (!fields[0].Equals("") && !fields[1].Equals(""))
                        {
                            remoteParent = fields[1];
                            csvQueueNames.Add(fields[0]);
                        }

                    }

                    // Built after the loop, so the array is added even when no row qualified; in
                    // that case -f gets an empty string.
                    argList.Add("migrate");
                    argList.Add("-m");
                    argList.Add("-f");
                    argList.Add(remoteParent);
                    newargs.Add(argList.ToArray());
                }
            }
            else Console.WriteLine("Csv file doesn't exist");
        }

    }
}
