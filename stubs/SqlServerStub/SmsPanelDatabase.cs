// Part of the SQL Server stand-in: the tables, sequence and procedures of src/Database/SmsPanel.sql,
// held in memory. dbo.SMSLines is read from a tab-separated file (Number, SMSRoutes_ID).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStub
{
    public class SmsPanelDatabase
    {
        private static readonly Regex NextRabbitId = new Regex(@"^\s*SELECT\s+NEXT\s+VALUE\s+FOR\s+(dbo\.)?Sequence_RabbitMQId(\s+AS\s+(?<alias>\w+))?\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex SmsLinesQuery = new Regex(@"^\s*select\s+(\w+\.)?SMSRoutes_ID\s+from\s+dbo\.SMSLines(\s+\w+)?\s+where\s+(\w+\.)?Number\s*=\s*@(?<parameter>\w+)\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly string[] AuditColumns = { "sessionID", "auditID", "ipAddress", "userName", "urlAccessed", "timeAccessed", "data" };

        private readonly Dictionary<string, int> _smsLines = new Dictionary<string, int>();
        private long _rabbitId;

        public List<Dictionary<string, object>> Audits { get; } = new List<Dictionary<string, object>>();
        public List<(string Subject, string Description)> QuickLogs { get; } = new List<(string, string)>();

        public SmsPanelDatabase(string smsLinesFile)
        {
            if (smsLinesFile == null) return;
            foreach (var line in File.ReadAllLines(smsLinesFile).Where(l => l.Trim().Length > 0))
            {
                var fields = line.Split('\t');
                _smsLines[fields[0].Trim()] = int.Parse(fields[1]);
            }
        }

        /// <summary>
        /// Runs no SQL: only text matching NextRabbitId is answered and anything else throws,
        /// whereas SQL Server would run the batch.
        /// </summary>
        public void Batch(string sql, Tokens reply)
        {
            var match = NextRabbitId.Match(sql);
            if (!match.Success)
                throw new NotSupportedException("The stand-in does not run: " + sql);
            // The counter lives in this instance, so ids start over at 1 whenever the server
            // starts, whereas a SQL Server sequence keeps its value in the database.
            reply.Column(match.Groups["alias"].Value, true, new[] { Interlocked.Increment(ref _rabbitId) }, 0xFD);
        }

        public void Execute(string procedure, List<Parameter> parameters, Tokens reply)
        {
            switch (procedure.Replace("[", "").Replace("]", "").ToLowerInvariant())
            {
                case "sp_executesql":
                    // Only the SMSLines lookup that SmsLinesQuery matches is run; any other
                    // statement throws.
                    var match = SmsLinesQuery.Match((string)parameters[0].Value);
                    if (!match.Success)
                        throw new NotSupportedException("The stand-in does not run: " + parameters[0].Value);
                    var number = (string)Find(procedure, parameters.Skip(2), match.Groups["parameter"].Value).Value;
                    reply.Column("SMSRoutes_ID", false, _smsLines.TryGetValue(number ?? "", out var route) ? new long[] { route } : new long[0], 0xFF);
                    break;

                case "dbo.uspaudit_insert":
                    var audit = AuditColumns.ToDictionary(c => c, c => Find(procedure, parameters, c).Value);
                    lock (Audits) Audits.Add(audit);
                    Console.WriteLine("dbo.Audits: " + string.Join(", ", audit.Select(c => c.Key + "=" + c.Value)));
                    break;

                case "dbo.uspquicklogs_insert":
                    var log = ((string)Find(procedure, parameters, "subject").Value, (string)Find(procedure, parameters, "description").Value);
                    lock (QuickLogs) QuickLogs.Add(log);
                    Console.WriteLine("dbo.QuickLogs: subject=" + log.Item1 + ", description=" + log.Item2);
                    break;

                case "dbo.uspquicklogs_exists":
                    var subject = (string)Find(procedure, parameters, "subject").Value;
                    var description = (string)Find(procedure, parameters, "description").Value;
                    lock (QuickLogs)
                        Find(procedure, parameters, "result").Value = QuickLogs.Any(l => l.Subject == subject && l.Description == description);
                    break;

                default:
                    throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
            }
        }

        private static Parameter Find(string procedure, IEnumerable<Parameter> parameters, string name)
        {
            return parameters.FirstOrDefault(p => string.Equals(p.Name.TrimStart('@'), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("Procedure or function '" + procedure + "' expects parameter '@" + name + "', which was not supplied.");
        }
    }
}
