/*
 * Adds an HttpContextBase extension that marks the response as non-cacheable. It sets an expiry in
 * the past, forces revalidation by all caches, and sets no-cache and no-store.
 */
using System;
using System.Web;

namespace SMSPanel.Common.Extensions
{
    public static class HttpContextBaseExtensionMethods
    {
        public static void DisableBrowserCache(this HttpContextBase httpContext)
        {
            // Stop caching in the browser
            var cachePolicy = httpContext.Response.Cache;
            // An expiry one day in the past makes any cached copy immediately stale.
            cachePolicy.SetExpires(DateTime.UtcNow.AddDays(-1));
            cachePolicy.SetValidUntilExpires(false);
            cachePolicy.SetRevalidation(HttpCacheRevalidation.AllCaches);
            cachePolicy.SetCacheability(HttpCacheability.NoCache);
            cachePolicy.SetNoStore();
        }
    }
}
