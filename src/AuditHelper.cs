/*
 * Writes one Audit record to SQL Server through a stored procedure. Each call opens a fresh
 * connection, using a connection string read once from config.
 */
using Dapper;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace SMSPanel.Common
{
    public static class AuditHelper
    {
        /// <summary>
        /// This is read when the class is first used. A missing SmsPanelContext entry throws at
        /// that point, and every later use of AuditHelper fails too.
        /// </summary>
        private static readonly string SmsPanelConnectionString = ConfigurationManager.ConnectionStrings["SmsPanelContext"].ConnectionString;

        private static SqlConnection GetSmsPanelSqlDbConnection()
        {
            return new SqlConnection(SmsPanelConnectionString);
        }

        public static async Task Audit_Insert(Audit audit)
        {
            try
            {
                using (var dbConnection = GetSmsPanelSqlDbConnection())
                {
                    var parameters = new DynamicParameters();
                    parameters.Add("@sessionID", audit.SessionID, DbType.String);
                    // A null AuditID makes ToString throw here, and that ends in the catch below
                    // like any other failure.
                    parameters.Add("@auditID", audit.AuditID.ToString(), DbType.String);
                    parameters.Add("@ipAddress", audit.IPAddress, DbType.String);
                    parameters.Add("@userName", audit.UserName, DbType.String);
                    parameters.Add("@urlAccessed", audit.URLAccessed, DbType.String);
                    parameters.Add("@timeAccessed", audit.TimeAccessed, DbType.DateTime);
                    parameters.Add("@data", audit.Data, DbType.String);

                    await dbConnection.ExecuteAsync("dbo.uspAudit_Insert", parameters, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception exc)
            {
                // Failures are only logged, so callers awaiting this never see an exception or
                // learn that the row was not written.
                QuickLog.Log("Audit_Insert error", QuickLog.GetExceptionErrorMessage(exc));
            }
        }
    }
}
