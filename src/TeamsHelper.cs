/*
 * Holds two private helpers for outgoing notices. One is a filter that flags message texts
 * containing known phrases. The other is a sender that posts a hand-built JSON object with Title,
 * Description and an optional Link to a web endpoint. The sender logs any failure and passes it
 * on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Dapper;

namespace SMSPanel.Common
{
    public static class TeamsHelper
    {
        /// <summary>
        /// Returns true when the text contains any of the fixed phrases, such as the SQL Server
        /// deadlock or timeout wording. Matching is ordinal and case-sensitive, and a null text
        /// throws.
        /// </summary>
        static bool IgnoreTexts(string messageText)
        {
            if (messageText.Contains("علت عدم ارسال کارت ملی")) return true;
            if (messageText.Contains("کاربر گرامی، مجوز")) return true;
            if (messageText.Contains("شماره گیرنده، دریافت")) return true;
            if (messageText.Contains("قالب شماره تلفن وارد شده")) return true;
            if (messageText.Contains("یا در محدوده فیلتر شماره ها")) return true;
            if (messageText.Contains("شماره ی برای ارسال وجود ندارد")) return true;
            if (messageText.Contains("به علت اینکه کارت ملی شما تایید نشده است")) return true;
            if (messageText.Contains("اعتبار شما برای ارسال کافی نمی باشد")) return true;
            if (messageText.Contains("Outbox search error:")) return true;
            if (messageText.Contains("موقت برای ایجاد منطقه")) return true;
            if (messageText.Contains("گروه دیگری با این نام قبلا تعریف شده است")) return true;
            if (messageText.Contains("بدلیل اینکه همه شماره های مخاطبین شما در لیست سیاه")) return true;
            if (messageText.Contains("was deadlocked")) return true;
            if (messageText.Contains("Execution Timeout Expired")) return true;
            return false;
        }
        /// <summary>
        /// Posts to url with token passed as the raw Authorization header value.
        /// </summary>
        private static async Task ZoomSendMessage(string url, string token, string title, string description, string link = "")
        {
            try
            {
                // A new HttpClient is created per message and disposed once the send completes.
                using (var httpClient = new HttpClient())

                {
                    var closeString = "}";
                    // With a link, the object ends with a Link property. With an empty or null
                    // link, it closes right after Description.
                    if (!string.IsNullOrEmpty(link))
                    {
                        closeString = ",\"Link\":\"" + HttpUtility.JavaScriptStringEncode(link) + "\"}";
                    }
                    // Empty or null title and description become "-" so neither field goes out
                    // empty.
                    if (string.IsNullOrEmpty(title))
                    {
                        title = "-";
                    }
                    if (string.IsNullOrEmpty(description))
                    {
                        description = "-";
                    }
                    // Line breaks are stripped; the texts are escaped for JSON below.
                    description = description.Replace("\r", "").Replace("\n", "");
                    // JavaScriptStringEncode escapes quotes, backslashes and control characters,
                    // so a title He said "hi" is sent as He said \"hi\". The CR LF and spaces
                    // between the fields are plain JSON whitespace.
                    string pContent = "{\"Title\":\"" + HttpUtility.JavaScriptStringEncode(title) + "\",\r\n                    \"Description\":\"" + HttpUtility.JavaScriptStringEncode(description) + "\"" + closeString;
                    var request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Post,
                        RequestUri = new Uri(url),
                        Headers = {
                            { "Authorization", token },
                        },
                        Content = new StringContent(pContent, Encoding.UTF8, "application/json"),
                    };
                    // The response is not checked, so an HTTP error status completes normally.
                    // Only transport failures reach the catch.
                    await httpClient.SendAsync(request);
                }
            }
            catch (Exception exc)
            {
                QuickLog.Log("ZoomSendMessage error", QuickLog.GetExceptionErrorMessage(exc));
                // Unlike Audit_Insert, the error is logged and then rethrown to the caller.
                throw;
            }
        }
    }
}
