/*
 * Holds one command's parsed queue options; the TCP type, community public and port 9100 stay when
 * the matching option is absent or empty.
 */
namespace IXVEVO.Driver.Tools.PrintManagementLib
{
    public class QueueOptions
    {
        public string DriverPath, QueueName, DriverName, ShareName, PortName, PortAddress, Comment, Location, ConfigFile, LogFilePath, PDLType;
        public string PortType = "TCP";
        public string SNMPCommunity = "public";
        public int PortNumber = 9100;
        public bool NoPort, StrictQSwitch, NoDriver, UpgradeSwitch, PDLTypeForce, MigrationSwitch, ExportSwitch, ImportSwitch;
    }
}
