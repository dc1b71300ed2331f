/*
 * Bundles stateless helpers for an SMS panel: it classifies mobile numbers by operator, detects
 * message language, counts SMS pages, maps sender lines to routes and converts Persian calendar
 * strings to DateTime. It also wraps hashing and encryption and adds a few ASP.NET and XML
 * utilities. The only shared state is the connection string, read when the class is first used.
 * StringToSmsRoute and GetRabbitUniqID each open a fresh SqlConnection through Dapper per call.
 * GetSmsPageCount builds on GetSmsLang, CalcOperatorNumbersCount on GetOperatorType, and
 * GetSmsRoute wraps StringToSmsRoute, which may reach the database.
 */
using Dapper;
using SMSPanel.Common.Enums;
using SMSPanel.Common.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;

namespace SMSPanel.Common
{
    public static class CommonHelper
    {
        /// <summary>
        /// Read once during type initialization from the "SmsPanelContext" entry, so a missing
        /// entry makes the first use of any member of this class fail.
        /// </summary>
        private static readonly string connectionString = ConfigurationManager.ConnectionStrings["SmsPanelContext"].ConnectionString;

        /// <summary>
        /// اپراتور موبایل
        /// </summary>
        /// <param name="mobile">موبایل</param>
        /// <returns></returns>
        public static OperatorType GetOperatorType(string mobile)
        {
            // The number is normalized before the length check, so only the normalized form must
            // be exactly 11 characters; any other length yields Unknown.
            mobile = mobile.FixMobileNumberWithZeroPrefix();
            if (mobile.Length != 11)
                return OperatorType.Unknown;

            // Irancell is the fallback, so an 11-character number with an unlisted prefix such as
            // "094" is still reported as Irancell.
            var result = OperatorType.Irancell;

            // The first three characters decide the operator, e.g. "09121234567" gives "091" and
            // so HamraheAval.
            var prefix = mobile.Substring(0, 3);
            switch (prefix)
            {
                case "091":
                case "099":
                    result = OperatorType.HamraheAval;
                    break;

                case "092":
                    result = OperatorType.Rightel;
                    break;

                case "090":
                case "093":
                    result = OperatorType.Irancell;
                    break;
            }

            return result;
        }

        /// <summary>
        /// زبان پیام
        /// </summary>
        /// <param name="text">متن پیام</param>
        /// <returns></returns>
        public static SMSLang GetSmsLang(string text)
        {
            if (string.IsNullOrEmpty(text))
                return SMSLang.EN;

            // Any character code above 255 marks the text as Persian, so one Persian letter in
            // otherwise Latin text makes it FA.
            var isPersian = text.ToCharArray().Any(c => c > 255);

            return isPersian == false ? SMSLang.EN : SMSLang.FA;
        }

        /// <summary>
        /// تعداد صفحه پیام
        /// </summary>
        /// <param name="text">متن پیام</param>
        /// <param name="sender">مسیر ارسال پیام</param>
        /// <returns></returns>
        public static int GetSmsPageCount(string text, string sender)
        {
            // Null is turned into an empty string so the trim and length logic below run without a
            // null check and return one page.
            if (string.IsNullOrEmpty(text))
                text = string.Empty;

            // Trimming and line-ending normalization happen before measuring, so surrounding
            // spaces do not add pages.
            text = text.Trim().FixCrlf();

            int result;
            var smsLang = GetSmsLang(text);
            var len = text.Length;

            // Up to 70 characters is always one page, whatever the sender; sender is only read
            // when the text is longer than that.
            if (len <= 70)
                result = 1;

            else
                //payam Gostaran
                if (sender.StartsWith("1000") || sender.StartsWith("3000"))
            {
                //Persian
                if (smsLang == SMSLang.FA)
                {
                    //`Test test test test test test test test test test test test test test test test t` --> 2 page = 67*2=134
                    //`Test test test test test test test test test test test test test test test test te` --> 3 page  = (67*2) +17=151
                    if (len <= 134)
                        result = 2;
                    else
                        result = (int)Math.Ceiling((len - 134d) / 67d) + 2;
                }
                //English
                else
                {
                    // English on these senders: 200 characters gives ceiling(40 / 152) + 1 = 2
                    // pages.
                    if (len <= 160)
                        result = 1;
                    else
                        result = (int)Math.Ceiling((len - 160d) / 152d) + 1;
                }
            }
            //other routes
            else
            {
                //`Test test test test test test test test test test test test test test test test t` --> 2 page = 66*2=132
                result = (int)Math.Ceiling(len / 66d);
            }

            // Persian on "1000"/"3000" senders is 2 pages for 71 to 134 characters, then one more
            // per 67: 151 characters gives ceiling(17 / 67) + 2 = 3.
            return result;
        }

