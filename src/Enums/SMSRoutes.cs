/*
 * Lists the routes an SMS line can use. Most members carry their number prefix as a Description
 * and a few carry a pattern a line number must match; EnumExtensionMethods reads both.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SMSPanel.Common.Enums
{
    /// <summary>
    /// The values are the SMSRoutes_ID of dbo.SMSLines.
    /// </summary>
    public enum SMSRoutes
    {
        /// <summary>
        /// Unknown has neither attribute, so GetDescription gives "Unknown" and
        /// GetRegularExpressionPattern gives null.
        /// </summary>
        Unknown = 0,
        [Description("1000")]
        Route1000 = 1,
        [Description("2000")]
        Route2000 = 2,
        [Description("3000")]
        Route3000 = 3,
        [Description("4000")]
        Route4000 = 4,
        [Description("5000")]
        [RegularExpression(@"^5000\d+$")]
        Route5000 = 5,
        [Description("6000")]
        Route6000 = 6,
        [Description("7000")]
        Route7000 = 7,
        [Description("8000")]
        Route8000 = 8,
        [Description("9000")]
        Route9000 = 9,
        /// <summary>
        /// A landline with its area code.
        /// </summary>
        [RegularExpression(@"^(0|98)?[1-8]\d{9}$")]
        FixedLine = 10,
        /// <summary>
        /// These three members have no attributes: their description is the member name and their
        /// pattern is null.
        /// </summary>
        IrancellBtsRoute = 11,
        SimCard = 12,
        News = 13,
        /// <summary>
        /// Any number that fits Route5000's ^5000\d+$ also fits this looser pattern; for example,
        /// 50001234 matches both.
        /// </summary>
        [RegularExpression(@"^50\d+$")]
        RahyabPayamGostaran5000 = 14,
    }
}
