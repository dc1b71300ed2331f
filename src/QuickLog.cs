/*
 * Writes and checks simple log records through stored procedures on the "SmsPanelContext"
 * database. Log inserts a subject and description, and Exists asks whether a matching record is
 * already stored. Both open a new connection per call and swallow every exception, so logging
 * never breaks the caller. GetExceptionErrorMessage flattens an exception chain into one string
 * for such records.
 */
using Dapper;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Web;
using System.Web.Util;
using static Dapper.SqlMapper;

namespace SMSPanel.Common
{
    public static class QuickLog
    {

        public static bool VerboseLog = false;

        /// <summary>
        /// دریافت خلاصه لاگ از شمای خطایی
        /// </summary>
        /// <param name="e">استثناء</param>
        public static string GetExceptionErrorMessage(Exception e)
        {
            // Collects the message plus up to three nested inner exception messages, each
            // labelled; deeper levels are dropped.
            string errors = e.Message;

            if (e.InnerException != null)
            {
                // No separator is added between the outer message and the "InnerException1:"
                // label.
                errors = errors + "InnerException1: " + e.InnerException.Message + "\n" + "\n";
                if (e.InnerException.InnerException != null)
                {
                    errors = errors + "InnerException2: " + e.InnerException.InnerException.Message + "\n" + "\n";
                    if (e.InnerException.InnerException.InnerException != null)
                        errors = errors + "InnerException3: " + e.InnerException.InnerException.InnerException.Message;
                }
            }

            return errors;
        }


        /// <summary>
        /// ذخیره سازی لاگ به صورت ساده
        /// </summary>
        /// <param name="subject">موضوع لاگ</param>
        /// <param name="description">شرح لاگ</param>
        /// <param name="ip">آی پی</param>
        public static void Log(string subject, string description, string ip = "")
        {
            try
            {
                // The connection string is read from configuration on every call rather than
                // cached.
                using (var sqlConection = new SqlConnection(ConfigurationManager.ConnectionStrings["SmsPanelContext"].ConnectionString))
                {
                    sqlConection.Open();

                    using (var sqlCommand = new SqlCommand
                    {
                        Connection = sqlConection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "dbo.uspQuickLogs_Insert"
                    })
                    {
                        // Parameter names must match the stored procedure's parameters, here
                        // "subject" and "description".
                        var subjectParameter = new SqlParameter { ParameterName = "subject", Value = subject };
                        var descriptionParameter = new SqlParameter { ParameterName = "description", Value = description };
                        sqlCommand.Parameters.Add(subjectParameter);
                        sqlCommand.Parameters.Add(descriptionParameter);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                //کلا بی صدا رد شود. برای اینکه از کار نمی اندازد
            }
        }

        /// <summary>
        /// بررسی وجود رکورد مشابه
        /// </summary>
        /// <param name="subject">موضوع لاگ</param>
        /// <param name="description">شرح لاگ</param>
        /// <returns></returns>
        public static bool Exists(string subject, string description)
        {
            // Stays false when the call fails, so a database error reads as "no matching record".
            bool result = false;
            try
            {
                using (var sqlConection = new SqlConnection(ConfigurationManager.ConnectionStrings["SmsPanelContext"].ConnectionString))
                {
                    sqlConection.Open();

                    using (var sqlCommand = new SqlCommand
                    {
                        Connection = sqlConection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "dbo.uspQuickLogs_Exists"
                    })
                    {
                        var subjectParameter = new SqlParameter { ParameterName = "subject", Value = subject };
                        var descriptionParameter = new SqlParameter { ParameterName = "description", Value = description };

                        // Declared as output so the stored procedure can set it; its value is read
                        // back after execution.
                        var resultParameter = new SqlParameter() { ParameterName = "result", Value = false, Direction = ParameterDirection.Output };

                        sqlCommand.Parameters.Add(subjectParameter);
                        sqlCommand.Parameters.Add(descriptionParameter);
                        sqlCommand.Parameters.Add(resultParameter);
                        sqlCommand.ExecuteNonQuery();

                        // The cast assumes the procedure set a bit value; a DBNull here throws and
                        // is caught below, leaving the result false.
                        result = (bool)sqlCommand.Parameters["result"].Value;
                    }
                }
            }
            catch (Exception)
            {
                //کلا بی صدا رد شود. برای اینکه از کار نمی اندازد
            }

            return result;
        }

    }
}