        /// <summary>
        /// تبدیل نام رشته به مسیر هزاره
        /// </summary>
        /// <param name="routeName">نام مسیر رشته ای</param>
        /// <returns></returns>
        public static SMSRoutes StringToSmsRoute(string routeName)
        {
            // The order of checks matters: these prefixes go to the database first, so they never
            // reach the fixed-line pattern or the prefix tests below.
            if (routeName.StartsWith(SMSRoutes.Route9000.GetDescription()) ||
                routeName.StartsWith(SMSRoutes.Route2000.GetDescription()) ||
                routeName.StartsWith("9999") || routeName.StartsWith("9998"))
            {
                // The stored SMSRoutes_ID is cast straight to the enum; an unregistered number
                // yields 0 from FirstOrDefault and so the enum value 0.
                return (SMSRoutes)GetSmsRouteFromDataBase(routeName);
            }
            //Good: Long Vazir 3000...1
            if (Regex.Match(routeName, SMSRoutes.FixedLine.GetRegularExpressionPattern()).Success)
                return SMSRoutes.FixedLine;

            if (routeName.StartsWith(SMSRoutes.Route1000.GetDescription()))
                return SMSRoutes.Route1000;
            if (routeName.StartsWith(SMSRoutes.Route2000.GetDescription()))
                return SMSRoutes.Route2000;
            if (routeName.StartsWith(SMSRoutes.Route3000.GetDescription()))
                return SMSRoutes.Route3000;
            if (routeName.StartsWith(SMSRoutes.Route4000.GetDescription()))
                return SMSRoutes.Route4000;

            // درحال حاضر در Pattern هزاره استفاده از شماره 9500 تعریف نشده
            if (Regex.Match(routeName, SMSRoutes.Route5000.GetRegularExpressionPattern()).Success)
                return SMSRoutes.Route5000;

            // Plain prefix checks use each route's description text, so their order decides the
            // result when one description is a prefix of another.
            if (routeName.StartsWith(SMSRoutes.Route6000.GetDescription()))
                return SMSRoutes.Route6000;
            if (routeName.StartsWith(SMSRoutes.Route7000.GetDescription()))
                return SMSRoutes.Route7000;
            if (routeName.StartsWith(SMSRoutes.Route8000.GetDescription()))
                return SMSRoutes.Route8000;
            if (routeName.StartsWith(SMSRoutes.Route9000.GetDescription()))
                return SMSRoutes.Route9000;

            // BTS and the following routes are matched by enum name rather than description, and
            // "BTS" alone is accepted as an exact match.
            if (routeName.StartsWith(SMSRoutes.IrancellBtsRoute.GetName()) || routeName == "BTS")
                return SMSRoutes.IrancellBtsRoute;

            if (routeName.StartsWith(SMSRoutes.SimCard.GetName()))
                return SMSRoutes.SimCard;

            if (routeName.StartsWith(SMSRoutes.News.GetName()))
                return SMSRoutes.News;

            if (Regex.Match(routeName, SMSRoutes.RahyabPayamGostaran5000.GetRegularExpressionPattern()).Success)
                return SMSRoutes.RahyabPayamGostaran5000;

            // Reached only when nothing above matched; GetSmsRoute turns this into Unknown.
            throw new SystemException("مسیر تعریف نشده است");
        }

        /// <summary>
        /// دریافت مسیر باز اس ام اس
        /// </summary>
        /// <param name="sender">فرستنده</param>
        /// <returns></returns>
        public static SMSRoutes GetSmsRoute(string sender)
        {
            // Any exception, including a database failure in the route lookup, is reported as
            // SMSRoutes.Unknown rather than propagated.
            try
            {
                return StringToSmsRoute(sender);
            }
            catch (Exception)
            {
                return SMSRoutes.Unknown;
            }
        }

