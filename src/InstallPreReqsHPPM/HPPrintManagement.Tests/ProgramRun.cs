/*
 * Runs the built program as a child process in a per-instance temporary folder. That folder is the
 * working directory and, through PRINTSPOOLER_STATE, also holds the spooler state file. State
 * reads that JSON back for assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace IXVEVO.Driver.Tools.PrintManagement.Tests
{
    public class ProgramRun
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets a fresh empty
        /// folder.
        /// </summary>
        public string Folder = Directory.CreateTempSubdirectory().FullName + "/";
        public string Input = "";

        public string Run(params string[] args)
        {
            ProcessStartInfo objStart = new ProcessStartInfo("dotnet", args.Prepend(AppContext.BaseDirectory + "HPPrintManagement.dll")) { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            objStart.Environment["PRINTSPOOLER_STATE"] = Folder + "state.json";
            using (Process objProcess = Process.Start(objStart))
            {
                objProcess.StandardInput.Write(Input);
                // Closing stdin lets prompts see end of input instead of waiting once Input is
                // used up.
                objProcess.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full pipe from blocking the child.
                string strOutput = objProcess.StandardOutput.ReadToEnd();
                objProcess.WaitForExit();
                return strOutput;
            }
        }

        public void Write(string name, string text)
        {
            File.WriteAllText(Folder + name, text);
        }

        /// <summary>
        /// Values of keys under a spooler state path, or null.
        /// </summary>
        public string State(string path, params string[] keys)
        {
            JsonNode objNode = JsonNode.Parse(File.Exists(Folder + "state.json") ? File.ReadAllText(Folder + "state.json") : "{}");
            foreach (string strKey in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                objNode = objNode?[strKey];
            }
            // Keys are joined by spaces, with missing ones left empty; an existing node with no
            // keys gives "", and an empty path names the root, so State("", "Printers") returns
            // that object's JSON text.
            return objNode == null ? null : string.Join(" ", keys.Select(key => objNode[key]?.ToString()));
        }
    }
}
