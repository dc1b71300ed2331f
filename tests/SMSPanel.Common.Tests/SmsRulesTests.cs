/*
 * Checks the SMS rules in CommonHelper against fixed sample data: mobile operator detection and
 * counting, message language, page counts, the route chosen for a sender line, and
 * Persian-to-Gregorian date conversion. Each theory row is one worked case, so the expected values
 * record the rules themselves.
 */
using System;
using SMSPanel.Common;
using SMSPanel.Common.Enums;
using Xunit;

namespace SMSPanel.Common.Tests
{
    public class SmsRulesTests
    {
        /// <summary>
        /// Operator detection depends on the prefix after normalising the number: the same 0912,
        /// 0935 and 0921 prefixes resolve the same way in the 0, +98, 0098, 98 and bare 9 forms.
        /// </summary>
        [Theory]
        [InlineData("09121234567", OperatorType.HamraheAval)]
        [InlineData("09901234567", OperatorType.HamraheAval)]
        [InlineData("09211234567", OperatorType.Rightel)]
        [InlineData("09351234567", OperatorType.Irancell)]
        [InlineData("09011234567", OperatorType.Irancell)]
        [InlineData("+989121234567", OperatorType.HamraheAval)]
        [InlineData("00989351234567", OperatorType.Irancell)]
        [InlineData("989211234567", OperatorType.Rightel)]
        [InlineData("9901234567", OperatorType.HamraheAval)]
        [InlineData("12345", OperatorType.Unknown)]
        public void GetOperatorType_ByPrefixAndForm(string mobile, OperatorType expected)
        {
            Assert.Equal(expected, CommonHelper.GetOperatorType(mobile));
        }

        [Fact]
        public void CalcOperatorNumbersCount_CountsEachOperator()
        {
            // Out values come in the order Irancell, HamraheAval, Rightel: 0935 counts for
            // Irancell, 0912 and 990 for HamraheAval, +98921 for Rightel, and "123" for none,
            // giving (1, 2, 1).
            CommonHelper.CalcOperatorNumbersCount(new[] { "09121234567", "9901234567", "09351234567", "+989211234567", "123" },
                out var irancell, out var hamrahAval, out var rightel);
            Assert.Equal((1, 2, 1), (irancell, hamrahAval, rightel));

            CommonHelper.CalcOperatorNumbersCount("09211234567", out irancell, out hamrahAval, out rightel);
            Assert.Equal((0, 0, 1), (irancell, hamrahAval, rightel));
        }

        [Fact]
        public void GetSmsLang_PersianWhenAnyCharIsNotLatin()
        {
            Assert.Equal(SMSLang.EN, CommonHelper.GetSmsLang("Hello"));
            Assert.Equal(SMSLang.FA, CommonHelper.GetSmsLang("Hello سلام"));
        }

        /// <summary>
        /// Persian text on a 1000 line fits 70 characters in one page; 3000 lines take 134 for two
        /// pages and 202 for four, which is 67 per page. Latin text on a 1000 line fits 160 in one
        /// page and 313 needs three pages. On a 2000 line, 132 Latin characters need two pages and
        /// 133 Persian characters need three.
        /// </summary>
        [Theory]
        [InlineData("1000123", 'س', 70, 1)]
        [InlineData("1000123", 'س', 71, 2)]
        [InlineData("3000123", 'س', 134, 2)]
        [InlineData("3000123", 'س', 135, 3)]
        [InlineData("3000123", 'س', 202, 4)]
        [InlineData("1000123", 'a', 160, 1)]
        [InlineData("1000123", 'a', 161, 2)]
        [InlineData("1000123", 'a', 313, 3)]
        [InlineData("2000123", 'a', 132, 2)]
        [InlineData("2000123", 'س', 133, 3)]
        public void GetSmsPageCount_BySenderLanguageAndLength(string sender, char letter, int length, int pages)
        {
            Assert.Equal(pages, CommonHelper.GetSmsPageCount(new string(letter, length), sender));
        }

        [Fact]
        public void GetSmsPageCount_CountsCrlfOnce()
        {
            // The text has 34 + 2 + 35 = 71 characters, but the CR LF pair counts as one, so it is
            // 70 and fits one page on a 2000 line.
            var text = new string('a', 34) + "\r\n" + new string('b', 35);
            Assert.Equal(1, CommonHelper.GetSmsPageCount(text, "2000123"));
        }

        /// <summary>
        /// A ten-digit 3000 number is FixedLine, not Route3000, and so is a number with a leading
        /// 0. Named lines such as BTS, SimCard and News are matched by their text.
        /// </summary>
        [Theory]
        [InlineData("10001234", SMSRoutes.Route1000)]
        [InlineData("30001234", SMSRoutes.Route3000)]
        [InlineData("40001234", SMSRoutes.Route4000)]
        [InlineData("50001234", SMSRoutes.Route5000)]
        [InlineData("60001234", SMSRoutes.Route6000)]
        [InlineData("70001234", SMSRoutes.Route7000)]
        [InlineData("80001234", SMSRoutes.Route8000)]
        [InlineData("3000123451", SMSRoutes.FixedLine)]
        [InlineData("02188776655", SMSRoutes.FixedLine)]
        [InlineData("5012345", SMSRoutes.RahyabPayamGostaran5000)]
        [InlineData("BTS", SMSRoutes.IrancellBtsRoute)]
        [InlineData("IrancellBtsRoute1", SMSRoutes.IrancellBtsRoute)]
        [InlineData("SimCard12", SMSRoutes.SimCard)]
        [InlineData("News3", SMSRoutes.News)]
        public void StringToSmsRoute_LinesThatNeedNoDatabase(string line, SMSRoutes expected)
        {
            Assert.Equal(expected, CommonHelper.StringToSmsRoute(line));
        }

        [Fact]
        public void GetSmsRoute_UnknownWhenNoRuleTakesTheLine()
        {
            // StringToSmsRoute throws on a line that no rule matches, while GetSmsRoute turns the
            // same case into Unknown.
            Assert.Throws<SystemException>(() => CommonHelper.StringToSmsRoute("95001234"));
            Assert.Equal(SMSRoutes.Unknown, CommonHelper.GetSmsRoute("95001234"));
        }

        [Fact]
        public void PersianDateToMiladi_YearFirstOrLast()
        {
            // 1402/01/01 in the Persian calendar is 21 March 2023.
            var expected = new DateTime(2023, 3, 21);
            Assert.Equal(expected, CommonHelper.PersianDateToMiladi("1402/01/01"));
            Assert.Equal(expected, CommonHelper.PersianDateToMiladi("01/01/1402"));
            Assert.Equal(expected, CommonHelper.PersianDateToMiladi("1402-01-01"));
            // A two-digit year 02 is expected to read as 1402. A date with only two parts gives
            // null.
            Assert.Equal(expected, CommonHelper.PersianDateToMiladi("02/01/01"));
            Assert.Null(CommonHelper.PersianDateToMiladi("1402/01"));
        }

        [Fact]
        public void PersianDateTimeToMiladi_WithTime()
        {
            Assert.Equal(new DateTime(2023, 3, 21, 10, 20, 0), CommonHelper.PersianDateTimeToMiladi("1402/01/01 10:20"));
            // The year may be first or last and the separator may be / or -, and seconds are
            // optional.
            Assert.Equal(new DateTime(2023, 3, 21, 10, 20, 30), CommonHelper.PersianDateTimeToMiladi("01-01-1402 10:20:30"));
        }
    }
}
