using System;
using System.Text;

namespace SMSPanel.Common.Extensions
{
    public static class ExceptionExtensionMethods
    {
        /// <summary>
        /// Type, message and stack trace of the exception and of each inner exception, then the stack trace given.
        /// </summary>
        public static string ToLogString(this Exception exception, string environmentStackTrace)
        {
            var log = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                log.AppendLine(e.GetType().FullName + ": " + e.Message);
                log.AppendLine(e.StackTrace);
            }
            log.AppendLine(environmentStackTrace);
            return log.ToString();
        }
    }
}