        public static int GetSmsRouteFromDataBase(string sender)
        {
            using (IDbConnection db = new SqlConnection(connectionString))
            {
                // Parameterized lookup of the line's route id by exact Number; returns 0 when no
                // row exists.
                return db.Query<int>("select s.SMSRoutes_ID from dbo.SMSLines s where s.Number = @sender ", new { sender }).FirstOrDefault();
            }
        }

        /// <summary>
        /// تبدیل تاریخ شمسی به میلادی
        /// </summary>
        /// <param name="persianDate">تاریخ شمسی</param>
        /// <returns></returns>
        public static DateTime? PersianDateToMiladi(string persianDate)
        {
            // Accepts '/' as separator, or '-' when no '/' is present; anything that does not
            // split into exactly three parts returns null.
            string[] strDate = persianDate.Split('/');

            if (strDate.Length == 1)
                strDate = persianDate.Split('-');
            if (strDate.Length != 3)
                return null;

            // int.Parse throws on a non-numeric part, so malformed input raises instead of
            // returning null.
            int[] parseDate = Array.ConvertAll(strDate, int.Parse);

            int maxValue = parseDate.Max();
            int maxValueIndex = parseDate.ToList().IndexOf(maxValue);

            int yearPersian = strDate[0].ToInt();
            int monthPersian = strDate[1].ToInt();
            int dayPersian = strDate[2].ToInt();

            // When the largest of the three numbers is last, the order is read as day/month/year
            // and reversed; otherwise year/month/day is assumed.
            if (maxValueIndex == 2)
            {
                yearPersian = strDate[2].ToInt();
                monthPersian = strDate[1].ToInt();
                dayPersian = strDate[0].ToInt();
            }

            PersianCalendar pc = new PersianCalendar();

            // A year below 100 is placed in the current Persian century: with a current year of
            // 1234 a year of 5 becomes 1200 + 5 = 1205.
            yearPersian = yearPersian < 100 ? ((pc.GetYear(DateTime.Now) / 100) * 100) + yearPersian : yearPersian;

            // PersianCalendar.ToDateTime throws ArgumentOutOfRangeException for an invalid month
            // or day.
            return pc.ToDateTime(
                    yearPersian,
                    monthPersian,
                    dayPersian,
                    0,
                    0,
                    0,
                    0);
        }

        /// <summary>
        /// تبدیل تاریخ و زمان شمسی به میلادی
        /// </summary>
        /// <param name="persianDateTime">تاریخ و زمان شمسی</param>
        /// <returns></returns>
        public static DateTime? PersianDateTimeToMiladi(string persianDateTime)
        {
            string strDateOnly;
            string strTimeOnly = string.Empty;
            // Only the first two space-separated pieces are used: the date and an optional time.
            if (persianDateTime.Contains(" "))
            {
                strDateOnly = persianDateTime.Split(' ')[0];
                strTimeOnly = persianDateTime.Split(' ')[1];
            }
            else
            {
                strDateOnly = persianDateTime;
            }

            string[] strDate = strDateOnly.Split('/');
            if (strDate.Length == 1)
                strDate = strDateOnly.Split('-');
            if (strDate.Length != 3)
                return null;

            int[] parseDate = Array.ConvertAll(strDate, int.Parse);

            int maxValue = parseDate.Max();
            int maxValueIndex = parseDate.ToList().IndexOf(maxValue);

            int yearPersian = strDate[0].ToInt();
            int monthPersian = strDate[1].ToInt();
            int dayPersian = strDate[2].ToInt();

            if (maxValueIndex == 2)
            {
                yearPersian = strDate[2].ToInt();
                monthPersian = strDate[1].ToInt();
                dayPersian = strDate[0].ToInt();
            }

            int hour = 0;
            int minute = 0;
            int second = 0;
            int milliseconds = 0;

            // Time parts are split on ':'; a single part sets nothing, two set hour and minute, a
            // third adds seconds and a fourth milliseconds.
            if (!string.IsNullOrEmpty(strTimeOnly))
            {
                var strTimeArray = strTimeOnly.Split(':');
                if (strTimeArray.Length > 1)
                {
                    hour = strTimeArray[0].ToInt();
                    minute = strTimeArray[1].ToInt();
                }

                if (strTimeArray.Length > 2)
                {
                    second = strTimeArray[2].ToInt();
                }

                if (strTimeArray.Length > 3)
                {
                    milliseconds = strTimeArray[3].ToInt();
                }
            }

            PersianCalendar pc = new PersianCalendar();

            yearPersian = yearPersian < 100 ? ((pc.GetYear(DateTime.Now) / 100) * 100) + yearPersian : yearPersian;

            return pc.ToDateTime(
                    yearPersian,
                    monthPersian,
                    dayPersian,
                    hour,
                    minute,
                    second,
                    milliseconds);
        }

