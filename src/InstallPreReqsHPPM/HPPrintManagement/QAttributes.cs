/*
 * Holds one queue's printer and port values, all as strings.
 */
namespace IXVEVO.Driver.Tools.PrintQueueAttributes
{
    public class QAttributes
    {
        public string Name, DriverName, PortName, PortAddress, PortNumber, SNMPCommunity, Comment, Location, ShareName;
    }
}
