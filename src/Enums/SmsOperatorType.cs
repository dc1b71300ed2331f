/*
 * Defines SMS operator categories, each carrying a Description attribute that holds its display
 * label.
 */
using System.ComponentModel;

namespace SMSPanel.Common.Enums
{
    public enum SmsOperatorType
    {
        /// <summary>
        /// None uses -10 and an empty label, which keeps it apart from the numbered categories 1 to
        /// 6.
        /// </summary>
        [Description("")]
        None = -10,
        [Description("نیوز")]
        News = 1,
        [Description("سیم کارد")]
        SimCard = 2,
        [Description("عمومی خدماتی")]
        Public_Khadamati = 3,
        [Description("عمومی تبلیغاتی")]
        Public_Tablighati = 4,
        [Description("اختصاصی خدماتی")]
        Dedicated_Khadamati = 5,
        [Description("اختصاصی تبلیغاتی")]
        Dedicated_Adevertise = 6,
    }
}
