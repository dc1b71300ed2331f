/*
 * Operators a number can be classed as; Unknown, value 0, is the default.
 */
namespace SMSPanel.Common.Enums
{
    public enum OperatorType
    {
        Unknown,
        HamraheAval,
        Irancell,
        Rightel,
    }
}
