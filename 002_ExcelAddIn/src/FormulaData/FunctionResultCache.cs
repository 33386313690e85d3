/*
 * Wraps the process-wide MemoryCache.Default with an eight-hour absolute expiry; pickResult stores
 * cacheable results here and insertResults checks it for a marker entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Linq;
using ExcelAddIn.Utils;

namespace ExcelAddIn.FormulaData
{
    class FunctionResultCache
    {
        private static ObjectCache cache = MemoryCache.Default;

        private static readonly double EXPIRE_SECONDS = 8 * 60 * 60; //seconds——8h

        public static void AddToCache(string CacheKeyName,
                       object CacheItem)
        {
            CacheItemPolicy policy = new CacheItemPolicy();

            policy.Priority = CacheItemPriority.Default;

            // Expiry counts from each Set, so re-adding a key restarts its eight hours.
            policy.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(EXPIRE_SECONDS);
            
            cache.Set(CacheKeyName, CacheItem, policy);
        }

        public static object GetCachedItem(string CacheKeyName)
        {
            return cache[CacheKeyName];
        }

        public static void clearCache()
        {
            // Keys are copied to a list before removal, and every entry of MemoryCache.Default is
            // cleared, not only those added by AddToCache.
            var doomed = (from kvp in cache
                          select kvp.Key).ToList();
            foreach (String key in doomed)
            {
                cache.Remove(key);
            }
        }
        
    }
}