        /// <summary>
        /// مشخص کردن تعداد شماره ها بر اساس اپراتور
        /// </summary>
        /// <param name="toNumbers">لیست شماره های مخاطبین</param>
        /// <param name="irancellCount">تعداد شماره ایرانسل</param>
        /// <param name="hamrahAvalCount">تعداد شماره همراه اول</param>
        /// <param name="rightelCount">تعداد شماره رایتل</param>
        public static void CalcOperatorNumbersCount(IEnumerable<string> toNumbers, out int irancellCount, out int hamrahAvalCount, out int rightelCount)
        {
            irancellCount = 0;
            hamrahAvalCount = 0;
            rightelCount = 0;

            // Numbers classified as Unknown are not counted, so the three totals can sum to less
            // than the input count.
            foreach (var toNumber in toNumbers)
            {
                switch (GetOperatorType(toNumber))
                {
                    case OperatorType.HamraheAval:
                        hamrahAvalCount++;
                        break;

                    case OperatorType.Irancell:
                        irancellCount++;
                        break;

                    case OperatorType.Rightel:
                        rightelCount++;
                        break;
                }
            }
        }

        /// <summary>
        /// مشخص کردن تعداد شماره ها بر اساس اپراتور
        /// </summary>
        /// <param name="toNumber">شماره مخاطب</param>
        /// <param name="irancellCount">تعداد شماره ایرانسل</param>
        /// <param name="hamrahAvalCount">تعداد شماره همراه اول</param>
        /// <param name="rightelCount">تعداد شماره رایتل</param>
        public static void CalcOperatorNumbersCount(string toNumber, out int irancellCount, out int hamrahAvalCount, out int rightelCount)
        {
            irancellCount = 0;
            hamrahAvalCount = 0;
            rightelCount = 0;

            // Exactly one of the outputs becomes 1, or all stay 0 when the number is Unknown.
            switch (GetOperatorType(toNumber))
            {
                case OperatorType.HamraheAval:
                    hamrahAvalCount++;
                    break;

                case OperatorType.Irancell:
                    irancellCount++;
                    break;

                case OperatorType.Rightel:
                    rightelCount++;
                    break;
            }
        }

        public static string EncryptRijndael(string text, string salt = null)
        {
            string key = salt;
            // A null or empty salt falls back to the configured EncryptionKey; the same key must
            // be passed to DecryptRijndael to get the text back.
            if (string.IsNullOrEmpty(salt))
                key = ConfigurationManager.AppSettings["EncryptionKey"];
            return RijndaelManagedEncryption.EncryptRijndael(text, key);
        }

        public static string DecryptRijndael(string cipherText, string salt = null)
        {
            string key = salt;
            if (string.IsNullOrEmpty(salt))
                key = ConfigurationManager.AppSettings["EncryptionKey"];
            return RijndaelManagedEncryption.DecryptRijndael(cipherText, key);
        }

        public static string Sha256(string text)
        {
            var crypt = new SHA256Managed();
            var hash = String.Empty;

            // Hashes the UTF-8 bytes and renders each byte as two lowercase hex digits, giving a
            // 64-character string.
            byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
            foreach (byte hashByte in crypto)
            {
                hash += hashByte.ToString("x2");
            }

            return hash;
        }

