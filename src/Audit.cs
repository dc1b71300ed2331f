/*
 * Carries one audit record: who accessed which URL, from which address and session, when, and any
 * attached data.
 */
using System;

namespace SMSPanel.Common
{
    public class Audit
    {
        public string SessionID { get; set; }
        public string AuditID { get; set; }
        public string IPAddress { get; set; }
        public string UserName { get; set; }
        public string URLAccessed { get; set; }
        public DateTime TimeAccessed { get; set; }
        /// <summary>
        /// AllowHtml lets MVC model binding accept markup in Data without request validation
        /// rejecting it.
        /// </summary>
        [System.Web.Mvc.AllowHtml]
        public string Data { get; set; }
    }
}
