/*
 * Pairs a service name with a flag saying whether it should stop.
 */
namespace SMSPanel.Common
{
    public class EmergencyStop
    {
        public string ServiceName { get; set; }
        public bool Stop { get; set; }
    }
}
