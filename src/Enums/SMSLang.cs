/*
 * Language of a message text; EN, value 0, is the default.
 */
namespace SMSPanel.Common.Enums
{
    public enum SMSLang
    {
        EN,
        FA,
    }
}
