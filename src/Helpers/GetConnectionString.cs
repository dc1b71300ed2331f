using System.Configuration;

namespace SMSPanel.Common.Helpers
{
    public static class GetConnectionString
    {
        /// <summary>
        /// Alternative to the config-file connection string used by AuditHelper, read from the
        /// config file's connection string "SmsPanelConnection".
        /// </summary>
        public static string SmsPanelConnection = ConfigurationManager.ConnectionStrings["SmsPanelConnection"]?.ConnectionString;
    }
}
