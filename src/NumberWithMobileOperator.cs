/*
 * Holds a phone number, its sending cost, and a mobile operator that may be absent.
 */
using System.ComponentModel.DataAnnotations;
using SMSPanel.Common.Enums;

namespace SMSPanel.Common
{
    public class NumberWithMobileOperator
    {
        public string Number { get; set; }

        public decimal Cost { get; set; }

        public OperatorType? MobileOperator { get; set; }
    }
}
