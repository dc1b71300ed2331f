/*
 * Wraps a single bool in a class so it can travel as a reference.
 */
namespace SMSPanel.Common
{
    public class BoolClass
    {
        public bool Value { get; set; }
    }
}
