/*
 * Holds the three CSV file paths that choose install, update or migrate batch processing.
 */
namespace IXVEVO.Driver.Tools.PrintManagement
{
    public class csvoperations
    {
        public csvoperations()
        {

        }

        public string InstallCsv { get; set; }

        public string UpdateCsv { get; set; }

        public string MigrateCsv { get; set; }
    }

}
