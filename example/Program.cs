/*
 * Runs the library's helpers on the command-line arguments and prints each result. It prints the
 * sender's route, the text's language and page count, and the date argument as returned by
 * PersianDateTimeToMiladi. It then round-trips the text through encryption, prints each number's
 * operator and the three operator totals, and writes and checks a quick log. Last, it inserts an
 * audit row and reads two RabbitMQ ids, and these steps need the database behind SmsPanelContext.
 */
using System;
using System.Linq;
using SMSPanel.Common;

namespace SMSPanel.Common.Example
{
    /// <summary>
    /// Uses the library as a site does: SMS rules for a sender, a text and numbers, then the logs and
    /// the RabbitMQ ids in the database of SmsPanelContext (App.config).
    /// Arguments: sender text "persian date and time" number...
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Everything from args[3] on is taken as numbers, so at least one number is required;
            // with fewer arguments only the usage line prints.
            if (args.Length < 4)
            {
                Console.WriteLine("usage: SMSPanel.Common.Example.exe sender text \"1402/01/01 10:20\" mobile...");
                return;
            }

            string sender = args[0], text = args[1];
            var numbers = args.Skip(3).ToArray();

            Console.WriteLine("route of " + sender + ": " + CommonHelper.GetSmsRoute(sender));
            Console.WriteLine("language: " + CommonHelper.GetSmsLang(text) + ", pages: " + CommonHelper.GetSmsPageCount(text, sender));
            // A null result from PersianDateTimeToMiladi makes ?. give null, which concatenates as
            // an empty string, so nothing prints after "is".
            Console.WriteLine(args[2] + " is " + CommonHelper.PersianDateTimeToMiladi(args[2])?.ToString("yyyy-MM-dd HH:mm:ss"));

            var encrypted = CommonHelper.EncryptRijndael(text);
            Console.WriteLine("encrypted: " + encrypted + ", decrypted: " + CommonHelper.DecryptRijndael(encrypted));

            foreach (var number in numbers)
                Console.WriteLine(number + ": " + CommonHelper.GetOperatorType(number));
            // The three totals come back through out parameters for the whole array at once, not
            // per number.
            CommonHelper.CalcOperatorNumbersCount(numbers, out var irancell, out var hamrahAval, out var rightel);
            Console.WriteLine("Irancell: " + irancell + ", HamraheAval: " + hamrahAval + ", Rightel: " + rightel);

            QuickLog.Log("example", text);
            Console.WriteLine("quick log stored: " + QuickLog.Exists("example", text));

            // Main is synchronous, so Wait blocks until the insert's task finishes and "audit
            // sent" prints only after that.
            AuditHelper.Audit_Insert(new Audit
            {
                SessionID = Guid.NewGuid().ToString(),
                AuditID = Guid.NewGuid().ToString(),
                IPAddress = "127.0.0.1",
                UserName = "example",
                URLAccessed = "/send",
                TimeAccessed = DateTime.Now,
                Data = text
            }).Wait();
            Console.WriteLine("audit sent");

            // Against SqlServerStub consecutive calls differ by one, and with no server listening
            // each call gives -1, as DatabaseTests expects.
            Console.WriteLine("RabbitMQ ids: " + CommonHelper.GetRabbitUniqID() + ", " + CommonHelper.GetRabbitUniqID());
        }
    }
}
