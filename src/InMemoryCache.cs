/*
 * Caches callback results in the process-wide MemoryCache under a string key with an absolute
 * expiry, and removes entries by key.
 */
using System;
using System.Runtime.Caching;

namespace SMSPanel.Common
{
    public static class InMemoryCache
    {
        public static T GetOrSet<T>(string cacheKey, int minuteToCache, Func<T> getItemCallback) where T : class
        {
            // An entry of another type under this key counts as a miss. Add below then keeps that
            // entry, so the callback runs on every call.
            var item = MemoryCache.Default.Get(cacheKey) as T;
            if (item != null)
            {
                return item;
            }
            item = getItemCallback();
            // Null results are not cached, so the callback runs again next time.
            if (item == null)
            {
                return null;
            }
            // Expiry is absolute: with minuteToCache = 5 the entry drops five minutes after
            // insertion, however often it is read.
            MemoryCache.Default.Add(cacheKey, item, DateTime.Now.AddMinutes(minuteToCache));
            return item;
        }
        public static T GetOrSetEum<T>(string cacheKey, int minuteToCache, Func<T> getItemCallback) where T : Enum
        {
            var item = MemoryCache.Default.Get(cacheKey);
            if (item is T obj)
            {
                return obj;
            }
            var tItem = getItemCallback();
            if (tItem == null)
            {
                return default;
            }
            MemoryCache.Default.Add(cacheKey, tItem, DateTime.Now.AddMinutes(minuteToCache));
            return tItem;
        }
        public static object Remove(string cacheKey)
        {
            return MemoryCache.Default.Remove(cacheKey);
        }
    }
}
