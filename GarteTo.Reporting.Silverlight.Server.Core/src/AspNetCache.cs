/*
 * Keeps executions, documents and pages in the application-wide ASP.NET Cache, reached through
 * HttpContext.Current, so every method needs a current request. Executions and documents share one
 * key space with a one-hour sliding expiration, and the extra parameters are ignored.
 */
using System;
using System.Web.Caching;
using System.Web;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    class AspNetCache : IReportCache
    {
        public virtual void AddDocumentToCache(string key, object value, params object[] parameters)
        {
            // Cache.Add leaves an existing entry under the same key in place rather than replacing
            // it.
            HttpContext.Current.Cache.Add(key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                new TimeSpan(1, 0, 0), CacheItemPriority.Normal, null);
        }

        public virtual object GetDocumentFromCache(string key)
        {
            return HttpContext.Current.Cache.Get(key);
        }

        public virtual void AddPageToCache(string key, PageInfo value, params object[] parameters)
        {
            // Ties the page to the cache entry keyed by its DocumentId, so the page is dropped
            // when that document entry is removed or expires.
            CacheDependency dependency = new CacheDependency(null, new string[] { value.DocumentId });
            HttpContext.Current.Cache.Add(key, value, dependency, System.Web.Caching.Cache.NoAbsoluteExpiration,
                new TimeSpan(0, 60, 0), CacheItemPriority.Normal, null);
        }

        public virtual object GetPageFromCache(string key)
        {
            return HttpContext.Current.Cache.Get(key);
        }

        #region IReportCache Members

        public void AddExecutionToCache(string executionId, object executionCacheObject)
        {
            HttpContext.Current.Cache.Add(executionId, executionCacheObject, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                new TimeSpan(1, 0, 0), CacheItemPriority.Normal, null);
        }

        public object GetExecutionFromCache(string executionId)
        {
            return HttpContext.Current.Cache.Get(executionId);
        }
        #endregion
    }
}
