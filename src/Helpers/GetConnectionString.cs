namespace SMSPanel.Common.Helpers
{
    public static class GetConnectionString
    {
        /// <summary>
        /// Hard-coded alternative to the config-file connection string used by AuditHelper.
        /// </summary>
        public static string SmsPanelConnection = "Data Source=192.168.110.100,8118;Initial Catalog=smspanel;Max Pool Size=6000;User=sa;Password=YOUR_PASSWORD;multipleactiveresultsets=True;";
    }
}