        public static bool IsImageFile(HttpPostedFileBase photoFile)
        {
            try
            {
                // The upload counts as an image only if System.Drawing can decode its stream; any
                // decoding exception returns false.
                using (var img = Image.FromStream(photoFile.InputStream))
                {
                    return img.Width > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        //تغییر رمز عبور به رمزگذاری شده
        public static string EncodePassword(string password, string salt)
        {
            // The password is encoded as UTF-16 (Encoding.Unicode) while the salt is
            // Base64-decoded, so an invalid Base64 salt throws FormatException.
            byte[] bytes = Encoding.Unicode.GetBytes(password);
            byte[] saltBytes = Convert.FromBase64String(salt);
            byte[] hashBytes;

            // The buffer holds salt bytes first and password bytes after them; changing this order
            // changes every stored hash.
            byte[] saltedPassword = new byte[saltBytes.Length + bytes.Length];
            Buffer.BlockCopy(saltBytes, 0, saltedPassword, 0, saltBytes.Length);
            Buffer.BlockCopy(bytes, 0, saltedPassword, saltBytes.Length, bytes.Length);

            using (HashAlgorithm hash = HashAlgorithm.Create("SHA1"))
                hashBytes = hash.ComputeHash(saltedPassword);

            // A 20-byte SHA1 digest becomes a 28-character Base64 string.
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// Converts an encoded unicode string to normal string
        /// </summary>
        /// <param name="value">Input value</param>
        /// <returns>Decoded string</returns>
        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            return Regex.Replace(
                value,
                @"\\u(?<Value>[a-fA-F0-9]{4})",
                m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        public static string GetExceptionErrorMessage(Exception exception)
        {
            // Passes the caller's current stack trace, not the exception's own, to the ToLogString
            // extension.
            return exception.ToLogString(Environment.StackTrace);
        }

        /// <summary>
        /// استفاده از لینک ایمن
        /// </summary>
        /// <param name="uri">لینک</param>
        /// <returns></returns>
        public static string MakeUrlAsHttps(Uri uri)
        {
            // Replaces every "http:" occurrence in the whole URL string; an address already using
            // "https:" is left as it is because "https:" does not contain "http:".
            return uri.ToString().Replace("http:", "https:");
        }

        /// <summary>
        /// ریدایرکت به آدرس مورد نظر پس از حذف HTML موجود در سر صفحه
        /// </summary>
        /// <param name="url">مقصد</param>
        /// <param name="redirectCode">نوع ری دایرکت</param>
        public static void RedirectToUrl(string url, int redirectCode)
        {
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Server.ClearError();
            // Redirects without ending the response and then overwrites the status code, so
            // redirectCode decides the final status, e.g. 302 instead of 301.
            HttpContext.Current.Response.RedirectPermanent(url, false);
            HttpContext.Current.Response.StatusCode = redirectCode;
            // Skips the remaining pipeline events. HttpContext.Current must be non-null for any of
            // these calls.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// دریافت اشیا از XML
        /// </summary>
        /// <typeparam name="T">نوع شئ</typeparam>
        /// <param name="input">محتوای XML</param>
        /// <returns>شئ مورد نظر</returns>
        public static T DeserializeXml<T>(string input) where T : class
        {
            // XmlSerializer throws InvalidOperationException when the input does not match T or is
            // malformed XML.
            var ser = new XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }
        }

        public static long GetRabbitUniqID()
        {
            try
            {
                // Every call writes an entry log through QuickLog, adding one database insert per
                // id fetched.
                QuickLog.Log("Enter GetRabbitUniqID", ""); 
                using (IDbConnection db = new SqlConnection(connectionString))
                {
                    // Takes the next value from the SQL sequence, so ids are unique across
                    // processes sharing the database.
                    return db.Query<long>("SELECT NEXT VALUE FOR Sequence_RabbitMQId AS RabbitId ").FirstOrDefault();
                }
            }
            catch( Exception ex)
            {
                QuickLog.Log("Error GetRabbitUniqID", ex.Message + " and " + ex.InnerException?.Message);
                // -1 signals failure, so callers must check for it before using the id.
                return -1;
            }
        }

    }
}
